// Stand-in for the host shell's taltaVel.Utilities.Reminder and TaskService: the reminder tasks the
// shell schedules. A task is kept as %LOCALAPPDATA%\taltaVel\Tasks\<name>.xml, whose attributes hold
// its name and the time it was set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace taltaVel.Utilities
{
    public class Reminder
    {
        readonly Dictionary<string, DateTime> setTimes = new Dictionary<string, DateTime>();

        public void SetCurrentDateTime(string name)
        {
            setTimes[name] = DateTime.Now;
        }

        /// <summary>
        /// Writes the task for name with the time recorded by SetCurrentDateTime.
        /// </summary>
        public void SetXmlReminderByAttribute(string name)
        {
            string path = TaskService.GetTaskPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("Reminder", new XAttribute("Name", name), new XAttribute("DateTime", setTimes[name])).Save(path);
        }
    }

    public static class TaskService
    {
        internal static string GetTaskPath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "taltaVel", "Tasks", name + ".xml");
        }

        public static bool IsTaskExist(string name)
        {
            return File.Exists(GetTaskPath(name));
        }

        public static void DeleteTask(string name)
        {
            File.Delete(GetTaskPath(name));
        }
    }
}
