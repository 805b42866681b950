using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for PartitionPage.xaml
	/// </summary>
    public partial class PartitionPage : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined controls; no further setup here.
		/// </summary>
		public PartitionPage()
		{
			InitializeComponent();
		}
	}
}
