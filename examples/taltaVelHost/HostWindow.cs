using System;
using System.Windows;
using taltaVel.FileTransfer;
using taltaVel.Interfaces;
using taltaVel.Utilities;

namespace taltaVelHost
{
    /// <summary>
    /// Does the shell's part for the FileTransfer gadget: creates it, hands it its owner and its
    /// item, then InitUI and ShowUI. Runs on Windows only.
    /// </summary>
    class HostWindow : Window, IOwner
    {
        public object GetOwnerInfo(string key)
        {
            return key == "CONTENTROOT" ? AppContext.BaseDirectory : null;
        }

        /// <summary>
        /// Home: the shell leaves the gadget; this host has no other screen, so it closes.
        /// </summary>
        public void GoBack()
        {
            Close();
        }

        [STAThread]
        static void Main()
        {
            Application app = new Application();
            HostWindow host = new HostWindow();
            host.Title = "taltaVel";
            host.Width = 480;
            host.Height = 360;

            FileTransferCtrl gadgetCtrl = new FileTransferCtrl();
            ((IParent)gadgetCtrl).Parent = host;
            DataItem item = new DataItem();
            item.ItemName = "FileTransfer";
            item.ItemReminderText = "Remind me to transfer my files";
            gadgetCtrl.DataItemGadget = item;
            IGadget gadget = gadgetCtrl;
            gadget.HomeBttnContent = "Home";
            gadget.InitUI();
            // The manifest of this item has a reminder.
            gadgetCtrl.Reminder = true;
            host.Content = gadgetCtrl;
            gadget.ShowUI();
            app.Run(host);
        }
    }
}
