using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;

namespace Torritix.RALVORIA.ImageUploader.Client.Pages
{
	/// <summary>
	/// Interaction logic for LoginPage.xaml
	/// </summary>
	public partial class LoginPage : UserControl
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public LoginPage()
		{
			InitializeComponent();
			DataContextChanged += LoginPage_DataContextChanged;
		}

		#region override Methods
		/// <summary>
		/// On render the content, focus the username initially, 
		/// and default the caps lock indicator off
		/// </summary>
		/// <param name="drawingContext">The drawing context</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// Runs on every render, so focus returns to the user name box whenever the page is
			// redrawn.
			Keyboard.Focus(UserName);
			// Sets the caps-lock indicator from the current key state, so it is right before any
			// key is pressed.
			CheckCapsLock();
		}

		/// <summary>
		/// this allows us to look at key presses anywhere in the form
		/// </summary>
		/// <param name="e">The key event args</param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Checked on every key release anywhere in the page, so toggling caps lock updates the
			// warning at once.
			CheckCapsLock();

			// Enter key allows us to do the Server Login
			if (e.Key == Key.Return)
			{
				// only if we're on the Login page
				if (UserName.IsFocused || PwBox.IsFocused)
				{
					// The view model only sees a flag; it is expected to act on the flag being set
					// to true.
					var viewModel = (DataContext as LoginViewModel);
					if (viewModel != null)
					{
						viewModel.EnterKeyPressed = true;
					}
				}
			}

			base.OnKeyUp(e);
		}

		#endregion

		#region Control Events and Delegates
		private void PwBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// PasswordBox.Password cannot be bound, so the view model gets it here.
			var viewModel = (DataContext as LoginViewModel);
			if (viewModel != null)
			{
				viewModel.Password = PwBox.Password;
			}
		}

		private void LoginPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The view model clears the password after each login attempt and on reset; the box follows.
			var viewModel = e.NewValue as LoginViewModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += (s, args) =>
				{
					if (args.PropertyName == "Password" && PwBox.Password != (viewModel.Password ?? string.Empty))
					{
						PwBox.Password = viewModel.Password ?? string.Empty;
					}
				};
			}
		}
		#endregion

		#region Methods
		private void CheckCapsLock()
		{
			// Console.CapsLock reads the keyboard toggle state and works without a console window.
			bool capslockstate = Console.CapsLock;

			// Hidden rather than Collapsed keeps the layout from shifting when the warning
			// toggles.
			CapsLockOnIndicator.Visibility =
				capslockstate
					? Visibility.Visible
					: Visibility.Hidden;
		}
		#endregion
	}
}
