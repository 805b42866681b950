/*
 * Exchanges short texts through a service using a token, which is either scanned as a QR code with
 * ZXing or typed in, and must be exactly 10 characters. The token is kept in the shared
 * Addons.Token, so it survives the fragment being recreated on tab switches. Sending posts
 * textBox2's content through ServiceConnector on a background task. A polling loop, also on a
 * background task, asks for the text list every two seconds and shows replies in listBox1. Tapping
 * an item copies it, or offers to open a link found in it. The Addons.listText flag gates both the
 * loop and reply handling, and MainActivity clears it when this tab is unselected.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Net;
using Android.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Mobile;

namespace FileTransfer
{
    public class TextFragment : Fragment
    {
        /// <summary>
        /// Last list received from the service; it is null until the first reply arrives.
        /// </summary>
        List<string> receivedText;
        Button button1;
        Button button2;
        Button button3;
        EditText textBox1;
        EditText textBox2;
        ListView listBox1;
        TextView label1;
        /// <summary>
        /// The current polling task. ListTexts compares its own task id with this field, so
        /// replacing it stops any older loop.
        /// </summary>
        Task lister;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var _view = inflater.Inflate(Resource.Layout.text, null);
            button1 = _view.FindViewById<Button>(Resource.Id.button1);
            button2 = _view.FindViewById<Button>(Resource.Id.button2);
            button3 = _view.FindViewById<Button>(Resource.Id.button3);
            textBox1 = _view.FindViewById<EditText>(Resource.Id.textBox1);
            textBox2 = _view.FindViewById<EditText>(Resource.Id.textBox2);
            listBox1 = _view.FindViewById<ListView>(Resource.Id.list1);
            label1 = _view.FindViewById<TextView>(Resource.Id.label1);
            listBox1.ItemClick += ListBox1_ItemClick;
            textBox2.TextChanged += TextBox2_TextChanged;
            button3.Click += Button3_Click;
            button2.Click += Button2_Click;
            button1.Click += async (sender, e) =>
            {
                // The scanner is initialised with the application before each scan, then awaited
                // without blocking the UI thread.
                MobileBarcodeScanner.Initialize(Activity.Application);
                var scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();
                // A null result makes the comparison false and leads to the toast. Only a scanned
                // text of exactly 10 characters becomes the token, and the send button starts
                // disabled until something is typed.
                if (result?.Text.Length == 10)
                {
                    Addons.Token = result.Text;
                    label1.Text = "Token: " + Addons.Token;
                    button3.Visibility = ViewStates.Visible;
                    textBox2.Visibility = ViewStates.Visible;
                    button3.Enabled = false;
                }
                else
                {
                    Activity.RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.invalid_token), ToastLength.Short).Show());
                }
                // Polling starts after every scan, valid or not. After an invalid scan it keeps
                // using any earlier token; with no token set, the loop ends at once.
                StartListingTexts();
            };
            // When a token already exists, the label and send controls are restored, but polling
            // is not started here.
            if (!string.IsNullOrEmpty(Addons.Token))
            {
                label1.Text = "Token: " + Addons.Token;
                button3.Visibility = ViewStates.Visible;
                textBox2.Visibility = ViewStates.Visible;
                if (textBox2.Text.Length == 0)
                {
                    button3.Enabled = false;
                }
            }
            return _view;
        }

        private void ListBox1_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Looks for domain-like text anywhere in the item, with its scheme if it has one: 2 to
            // 256 allowed characters, a dot, then 2 to 6 letters, as in "example.com/page".
            string pattern = @"((https?|ftp)://)?[-a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)";
            // The item text is read from the adapter at the tapped position and matched
            // case-insensitively.
            string text = (string)listBox1.GetItemAtPosition(e.Position);
            Match m = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // Polling pauses while the dialog is open; each dialog button, or closing it, starts
                // it again. Open opens the matched link, not the whole item.
                Addons.listText = false;
                AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                alert.SetTitle(Resources.GetString(Resource.String.uri_action));
                alert.SetMessage(Resources.GetString(Resource.String.open_uri) + " " + text);
                alert.SetPositiveButton(Resources.GetString(Resource.String.open), (senderAlert, args) =>
                {
                    string link = m.Value;
                    if (!link.Contains("http://") && !link.Contains("https://") && !link.Contains("ftp://"))
                    {
                        link = "http://" + link;
                    }
                    Android.Net.Uri uri = Android.Net.Uri.Parse(link);
                    Intent intent = new Intent(Intent.ActionView, uri);
                    StartActivity(intent);
                    StartListingTexts();
                });
                alert.SetNegativeButton(Resources.GetString(Resource.String.copy_to_clipboard), (senderAlert, args) => {
                    CopyToClipboard(text);
                    StartListingTexts();
                });
                AlertDialog dialog = alert.Create();
                dialog.CancelEvent += (senderAlert, args) => StartListingTexts();
                dialog.Show();
            }
            else
            {
                // Items with no link-like text are copied at once, without a dialog or any pause
                // in polling.
                CopyToClipboard(text);
            }
        }

        /// <summary>
        /// The clip is labelled with the app name, and a toast confirms the copy.
        /// </summary>
        void CopyToClipboard(string text)
        {
            ClipboardManager clipboard = (ClipboardManager)Activity.GetSystemService("clipboard");
            ClipData clip = ClipData.NewPlainText(Resources.GetString(Resource.String.app_name), text);
            clipboard.PrimaryClip = clip;
            Activity.RunOnUiThread(() => Toast.MakeText(Application.Context, Resources.GetString(Resource.String.copied), ToastLength.Short).Show());
        }

        /// <summary>
        /// Keeps the send button enabled exactly while the input holds at least one character.
        /// </summary>
        private void TextBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox2.Text.Length > 0)
            {
                button3.Enabled = true ;
            }
            else
            {
                button3.Enabled = false;
            }
        }

        private void Button3_Click(object sender, EventArgs e)
        {
                if (textBox2.Text.Length > 0)
                {
                    // Sending needs a non-empty input and a reported connection. Offline, only a
                    // no-internet toast appears and the input is left as is.
                    if (OtherMethods.IsOnline((ConnectivityManager)Activity.GetSystemService("connectivity")))
                    {
                      // The network call runs off the UI thread; the sent text is taken out of the
                      // input only after SendText returns, so what was typed meanwhile stays.
                      string text = textBox2.Text;
                      new Task(() =>
                    {
                        var sc = new ServiceConnector();
                        sc.SendText(Addons.Token, text);
                        // For example, if "hi" was sent and the box now reads "hi there", it
                        // becomes " there". If the text was changed so it no longer starts with
                        // "hi", it is left untouched.
                        Activity.RunOnUiThread(() => textBox2.Text = textBox2.Text.StartsWith(text) ? textBox2.Text.Substring(text.Length) : textBox2.Text);
                     }).Start();

                  }
                  else
                  {
                      Activity.RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.no_inet), ToastLength.Short).Show());

                  }
            }
        }
        /// <summary>
        /// A typed token must also be exactly 10 characters. Unlike a scan, an invalid entry only
        /// shows a toast and does not start polling.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            if (textBox1.Text.Length == 10)
            {
                Addons.Token = textBox1.Text;
                label1.Text = "Token: " + Addons.Token;
                button3.Visibility = ViewStates.Visible;
                textBox2.Visibility = ViewStates.Visible;
                button3.Enabled = false;
                StartListingTexts();
            }
            else
            {
                Activity.RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.invalid_token), ToastLength.Short).Show());
            }
        }

        /// <summary>
        /// Offline, neither the flag nor the task changes. Online, setting a new lister makes any
        /// running loop end at its next check, so two quick calls leave one loop polling.
        /// </summary>
        private void StartListingTexts()
        {
            if (OtherMethods.IsOnline((ConnectivityManager)Activity.GetSystemService("connectivity")))
            {
                Addons.listText = true;
                lister = new Task(() => ListTexts());
                lister.Start();
            }
            else
            {
                Activity.RunOnUiThread(() => Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.no_inet), ToastLength.Short).Show());
            }
        }

        private void ListTexts()
        {
            // Ends when polling is switched off, no token is set or a newer loop has started;
            // otherwise the service is asked every 2000 ms with a new connector.
            while (Addons.listText && Addons.Token?.Length > 0 && Task.CurrentId == lister.Id)
            {
                var sc = new ServiceConnector();
                sc.ListTexts(Addons.Token);
                sc.OnListTextCompleted += Sc_OnListTextCompleted;
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Replies are applied on the UI thread and ignored while listText is false. Late answers
        /// therefore do not redraw the list after the tab is left or while the link dialog is open.
        /// </summary>
        private void Sc_OnListTextCompleted(ListTextCompletedEventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                if (e.Result != receivedText?.ToArray() && Addons.listText)
                {
                    // The first visible row and its pixel offset from the top padding are saved
                    // before the adapter is replaced. For example, row 5 scrolled 20 px up gives
                    // index 5 and top -20, which SetSelectionFromTop restores afterwards.
                    var index = listBox1.FirstVisiblePosition;
                    var firstRow = listBox1.GetChildAt(0);
                    var top = (firstRow == null) ? 0 : (firstRow.Top - listBox1.PaddingTop);
                    receivedText = e.Result.ToList();
                    listBox1.Clickable = true;
                    listBox1.ChoiceMode = ChoiceMode.None;
                    RefreshList(receivedText.ToList(), Android.Resource.Layout.SimpleListItemActivated1);
                    listBox1.SetSelectionFromTop(index, top);
                }
            });
        }

        /// <summary>
        /// Each call builds a new adapter over the given list with the given row layout, using the
        /// application context, and posts the swap to the UI thread.
        /// </summary>
        private void RefreshList(IList<string> list, int type)
        {
            Activity.RunOnUiThread(() =>
            {
                ArrayAdapter<string> adapter = new ArrayAdapter<string>(Activity.Application, type, list);
                listBox1.Adapter = adapter;
            });
        }
    }
}
