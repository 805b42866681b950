using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for SummaryPage.xaml
	/// </summary>
	public partial class SummaryPage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public SummaryPage()
		{
			InitializeComponent();
		}
	}
}
