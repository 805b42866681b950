using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Helpers;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for ImageSelectionPage.xaml
	/// </summary>
	public partial class ImageSelectionPage : UserControl
	{
		#region Constructors

		/// <summary>
		/// default constructor
		/// </summary>
		public ImageSelectionPage()
		{
			InitializeComponent();
		}

		#endregion

		#region override Methods
		/// <summary>
		/// On render the content
		/// </summary>
		/// <param name="drawingContext">The drawing context</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// Runs on every render, so focus returns to the friendly name box whenever the page is
			// redrawn.
			Keyboard.Focus(ImageFriendlyNameText);
		}

		/// <summary>
		/// this allows us to look at key presses anywhere in the form
		/// </summary>
		/// <param name="e">The key event args</param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Enter key confirms the image friendly name
			if (e.Key == Key.Return)
			{
				// only if the image friendly name box has focus
				if (ImageFriendlyNameText.IsFocused)
				{
					var viewModel = (DataContext as ImageSelectionViewModel);
					if (viewModel != null)
					{
						// Only sets a flag; the view model decides what confirming the name does.
						viewModel.EnterKeyPressed = true;
					}
				}
			}

			base.OnKeyUp(e);
		}

		#endregion
	}
}
