/*
 * Hosts a WPF gadget panel that shows localized XML content, keeps a reminder checkbox in step
 * with a scheduled task named after the gadget's data item, and starts migwiz.exe when its links
 * or buttons are used. OnInitialized points two XmlDataProviders at culture-specific files, and
 * OnLoaded binds the main grid to one of them. The host must assign Parent before calling InitUI,
 * because InitUI and both navigation handlers go through that owner. There are two launch paths:
 * OfferEvent tries fixed System32 and SysWOW64 paths without elevation, while WoWRevert asks for
 * elevation with file-system redirection turned off.
 */
using taltaVel.CeeWriter;
using taltaVel.Interfaces;
using taltaVel.Utilities;
using taltaVel.Utilities.PromoLibrary;
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
namespace taltaVel.FileTransfer
{
    /// <summary>
    /// Interaction logic for FileTransferCtrl.xaml
    /// </summary>
    public partial class FileTransferCtrl : UserControl, IGadget, IParent
    {
        /// <summary>
        /// Values follow the Win32 ShowWindow command codes; aliases such as SW_NORMAL and
        /// SW_SHOWNORMAL share a value, so casting 1 back to this enum cannot tell them apart.
        /// </summary>
        public enum ShowCommands
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }

        const string staticTextFileName = @"Pillar\Morpheus.FileTransferPillar.Content.xml";
        const string dynamicTextFileName = @"Pillar\FileTransfer.Content.xml";
        const string staticXdpName = "FileTransfer.Content.Static";
        const string dynamicXdpName = "FileTransfer.Content.Dynamic";
        const string dynamicXpathElements = @"/Elements";
        const string staticXpathElements = "/Elements";
        /// <summary>
        /// Used both as the file name joined onto the System32 and SysWOW64 folders and as the
        /// label recorded for the touch-point event.
        /// </summary>
        const string wet = "migwiz.exe";
        private string contentRoot = null;
        /// <summary>
        /// Both providers come from FindResource in OnInitialized; each stays null if its resource
        /// exists but is not an XmlDataProvider.
        /// </summary>
        private XmlDataProvider xdpGadgetXmlContent = null;
        private XmlDataProvider xdpFileTransferXmlContent = null;
        public FileTransferCtrl()
        {
            InitializeComponent();
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // FindResource throws when the key is missing entirely, so the null checks below only
            // guard against a resource of the wrong type.
            xdpGadgetXmlContent = this.FindResource("GadgetXmlContent") as XmlDataProvider;
            if (xdpGadgetXmlContent != null)
                xdpGadgetXmlContent.Source = new Uri(HPCultureInfo.GetHPFileMUIPath("Gadgets.xml"), UriKind.Absolute);
            xdpFileTransferXmlContent = this.FindResource("FileTransferXmlContent") as XmlDataProvider;
            if (xdpFileTransferXmlContent != null)
            {
                // UriKind.Absolute makes the Uri constructor throw unless the returned MUI path is
                // absolute.
                string xmlName = HPCultureInfo.GetHPFileMUIPath(@"Gadgets\Morpheus.FileTransfer.xml");
                xdpFileTransferXmlContent.Source = new Uri(xmlName, UriKind.Absolute);
            }

            // Every selection change in the list is forwarded to the touch-point recorder, in
            // addition to any handlers declared in XAML.
            listMyGadgetItem.AddHandler(ListView.SelectionChangedEvent, new RoutedEventHandler(L2RecordTouchPointInfo.OnSelectionChanged));
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Binding mainContentBinding = new Binding();
            mainContentBinding.Source = xdpFileTransferXmlContent;
            // Selects the Item children of the element whose ID is L2MainContent, so bindings
            // inside gridMain resolve relative to those items.
            mainContentBinding.XPath = "Elements/Element[@ID='L2MainContent']/ItemCollection/Item";
            gridMain.SetBinding(FrameworkElement.DataContextProperty, mainContentBinding);         
            // DataItemGadget must be set before the control loads; otherwise reading
            // ItemReminderText throws.
            checkBoxReminder.Content = DataItemGadget.ItemReminderText;
        }
        #region IGadget Members
        /// <summary>
        /// The accessors ignore their handlers, so subscribers to closeGadget or clickGadget are
        /// dropped and never called.
        /// </summary>
        event taltaVel.Interfaces.EventHandler taltaVel.Interfaces.IGadget.closeGadget
        {
            add
            {
            }
            remove
            {
            }
        }
        event taltaVel.Interfaces.EventHandler taltaVel.Interfaces.IGadget.clickGadget
        {
            add
            {
            }
            remove
            {
            }
        }
        string taltaVel.Interfaces.IGadget.HomeBttnContent
        {
            get
            {
                return (string)home_button.Content;
            }
            set
            {
                home_button.Content = value;
            }
        }
        string taltaVel.Interfaces.IGadget.GUID
        {
            get
            {
                return null;
            }
        }
        void taltaVel.Interfaces.IGadget.InitUI()
        {
            // parentCtrl is only assigned through IParent.Parent, so the owner must be set before
            // InitUI or this line throws.
            contentRoot = (string)parentCtrl.GetOwnerInfo("CONTENTROOT");
            InitializeComponent();
        }
        void taltaVel.Interfaces.IGadget.ShowUI()
        {
            this.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        void taltaVel.Interfaces.IGadget.Release()
        {
        }
        #endregion
        IOwner parentCtrl = null;
        #region IParent Members
        IOwner taltaVel.Interfaces.IParent.Parent
        {
            get
            {
                return parentCtrl;
            }
            set
            {
                parentCtrl = value;
            }
        }
        #endregion
        public DataItem DataItemGadget
        {
            get
            {
                return (DataItem)GetValue(DataItemGadgetProperty);
            }
            set
            {
                SetValue(DataItemGadgetProperty, value);
            }
        }
        /// <summary>
        /// The default is null, which makes ReminderName and everything that depends on it throw
        /// until a DataItem is assigned.
        /// </summary>
        public static readonly DependencyProperty DataItemGadgetProperty =
            DependencyProperty.Register("DataItemGadget", typeof(DataItem), typeof(FileTransferCtrl), new PropertyMetadata(null));
        Reminder objReminder = new Reminder();
        public string ReminderName
        {
            get
            {
                return DataItemGadget.ItemName;
            }
        }
        public bool ReminderStatus
        {
            get
            {
                // The reminder counts as on whenever a scheduled task with the item's name exists,
                // regardless of the checkbox.
                return TaskService.IsTaskExist(ReminderName);
            }
        }
        public bool Reminder
        {
            set
            {
                // Passing true does not make the checkbox visible again; it only syncs IsChecked
                // with whether the task exists.
                if (false == value)//Reminder is not currently supported in the manifest.
                {
                    checkBoxReminder.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                checkBoxReminder.IsChecked = ReminderStatus;
            }
        }
        private void OnClickReminder(object sender, RoutedEventArgs e)
        { 
            CheckBox checkBox = sender as CheckBox;//set checkbox
            if (null == checkBox) return;
            if (true == checkBox.IsChecked)//update task or do nothing
            {
                // An existing task is kept as it is, so a second check never creates a duplicate.
                if (TaskService.IsTaskExist(ReminderName)) return;
                SetReminder();
            }
            else//update task or do nothing
            {
                if (TaskService.IsTaskExist(ReminderName))
                {
                    TaskService.DeleteTask(ReminderName);
                }
            }
        }
        /// <summary>
        /// Only reached when no task named ReminderName exists; both calls are keyed by that same
        /// name.
        /// </summary>
        private void SetReminder()
        {
            objReminder.SetCurrentDateTime(ReminderName);
            objReminder.SetXmlReminderByAttribute(ReminderName);
        }
        /// <summary>
        /// Tries the System32 copy, and the SysWOW64 copy only when that one does not exist.
        /// launchWET skips any path that does not exist.
        /// </summary>
        private void OfferEvent(object sender, MouseButtonEventArgs e)
        {
           string sPath = null;
            try
            {
                VerifyOS();
                // A source that is not a TextBlock, or a Tag that is not an XmlLinkedNode, throws
                // here and ends up in the catch below.
                XmlLinkedNode offerNode = ((TextBlock)e.Source).Tag as XmlLinkedNode;
                sPath = offerNode.InnerText;
                string sPath32 = "c:\\windows\\system32\\migwiz\\";
                // Combines to c:\windows\system32\migwiz\migwiz.exe; the trailing backslash on the
                // folder means Combine adds no separator.
                sPath = System.IO.Path.Combine(sPath32, wet);
                launchWET(sPath);

                string sPath64 = "c:\\Windows\\SysWOW64\\migwiz\\";
                if (!File.Exists(sPath))
                {
                    sPath = System.IO.Path.Combine(sPath64, wet);
                    launchWET(sPath);
                }
                // Reached only when nothing above threw, so a failed launch leaves the mouse event
                // unhandled.
                e.Handled = true;
                
            }
            catch (Exception ex)
            {
                // The prefix is whatever sPath held when the exception occurred, null if the
                // failure came before the tag was read.
                Console.WriteLine(sPath + ex.Message);
            }
        }

        public bool VerifyOS()
        {
            bool isWow64Process = false;
            try
            {
                Process p = System.Diagnostics.Process.GetCurrentProcess();
                IntPtr hProcess = p.Handle;
                // A failed call or any exception leaves the flag false, so callers receive false
                // instead of an error.
                bool OSResult=NativeMethods.IsWow64Process(hProcess, ref isWow64Process);
                if (OSResult == false)

                    isWow64Process = false;

            }
            catch (Exception ex)
            {

            }
            return isWow64Process;
        }
        /// <summary>
        /// The file check and the try/catch mean a missing or unstartable program never escapes as
        /// an exception to the mouse handler.
        /// </summary>
        private void launchWET(string s)
        {
            try
            {
                if (File.Exists(s))
                {
                    CDiagnosticLog.GetLogHandler().AddLog("lauchWet " + s);
                    ProcessStartInfo startInfo = new ProcessStartInfo(s);
                    // With ErrorDialog false, a failure to start throws instead of showing a
                    // system dialog, and the catch logs it.
                    startInfo.ErrorDialog = false;
                    startInfo.UseShellExecute = true;
                    // Start can return null under shell execute; disposing only frees the Process
                    // handle and leaves the started program running.
                    Process.Start(startInfo)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(s + ex.Message);
            }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
           WoWRevert();
           // Navigation happens whether or not the elevated start succeeded, because WoWRevert
           // catches its own failures.
           parentCtrl.GoBack();
        }
        /// <summary>
        /// While redirection is off, a 32-bit process resolves %windir%\system32 to the native
        /// 64-bit folder instead of SysWOW64. Redirection is restored only after Process.Start, so
        /// the start sees the native path. A declined consent prompt is written to the console.
        /// </summary>
        private void WoWRevert()
        {
            // Receives the previous redirection state so the revert below can restore exactly that
            // state.
            IntPtr oldValue = IntPtr.Zero;
            NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue);
            string wetPath = Environment.ExpandEnvironmentVariables("%windir%\\system32\\migwiz\\migwiz.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo(wetPath);
            startInfo.UseShellExecute = true;
            // The runas verb requests elevation, and it only works because UseShellExecute is
            // true.
            startInfo.Verb = "runas";
            try
            {
                Process.Start(startInfo)?.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(wetPath + ex.Message);
            }
            // Runs on every path, since the catch above swallows start failures, so redirection is
            // never left disabled.
            NativeMethods.Wow64RevertWow64FsRedirection(oldValue);
        }
        private void home_button_Click(object sender, RoutedEventArgs e)
        {
            parentCtrl.GoBack();
            // The event is recorded after navigating back, with the source Home Button, the target
            // MainFrame and the gadget FileTransfer.
            L2RecordTouchPointInfo.RecordTouchPointInfo("Home Button", "MainFrame", "FileTransfer");//DTM event          
        }
        private void ItemsControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WoWRevert();
            L2RecordTouchPointInfo.RecordTouchPointInfo(wet, "File Transfer Gadget", "L2 Link");//DTM event
            // Marking the preview event handled stops the bubbling MouseLeftButtonUp from reaching
            // ordinary handlers, so the click is not processed a second time.
            e.Handled = true;
        }
    }
}
