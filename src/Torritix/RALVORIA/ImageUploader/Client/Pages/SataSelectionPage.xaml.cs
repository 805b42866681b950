using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
    /// <summary>
    /// Interaction logic for SataSelectionPage.xaml
    /// </summary>
    public partial class SataSelectionPage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public SataSelectionPage()
		{
			InitializeComponent();
		}
	}
}
