// Stand-in for the host shell's taltaVel.Utilities.DataItem: the shell's description of one gadget
// item, handed to the gadget before it is shown.
namespace taltaVel.Utilities
{
    public class DataItem
    {
        /// <summary>
        /// The item's name; the gadget also uses it as the name of its reminder task.
        /// </summary>
        public string ItemName
        {
            get;
            set;
        }
        public string ItemReminderText
        {
            get;
            set;
        }
    }
}
