using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for ScanSummaryPage.xaml
	/// </summary>
	public partial class ScanSummaryPage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public ScanSummaryPage()
		{
			InitializeComponent();
		}
	}
}
