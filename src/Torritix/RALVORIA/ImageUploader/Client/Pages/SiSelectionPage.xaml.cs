using System;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
    /// <summary>
    /// Interaction logic for SiSelectionPage.xaml
    /// </summary>
    public partial class SiSelectionPage : UserControl
    {
		#region Members

		#endregion

		#region Constructors
        /// <summary>
        /// Constructor for the Service Information page
        /// </summary>
        public SiSelectionPage()
        {
            InitializeComponent();
        }

		#endregion

		#region UserControl, ListView and GridView Events
        /// <summary>
        /// Assigns the second column the remaining gridview width after
        /// the first column assignment.
        /// </summary>
        /// <param name="sender">ListView control</param>
        /// <param name="e">SizeChanged event</param>
		private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
            ListView viewListView = sender as ListView;

            if (viewListView == null)
				return;

		    GridView lvGridView = viewListView.View as GridView;

            if (lvGridView == null)
				return;

			// Example: a 500 wide list with a 150 wide first column gives the second column 330.
			double gridSize = viewListView.ActualWidth;

		    // With a single column there is no second column to stretch, and indexing Columns[1]
		    // would throw.
		    if (lvGridView.Columns.Count == 1)
			    return;

            //Leave room for the scrollbar; 20 is matching the UI. A list narrower than that gives
            //the second column no width rather than a negative one, which the column refuses.
			lvGridView.Columns[1].Width = Math.Max(0, gridSize - lvGridView.Columns[0].Width - 20);
        }
		#endregion
    }
}
