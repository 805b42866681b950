using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for UploadPage.xaml
	/// </summary>
	public partial class UploadPage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public UploadPage()
		{
			InitializeComponent();
		}
	}
}
