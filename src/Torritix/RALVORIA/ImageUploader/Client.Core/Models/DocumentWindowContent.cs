using System;
using System.Windows.Input;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Models
{
    /// <summary>
    /// A document shown in its own window (EULA, licences, support, log).
    /// </summary>
    public class DocumentWindowContent
    {
        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public string WindowTitle { get; set; }
        public object Content { get; set; }
    }

    /// <summary>
    /// A link in the support menu; Name selects the document, Display the label.
    /// </summary>
    public class SupportLink
    {
        public string Name { get; set; }
        public string Display { get; set; }
        public ICommand Command { get; set; }
    }

    /// <summary>
    /// One step of the start-up connectivity check.
    /// </summary>
    public class StepDetail
    {
        public string Text { get; set; }
        public StepState State { get; set; }
        public Func<bool> Command { get; set; }
        public Func<int, bool> CanExecute { get; set; }
        public string ImageSource { get; set; }
    }

    /// <summary>
    /// A SATA controller mode the upload knows.
    /// </summary>
    public class SataMapping
    {
        public string Mode { get; set; }
    }
}
