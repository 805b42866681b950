using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for UploadCompletePage.xaml
	/// </summary>
	public partial class UploadCompletePage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public UploadCompletePage()
		{
			InitializeComponent();
		}
	}
}
