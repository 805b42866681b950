// Stand-in for the host shell's taltaVel.Utilities.L2RecordTouchPointInfo: the usage recorder.
// Each touch point is written as one line to %LOCALAPPDATA%\taltaVel\TouchPoints.log.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace taltaVel.Utilities
{
    public static class L2RecordTouchPointInfo
    {
        static readonly string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "taltaVel", "TouchPoints.log");

        public static void RecordTouchPointInfo(string name, string place, string kind)
        {
            lock (logPath)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                File.AppendAllText(logPath, String.Join("\t", DateTime.Now.ToString("s"), name, place, kind) + Environment.NewLine);
            }
        }

        /// <summary>
        /// Records the item chosen in a list; XML items are named by their text.
        /// </summary>
        public static void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectionChangedEventArgs args = e as SelectionChangedEventArgs;
            if (args == null || args.AddedItems.Count == 0)
                return;
            object item = args.AddedItems[0];
            string name = item is XmlNode ? ((XmlNode)item).InnerText : Convert.ToString(item);
            RecordTouchPointInfo(name, ((FrameworkElement)sender).Name, "Selection");
        }
    }
}
