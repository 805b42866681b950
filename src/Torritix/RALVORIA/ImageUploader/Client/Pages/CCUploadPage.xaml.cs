using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{

    /// <summary>
    /// Interaction logic for CCUploadPage.xaml
    /// </summary>
    public partial class CCUploadPage : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined controls; no further setup here.
        /// </summary>
        public CCUploadPage()
        {
            InitializeComponent();
        }
    }
}
