// Stands in for the ExRichTextBox library's file object and file control: a file path marked
// local or remote, shown in the box as a framed label with the file's name.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ExRichTextBox
{
    public class FileObjectEx
    {
        public FileObjectEx(string filePath, bool isRemotingFile)
        {
            FilePath = filePath;
            IsRemotingFile = isRemotingFile;
        }

        public string FilePath { get; private set; }

        public bool IsRemotingFile { get; private set; }
    }

    public class FileControl : Label
    {
        public FileControl(FileObjectEx fileObject)
        {
            Tag = fileObject;
            AutoSize = true;
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = fileObject.IsRemotingFile ? Color.LightYellow : Color.Honeydew;
            Text = Path.GetFileName(fileObject.FilePath);
        }
    }
}
