using System.ComponentModel;
using System.Windows;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
	/// <summary>
	/// Comes from the .NET Project: Prism, where a similar class is used as the base class for 
	/// the RootViewModel
	/// </summary>
	public class BaseViewModel : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		/// <summary>
		/// Event to handle the property changed events
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// On property changed, raise the event if anyone is handling the event
		/// </summary>
		/// <param name="propertyName">The property that changed</param>
		public void OnPropertyChanged(string propertyName)
		{
			// only do work if somebody is listening
			if (PropertyChanged != null)
			{
				// delegate that does the raising
				OnUiThreadDelegate onUiThreadEventRaiser =
					() => PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

				// do it on the UI thread
				OnUiThread(onUiThreadEventRaiser);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Execute the delegate on the UI thread
		/// </summary>
		/// <param name="onUiThreadDelegate">The delegate to execute</param>
		protected void OnUiThread(OnUiThreadDelegate onUiThreadDelegate)
		{
			// With no application (e.g. in tests) or already on the UI thread, the handler runs
			// synchronously.
			if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
			{
				onUiThreadDelegate();
			}
			else
			{
				// From other threads the event is queued on the dispatcher, so it is raised later,
				// not before this returns.
				Application.Current.Dispatcher.BeginInvoke(onUiThreadDelegate);
			}
		}

		/// <summary>
		/// Tells us if we're in design mode using the static methon on the WPF object
		/// </summary>
		protected bool InDesignMode
		{
			// Uses a throwaway DependencyObject because the check needs an element instance.
			get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
		}
		#endregion

		#region Nested Classes
		/// <summary>
		/// delegate that does the UI thread raising
		/// </summary>
		protected delegate void OnUiThreadDelegate();
		#endregion
	}
}
