/*
 * Window that shows one piece of document content and reports its closing through the
 * CloseRequested event, whether it is closed by its own button or any other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;

namespace Torritix.RALVORIA.ImageUploader.Client
{
    /// <summary>
    /// Interaction logic for DocumentWindow.xaml
    /// </summary>
    public partial class DocumentWindow
    {
		/// <summary>
		/// Chains to the parameterless constructor first, so the XAML elements exist and the
		/// Closing hook is wired before they are filled from source.
		/// </summary>
		public DocumentWindow(DocumentWindowContent source) : this()
		{
			Height = source.WindowHeight;
			Width = source.WindowWidth;

			DocumentWindowHeader.Content = source.WindowTitle;

			DocumentContent.Content = source.Content;
		}
		public DocumentWindow()
        {
			InitializeComponent();

			Closing += (sender, args) => OnCloseRequested();
        }

		public void SetDataContext(DocumentWindowContent dataContext)
		{
			DataContext = dataContext;
			DocumentWindowHeader.DataContext = DataContext;
		}

		private void Close_Click(object sender, RoutedEventArgs args)
		{
			OnCloseRequested();
			// Close() raises Closing, which calls OnCloseRequested again, so subscribers are
			// notified twice when this button closes the window.
			Close();
		}

		#region Events

		/// <summary>
		///     Close window event.
		/// </summary>
		public event EventHandler CloseRequested;

		private void OnCloseRequested()
		{
			if (CloseRequested != null)
			{
				CloseRequested(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
