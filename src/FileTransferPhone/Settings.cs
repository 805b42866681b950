/*
 * Shows the download path and server address in text fields filled from SettingsFile. Save writes
 * both back, shows a toast and closes the screen.
 */
using Android.App;
using Android.OS;
using Android.Widget;

namespace FileTransfer
{
    /// <summary>
    /// Settings screen: the download path and the exchange server
    /// </summary>
    [Activity(Label = "Settings")]
    public class Settings : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.settings);
            EditText downloadPath = FindViewById<EditText>(Resource.Id.downloadPath);
            EditText serverAddress = FindViewById<EditText>(Resource.Id.serverAddress);
            // Shows the stored value, or SettingsFile's default when none is stored.
            downloadPath.Text = SettingsFile.GetOption(SettingsFile.Option.downloadPath);
            serverAddress.Text = SettingsFile.GetOption(SettingsFile.Option.serverAddress);
            FindViewById<Button>(Resource.Id.saveButton).Click += (sender, e) =>
            {
                // Both options are written even when unchanged; each Update rewrites the whole
                // settings file.
                SettingsFile.Update(SettingsFile.Option.downloadPath, downloadPath.Text);
                SettingsFile.Update(SettingsFile.Option.serverAddress, serverAddress.Text);
                Toast.MakeText(Application.Context, Resources.GetString(Resource.String.saved), ToastLength.Short).Show();
                // Closes this activity, so the screen that opened it shows again.
                Finish();
            };
        }
    }
}
