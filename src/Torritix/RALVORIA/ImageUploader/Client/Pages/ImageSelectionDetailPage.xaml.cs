using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
    /// <summary>
    /// Interaction logic for ImageSelectionDetailPage.xaml
    /// </summary>
    public partial class ImageSelectionDetailPage : UserControl
    {
		#region Members

		#endregion

		#region Constructors
        /// <summary>
        /// Default constructor for the ImageSelectionDetailPage.
        /// </summary>
        public ImageSelectionDetailPage()
        {
            // Loads the XAML-defined controls; this page has no code-behind logic beyond that.
            InitializeComponent();
        }

		#endregion
    }
}
