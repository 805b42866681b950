using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for ScanPage.xaml
	/// </summary>
	public partial class ScanPage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public ScanPage()
		{
			InitializeComponent();
		}
	}
}
