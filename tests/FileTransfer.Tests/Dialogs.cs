/*
 * Answers the message boxes that a form under test opens, and keeps their texts. A 50 ms Windows
 * Forms timer ticks on the UI thread's message loop, which includes the loop a modal box runs, and
 * scans the open forms. Each visible form whose type declares a private msgbox_text field and that
 * has no result yet has that text added to Boxes and gets the chosen answer. Field reads any
 * private instance field by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace FileTransfer.Tests
{
    /// <summary>
    /// Drives a shown dialog as the user would and answers the message boxes it opens, keeping
    /// their texts.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Timer timer = new Timer();

        public Dialogs(DialogResult answer = DialogResult.OK)
        {
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to a list first, because setting DialogResult closes
                // the box and changes the open forms while they are being walked.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        Boxes.Add((string)text.GetValue(form));
                        form.DialogResult = answer;
                    }
                }
            };
            timer.Start();
        }

        public List<string> Boxes { get; } = new List<string>();

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
