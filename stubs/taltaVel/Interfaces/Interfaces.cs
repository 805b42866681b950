// Stand-in for the host shell's taltaVel.Interfaces library: the contracts through which the shell
// loads a gadget (IGadget, IParent) and the gadget reaches back to the shell (IOwner).
// Only the members the gadget uses are declared.
using System;

namespace taltaVel.Interfaces
{
    public delegate void EventHandler(object sender, EventArgs e);

    public interface IGadget
    {
        event EventHandler closeGadget;
        event EventHandler clickGadget;
        string HomeBttnContent
        {
            get;
            set;
        }
        string GUID
        {
            get;
        }
        void InitUI();
        void ShowUI();
        void Release();
    }

    public interface IParent
    {
        IOwner Parent
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The shell side: GetOwnerInfo answers keys such as "CONTENTROOT"; GoBack leaves the gadget.
    /// </summary>
    public interface IOwner
    {
        object GetOwnerInfo(string key);
        void GoBack();
    }
}
