/*
 * Hosts two tabs, FileFragment and TextFragment, in one portrait activity that also accepts send,
 * send-multiple and view intents of any MIME type. Selecting a tab swaps its fragment into a
 * single container. Unselecting a tab clears a flag in Addons: list for the first tab, listText
 * for the second. The options menu opens a web page, the settings screen or info dialogs, and can
 * empty the shared file list. Picked files come back through OnActivityResult, are read into
 * memory and added to Addons.files, and the list view then shows them by name.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Database;
using Android.Provider;
using Android.Runtime;

namespace FileTransfer
{
    /// <summary>
    /// SingleTop means an intent that arrives while this activity is already on top reuses it
    /// instead of stacking a second copy.
    /// </summary>
    [Activity(Label = "FileTransfer",
        LaunchMode = LaunchMode.SingleTop,
        MainLauncher = true,
        Icon = "@drawable/icon",
        ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionSend, Intent.ActionSendMultiple, Intent.ActionView },
     Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
     DataMimeType = "*/*")]
    public class MainActivity : Activity
    {
        // Indexed by tab position, so entry 0 goes with the first AddTabToActionBar call and entry
        // 1 with the second; the array order and the call order must stay in step. The same two
        // instances are reused on every tab switch.
        Fragment[] _fragments;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.main);
            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
            SetContentView(Resource.Layout.main);
            _fragments = new Fragment[] {
                new FileFragment(),
                new TextFragment(),  
            };
            // Adding the first tab selects it, which raises TabSelected and puts _fragments[0]
            // into the container, so the array must already be filled at this point.
            AddTabToActionBar(Resource.String.tab1_text);
            AddTabToActionBar(Resource.String.tab2_text);

            // If the stored code version is "000", the changelog is shown; if it is anything else
            // that differs from the installed version name, the update info is shown. Either way
            // the stored value is then overwritten with the current version name, so an unchanged
            // version shows neither alert.
            string codeVersion = SettingsFile.GetOption(SettingsFile.Option.codeVersion);
            string version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            if (codeVersion == "000")
            {
                ShowAlert(Application.Context.Resources.GetString(Resource.String.changelog_content), Application.Context.Resources.GetString(Resource.String.changelog_title));
            }
            else if (codeVersion != version)
            {
                ShowAlert(Application.Context.Resources.GetString(Resource.String.update_app_info), Application.Context.Resources.GetString(Resource.String.changelog_title2));
            }
            SettingsFile.Update(SettingsFile.Option.codeVersion, version);
        }

        // Labels the tab from a string resource and wires both selection handlers; a tab's
        // position is the order in which it was added.
        void AddTabToActionBar(int labelResourceId)
        {
            ActionBar.Tab tab = ActionBar.NewTab()
                .SetText(labelResourceId);
            tab.TabSelected += TabOnTabSelected;
            tab.TabUnselected += Tab_TabUnselected;
            ActionBar.AddTab(tab);
        }

        // Position 0 clears Addons.list; any other position clears Addons.listText, which ends
        // TextFragment's polling loop and makes its reply handler skip list updates.
        private void Tab_TabUnselected(object sender, ActionBar.TabEventArgs e)
        {
           if((sender as ActionBar.Tab).Position == 0)
           {
                Addons.list = false;
           }
           else
            {
                Addons.listText = false;
            }
        }

        // Uses the transaction handed over with the event, which the action bar commits after the
        // switch, so no Commit call is made here.
        void TabOnTabSelected(object sender, ActionBar.TabEventArgs tabEventArgs)
        {
            ActionBar.Tab tab = (ActionBar.Tab)sender;
            Fragment fragment = _fragments[tab.Position];
            tabEventArgs.FragmentTransaction.Replace(Resource.Id.fragmentContainer, fragment);
        }

        // The menu is cleared before inflating because this runs each time the menu is prepared;
        // without Clear the items would pile up on every opening.
        public override bool OnPrepareOptionsMenu(Android.Views.IMenu menu)
        {
            menu.Clear();
            MenuInflater.Inflate(Resource.Menu.menu_main_actionbar, menu);
            return base.OnPrepareOptionsMenu(menu);
        }

        // Each handled item returns true to mark the event consumed; any id not listed here goes
        // to the base handler.
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_web_version:
                    {
                        string url = "http://ft.example";
                        Android.Net.Uri uri = Android.Net.Uri.Parse(url);
                        Intent intent = new Intent(Intent.ActionView, uri);
                        StartActivity(intent);
                        return true;
                    }
                case Resource.Id.menu_help:
                    {
                        ShowAlert(Application.Context.Resources.GetString(Resource.String.changelog_content), Application.Context.Resources.GetString(Resource.String.changelog_title));
                        return true;
                    }
                case Resource.Id.menu_clear:
                    {
                        // A null or empty list only gets an "empty list" toast. Otherwise the
                        // shared list is emptied, the list view is given an empty adapter, and the
                        // two buttons are hidden.
                        if (Addons.files != null && Addons.files.Count > 0)
                        {
                            Addons.files.Clear();
                            RunOnUiThread(() => {
                            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, new string[0]);
                            FindViewById<ListView>(Resource.Id.listView1).Adapter = adapter;
                            });
                            FindViewById<Button>(Resource.Id.button6).Visibility = ViewStates.Invisible;
                            FindViewById<Button>(Resource.Id.button2).Visibility = ViewStates.Invisible;
                        }
                        else
                        {
                            RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.empty_list), ToastLength.Short).Show());
                        }
                        return true;
                    }
                case Resource.Id.menu_sett:
                    {
                        Intent intent = new Intent(Application.Context, typeof(Settings));
                        StartActivity(intent);
                        return true;
                    }
                case Resource.Id.menu_changelog:
                    {
                        ShowAlert(Application.Context.Resources.GetString(Resource.String.update_app_info), Application.Context.Resources.GetString(Resource.String.changelog_title2));
                        break;
                    }
                case Resource.Id.menu_about:
                    {
                        ShowAlert(Application.Context.Resources.GetString(Resource.String.about_content), "");
                        return true;
                    }
            }
             return base.OnOptionsItemSelected(item);
        }

           // The OK button has an empty handler, so it only closes the dialog. Show is posted
           // through RunOnUiThread, so the method can be called from a background thread as well.
           public void ShowAlert(string str, string title)
           {
           AlertDialog.Builder alert = new AlertDialog.Builder(this);
           alert.SetMessage(str);
           alert.SetTitle(title);
           alert.SetPositiveButton("OK", (senderAlert, args) =>
           {
           });
           RunOnUiThread(() => alert.Show()); 
           }

           // Only results for Addons.PickFileId that come back Ok and carry data are handled; a
           // cancelled pick changes nothing. A single pick arrives in data.Data, and a multiple
           // pick arrives in ClipData with one item per file.
           protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
           {
            var pickFileButton = FindViewById<Button>(Resource.Id.button);
                if (requestCode == Addons.PickFileId)
                  {
                    if (resultCode == Result.Ok && data != null)
                      {
                        if (data.ClipData == null)
                        {
                            try
                            {
                                string filepath = GetPath.getPath(Application.Context, data.Data);
                                // Duplicates are detected by file name alone. A second file with
                                // the same name from another folder is skipped silently.
                                if (!Addons.files.Select(a => a.FileName).ToList().Contains(Path.GetFileName(filepath)))
                                {
                                // The whole file is read before its length is compared with
                                // Addons.FILELIMIT. An oversized file is therefore loaded once,
                                // then dropped with a file_error toast.
                                byte[] content = System.IO.File.ReadAllBytes(filepath);

                                if (content.LongLength > Addons.FILELIMIT)
                                {
                                    RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.file_error), ToastLength.Short).Show());
                                }
                                else
                                {
                                Addons.files.Add(new FileModel(Path.GetFileName(filepath), content, filepath));
                                }
                                }
                                // The list is rebuilt from Addons.files even when the pick was a
                                // duplicate or too large. pickFileButton becomes visible after the
                                // refresh has been posted.
                                RunOnUiThread(() => {
                                 ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, Addons.files.Select(file => file.FileName).ToList());

                                 FindViewById<ListView>(Resource.Id.listView1).Adapter = adapter;
                                   }
                               );
                                pickFileButton.Visibility = ViewStates.Visible;
                            }
                            catch
                            {
                                // Any failure while resolving the path or reading the file shows
                                // one empty_file toast. In this branch the list refresh and the
                                // button change are then skipped.
                                RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.empty_file), ToastLength.Short).Show());
                            }
                        }
                        else
                        {
                            // Each item gets its own try, so a failing file costs one toast and
                            // the loop goes on. For example, with three picks where the second
                            // name is already listed, the first and third are added.
                            for (int i = 0; i < data.ClipData.ItemCount; i++)
                            {
                                try
                                {
                                    string filepath = GetPath.getPath(Application.Context, data.ClipData.GetItemAt(i).Uri);
                                    if (!Addons.files.Select(file => file.FileName).ToList().Contains(Path.GetFileName(filepath)))
                                    {
                                    byte[] content = System.IO.File.ReadAllBytes(filepath);
                                    if (content.LongLength > Addons.FILELIMIT)
                                    {
                                        RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.file_error), ToastLength.Short).Show());
                                    }
                                    else
                                    {
                                    Addons.files.Add(new FileModel(Path.GetFileName(filepath), content, filepath));
                                    }
                                    }
                                }
                                catch
                                {
                                    RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.empty_file), ToastLength.Short).Show());
                                }
                            }
                            // The list is refreshed once after the whole loop, not per item, and
                            // the button is shown even if nothing was added.
                            RunOnUiThread(() => {
                            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, Addons.files.Select(file => file.FileName).ToList());

                            FindViewById<ListView>(Resource.Id.listView1).Adapter = adapter;
                            });
                            pickFileButton.Visibility = ViewStates.Visible;
                        }
                       
                    }
                }   
           }
    }
}
