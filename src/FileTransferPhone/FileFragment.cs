using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Animation;
using ZXing.Mobile;

namespace FileTransfer
{
  /// <summary>
  /// Main view with files
  /// </summary>
  public class FileFragment : Fragment
  {
    /// <summary>
    /// On which method are we and that triggers custom error
    /// </summary>
    enum ErrorType
    {
      /// <summary>
      /// Error with file size
      /// </summary>
      FileSize,
      /// <summary>
      /// Error with received token
      /// </summary>
      BadToken,
      /// <summary>
      /// Error with picking file
      /// </summary>
      PickError,
      /// <summary>
      /// Error with sending files contextual
      /// </summary>
      NoFiles,
      /// <summary>
      /// Error with uploading
      /// </summary>
      UploadError,
      /// <summary>
      /// Error with downloading
      /// </summary>
      DownloadError,
      /// <summary>
      /// Not files already sent in exchange box
      /// </summary>
      NoFilesToClear,
      /// <summary>
      /// No files to download
      /// </summary>
      NoFilesToDownload,
      /// <summary>
      /// No internet connection
      /// </summary>
      NoInternetConn,
    }
    /// <summary>
    /// File download flag
    /// </summary>
    private bool downloadingInProgress = false;
    /// <summary>
    /// File upload flag
    /// </summary>
    private bool uploadingInProgress = false;
    /// <summary>
    /// Download button
    /// </summary>
    private Button downloadButton;
    /// <summary>
    /// Download checked files button
    /// </summary>
    private Button button5;
    /// <summary>
    /// OK button with textbox
    /// </summary>
    private Button button4;
    /// <summary>
    /// Upload files button
    /// </summary>
    private Button button2;
    /// <summary>
    /// Button to choose QR camera
    /// </summary>
    private Button button1;
    /// <summary>
    /// Button to choose files to upload
    /// </summary>
    private Button button;
    /// <summary>
    /// Background refreshing files
    /// </summary>
    private CheckBox checkBox1;
    /// <summary>
    /// Text with token
    /// </summary>
    private TextView TokenLbl;
    /// <summary>
    /// List with files
    /// </summary>
    private ListView fileView;
    /// <summary>
    /// Input textbox for token
    /// </summary>
    private EditText tb1;
    /// <summary>
    /// Progressbar indeterminate
    /// </summary>
    private ProgressBar _progressBar;
    /// <summary>
    /// Method and thread for listing received files
    /// </summary>
    private Task FileLister;
    /// <summary>
    /// List of received files
    /// </summary>
    private WcfService1.FileListModel[] ReceivedFiles;
    /// <summary>
    /// Connector used for listing received files
    /// </summary>
    private ServiceConnector sc;
    /// <summary>
    /// Main method which initialize all things
    /// </summary>
    public override View OnCreateView( LayoutInflater inflater, ViewGroup container,
                                    Bundle savedInstanceState )
    {
      base.OnCreateView( inflater, container, savedInstanceState );


      View view = inflater.Inflate( Resource.Layout.MainScreen, null );
      if ( Addons.files == null )
      {
        Addons.files = new List<FileModel>();
      }

      button = view.FindViewById<Button>( Resource.Id.button );
      button1 = view.FindViewById<Button>( Resource.Id.button1 );
      button2 = view.FindViewById<Button>( Resource.Id.button2 );
      button4 = view.FindViewById<Button>( Resource.Id.button4 );
      button5 = view.FindViewById<Button>( Resource.Id.button5 );
      downloadButton = view.FindViewById<Button>( Resource.Id.button6 );
      TokenLbl = view.FindViewById<TextView>( Resource.Id.textView1 );
      fileView = view.FindViewById<ListView>( Resource.Id.listView1 );
      tb1 = view.FindViewById<EditText>( Resource.Id.editText1 );
      checkBox1 = view.FindViewById<CheckBox>( Resource.Id.checkBox1 );
      _progressBar = view.FindViewById<ProgressBar>( Resource.Id.progressBar );

      button.Click += Button_Click;
      button2.Click += Button2_Click;
      button4.Click += Button4_Click;
      button5.Click += Button5_Click;
      downloadButton.Click += DownloadButton_Click;
      checkBox1.CheckedChange += CheckBox1_CheckedChange;
      FileLister = new Task( ListFiles );

      if ( !String.IsNullOrEmpty( Addons.Token ) )
      {
        button.Visibility = ViewStates.Visible;
        checkBox1.Visibility = ViewStates.Visible;
        TokenLbl.Text = "Token: " + Addons.Token;
      }

      if ( Addons.files?.Count() > 0 )
      {
        RefreshList( Addons.files.Select( a => a.FileName ).ToList(), Android.Resource.Layout.SimpleListItem1 );
        button2.Visibility = ViewStates.Visible;
      }

      button1.Click += async ( sender, e ) =>
      {
        MobileBarcodeScanner.Initialize( Activity.Application );
        var scanner = new MobileBarcodeScanner();
        var result = await scanner.Scan();
        if ( result?.Text.Length == 10 )
        {
          Addons.Token = result.Text;
          TokenLbl.Text = "Token: " + Addons.Token;
          button.Visibility = ViewStates.Visible;
          checkBox1.Visibility = ViewStates.Visible;
          if ( Addons.files?.Count() > 0 )
          {
            button2.Visibility = ViewStates.Visible;
          }
        }
        else
        {
          ThrowError( ErrorType.BadToken );
        }
      };
      return view;
    }
    /// <summary>
    /// Download button method
    /// </summary>
    private void DownloadButton_Click( object sender, EventArgs e )
    {
      Download( true );
    }
    /// <summary>
    /// Dowloading file method - more info inside
    /// </summary>
    /// <param name="all">Is download all or only checked</param>
    private async void Download( bool all )
    {
      if ( OtherMethods.IsOnline( (ConnectivityManager) Activity.GetSystemService( "connectivity" ) ) )
      {
        if ( !downloadingInProgress )
        {
          if ( ReceivedFiles?.Count() > 0 )
          {
            _progressBar.Visibility = ViewStates.Visible;
            downloadingInProgress = true;
            Android.Util.SparseBooleanArray chcked = fileView.CheckedItemPositions;
            //the list shown when downloading started, as the refresh may replace ReceivedFiles meanwhile
            WcfService1.FileListModel[] received = ReceivedFiles;
            try
            {
              for ( int i = 0; i < received.Length; i++ )
              {
                if ( chcked.Get( i ) || all )
                {
                  var content = await DownloadFiles( FileTransfer.Addons.Token, received[i].Id );
                  var path = SettingsFile.GetOption( SettingsFile.Option.downloadPath );
                  path = Path.Combine(path, Path.GetFileName(received[i].FileName));
                  File.Create(path).Close();
                  File.WriteAllBytes( path, content );
                  //MD5 stuff
                  string MD5 = DownloadHelper.GetMD5( Addons.Token, received[i].Id);
                  var readMD5 = OtherMethods.checkMD5(new MemoryStream(content));
                  if ( MD5 != readMD5)
                  {
                    AlertDialog.Builder alert = new AlertDialog.Builder( Activity );
                    alert.SetTitle( Resources.GetString( Resource.String.MD5Error_Title ) );
                    alert.SetMessage( Resources.GetString( Resource.String.MD5Corrupted_Content ) );
                    //the loop waits for the answer, so Again downloads the same file once more
                    var answered = new TaskCompletionSource<bool>();
                    alert.SetPositiveButton( Resources.GetString( Resource.String.MD5Corrupted_Positive ), delegate( object senderAlert, DialogClickEventArgs args ) {
                        i--;
                        answered.SetResult( true );
                    } );
                    alert.SetNegativeButton( Resources.GetString( Resource.String.MD5Corrupted_Negative ), delegate( object senderAlert, DialogClickEventArgs args ) {
                        answered.SetResult( true );
                    } );
                    alert.Show().CancelEvent += delegate { answered.SetResult( true ); };
                    await answered.Task;
                  }
                  else
                  {
                    //open file
                    Intent intent = new Intent();
                    intent.SetAction( Intent.ActionView );

                    string mime = (from a in OtherMethods.mimeTypes
                                      where a.Key == Path.GetExtension( path )
                                      select a.Value).SingleOrDefault() ?? "*/*";

                    intent.SetDataAndType( Android.Net.Uri.Parse( "file://" + path ), mime );
                    PendingIntent pIntent = PendingIntent.GetActivity( Activity, 0, intent, PendingIntentFlags.OneShot );
                    //Notification
                    Android.Support.V4.App.NotificationCompat.Builder builder = new Android.Support.V4.App.NotificationCompat.Builder( Activity )
                        .SetAutoCancel( true ) //automatic closing on click
                        .SetContentIntent( pIntent ) //additional action
                        .SetContentTitle( Resources.GetString( Resource.String.FileExchange ) )
                        .SetSmallIcon( Resource.Drawable.icon ) //icon
                        .SetContentText( received[i].FileName );
                    //generaing notification
                    var notification = builder.Build();
                    var manager = (NotificationManager) Activity.GetSystemService( Android.Content.Context.NotificationService );
                    manager.Notify( i, notification );
                  }
                }
              }
              ToastShow( Resources.GetString( Resource.String.DownloadedToDownloadPath ), ToastLength.Long );
            }
            catch ( Exception ex )
            {
              ShowAlert( ex.Message );
            }
            downloadingInProgress = false;
            _progressBar.Visibility = ViewStates.Invisible;
          }
          else
          {
            ThrowError( ErrorType.NoFilesToDownload );
          }
        }
        else
        {
          ThrowError( ErrorType.DownloadError );
        }
      }
      else
      {
        ThrowError( ErrorType.NoInternetConn );
      }
    }
    /// <summary>
    /// Generic dialog alert
    /// </summary>
    /// <param name="str">content of alert</param>
    public void ShowAlert( string str )
    {
      AlertDialog.Builder alert = new AlertDialog.Builder( Activity );
      alert.SetMessage( str );
      alert.SetPositiveButton( "OK", ( senderAlert, args ) => {} );
      Activity.RunOnUiThread( () => {
          alert.Show();
      } );
    }
    /// <summary>
    /// Button to download checked received files to download path
    /// </summary>
    private void Button5_Click( object sender, EventArgs e )
    {
      Download( false );
    }
    /// <summary>
    /// Method to get files through http download with progress
    /// </summary>
    /// <param name="Token">Exchange's Token</param>
    /// <param name="Id">File's Id</param>
    /// <returns>Downloaded file with all bytes</returns>
    public async Task<byte[]> DownloadFiles( string Token, int Id )
    {
      _progressBar.Progress = 0;

      var downloadProgressIndicator = new Progress<DownloadBytesProgress>();
      downloadProgressIndicator.ProgressChanged+=delegate(object s, DownloadBytesProgress args) {
          _progressBar.Progress = (int)(100 * args.PercentComplete);
      };
      return await DownloadHelper.CreateDownloadTask( SettingsFile.GetOption( SettingsFile.Option.serverAddress ) + "/GetFile.aspx?token=" + Token + "&fileId=" + Id,
                                                                 downloadProgressIndicator );
    }
    /// <summary>
    /// Thread method to list files in exchange box from server
    /// </summary>
    private void ListFiles()
    {
      while ( Addons.list )
      {
        if ( OtherMethods.IsOnline( (ConnectivityManager) Activity.GetSystemService( "connectivity" ) ) )
        {
          //list files
          sc = new ServiceConnector();
          sc.ListFiles( Addons.Token );
          sc.OnListFileCompleted += Sc_OnListFileCompleted;
        }
        else
        {
          ThrowError( ErrorType.NoInternetConn );
        }
        System.Threading.Thread.Sleep( 2000 );
      }
    }
    /// <summary>
    /// Method called when thread done process with results from server
    /// </summary>
    private void Sc_OnListFileCompleted( ListFileCompletedEventArgs e )
    {
      Activity.RunOnUiThread( () => {
        //reslt of Async task and not activated only checkbox
        if ( !OtherMethods.CompareTwoStrangeLists( e.Result, ReceivedFiles ) && Addons.list )
          {
            List<int> checkboxesList = new List<int>();
            //if checkbox checked
            var chkd = fileView.CheckedItemPositions;
            for ( int i = 0; i < fileView.Count; i++ )
            {
              if ( chkd.Get( i ) )
              {
                checkboxesList.Add( i );
              }
            }
            //refres as usual
            ReceivedFiles = e.Result;
            fileView.Clickable = true;
            fileView.ChoiceMode = ChoiceMode.Multiple;
            RefreshList( ReceivedFiles.Select( a => a.FileName ).ToList(),
                       Android.Resource.Layout.SelectDialogMultiChoice );
            //check checkboxes
            foreach ( var item in checkboxesList )
            {
              fileView.SetItemChecked( item, true );
            }
          }
      } );
    }

    /// <summary>
    /// Main thread method
    /// </summary>
    private void CheckBox1_CheckedChange( object sender, CompoundButton.CheckedChangeEventArgs e )
    {
      if ( checkBox1.Checked )
      {
        if ( OtherMethods.IsOnline( (ConnectivityManager) Activity.GetSystemService( "connectivity" ) ) )
        {
          Addons.files?.Clear();
          button.Enabled = false;
          button2.Visibility = ViewStates.Invisible;
          Addons.list = true;
          FileLister = new Task( ListFiles );
          FileLister.Start();
          button5.Visibility = ViewStates.Visible;
          downloadButton.Visibility = ViewStates.Visible;
        }
        else
        {

          checkBox1.Checked = false;
          ThrowError( ErrorType.NoInternetConn );
        }
      }
      else
      {
        Addons.files?.Clear();
        button.Enabled = true;
        Addons.list = false;
        button5.Visibility = ViewStates.Invisible;
        downloadButton.Visibility = ViewStates.Invisible;
        ReceivedFiles = new WcfService1.FileListModel[0];
        RefreshList( new string[0], Android.Resource.Layout.SimpleListItem1 );
      }

    }
    /// <summary>
    /// Old-school OK button not QR camera
    /// </summary>
    private void Button4_Click( object sender, EventArgs e )
    {
      if ( tb1.Text.Length == 10 )
      {
        Addons.Token = tb1.Text;
        TokenLbl.Text = "Token: " + Addons.Token;
        button.Visibility = ViewStates.Visible;
        checkBox1.Visibility = ViewStates.Visible;
        if ( Addons.files?.Count() > 0 )
        {
          button2.Visibility = ViewStates.Visible;
        }
      }
      else
      {
        ThrowError( ErrorType.BadToken );
      }
    }
    /// <summary>
    /// Uploading files button
    /// </summary>
    private void Button2_Click( object sender, EventArgs e )
    {
      if ( OtherMethods.IsOnline( (ConnectivityManager) Activity.GetSystemService( "connectivity" ) ) )
      {
        if ( !uploadingInProgress )
        {
          uploadingInProgress = true;
          SendFiles();
          _progressBar.Visibility = ViewStates.Visible;
          ToastShow( Application.Context.Resources.GetString( Resource.String.SendingFiles ), ToastLength.Long );
        }
        else
        {
          ThrowError( ErrorType.UploadError );
        }
      }
      else
      {
        ThrowError( ErrorType.NoInternetConn );
      }
    }
    /// <summary>
    /// Generic file sender - quite cool
    /// </summary>
    private void SendFiles()
    {
      if ( Addons.files?.Count > 0 )
      {
        WebClient myWebClient = new WebClient();
        myWebClient.UploadFileAsync( new System.Uri( SettingsFile.GetOption( SettingsFile.Option.serverAddress ) + "/SendFile.aspx?token=" + Addons.Token ),
                                 Addons.files[0].Path );
        myWebClient.UploadProgressChanged += WebClient_UploadProgressChanged;
        myWebClient.UploadFileCompleted += WebClient_UploadFileCompleted;
      }
      else
      {
        ThrowError( ErrorType.NoFiles );
      }
    }
    /// <summary>
    /// Contains recursive method, so when file is send recall SendFiles()
    /// </summary>
    private void WebClient_UploadFileCompleted( object sender, UploadFileCompletedEventArgs e )
    {
      ( (WebClient) sender ).Dispose();
      if ( e.Error != null )
      {
        //the file stays first in the queue, to be sent again
        ShowAlert( e.Error.Message );
        _progressBar.Visibility = ViewStates.Invisible;
        uploadingInProgress = false;
      }
      else if ( Addons.files?.Count > 1 )
      {
        ToastShow( Addons.files[0].FileName + " " +
                 Resources.GetString( Resource.String.Sent ), ToastLength.Long );
        Addons.files.RemoveAt( 0 );
        RefreshList( Addons.files.Select( a => a.FileName ).ToList(), Android.Resource.Layout.SimpleListItem1 );
        SendFiles();
      }
      else
      {
        //the queue may have been cleared while the file was sent
        if ( Addons.files?.Count > 0 )
        {
          ToastShow( Addons.files[0].FileName + " " +
                   Resources.GetString( Resource.String.LastSent ), ToastLength.Long );
          Addons.files.RemoveAt( 0 );
        }
        RefreshList( new List<string>(), Android.Resource.Layout.SimpleListItem1 );
        _progressBar.Visibility = ViewStates.Invisible;
        button2.Visibility = ViewStates.Invisible;
        uploadingInProgress = false;
      }
    }
    /// <summary>
    /// Fuction with progress bar
    /// </summary>
    private void WebClient_UploadProgressChanged( object sender, UploadProgressChangedEventArgs e )
    {
      _progressBar.Progress = (int) ( e.BytesSent * 100 / e.TotalBytesToSend );
    }
    
    /// <summary>
    /// Generic refresh list
    /// </summary>
    private void RefreshList(IList<string> list, int type)
    {
        Activity.RunOnUiThread(() => {
          ArrayAdapter<String> adapter = new ArrayAdapter<String>( Activity.Application, type, list );
          fileView.SetAdapter( adapter );
        } );
    }
    /// <summary>
    /// Toast method
    /// </summary>
    public void ToastShow( string body, ToastLength length )
    {
        Activity.RunOnUiThread(() => 
        {
          Toast.MakeText(Android.App.Application.Context, body, length).Show( );
        });
    }
    /// <summary>
    /// Adding files to queue
    /// </summary>
    private void Button_Click( object sender, EventArgs e )
    {
      Intent intent = new Intent();
      intent.SetAction( Intent.ActionGetContent );
      intent.PutExtra( Intent.ExtraAllowMultiple, true );
      intent.SetType( "*/*" );
      Activity.StartActivityForResult( Intent.CreateChooser( intent, Application.Context.Resources.GetString( Resource.String.ChooseFile ) ), Addons.PickFileId );
    }
    /// <summary>
    /// Main error method with toasts
    /// </summary>
    private void ThrowError( ErrorType erT )
    {
      switch ( erT )
      {
        case ErrorType.FileSize:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.FileTooBig ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.BadToken:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.WrongToken ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.PickError:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.WrongFilePath ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.NoFiles:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.NoFilesToSend ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.UploadError:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.OneUploadActivity ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.NoFilesToClear:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.NoFilesToDelete ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.DownloadError:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.AlreadyDownloading ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.NoFilesToDownload:
          Activity.RunOnUiThread (() => {
            ToastShow( Android.App.Application.Context.Resources.GetString( Resource.String.NoFilesToDownload ),
                     ToastLength.Short );
          });
          break;
        case ErrorType.NoInternetConn:
           Activity.RunOnUiThread(() => 
           {
                  Android.Widget.Toast.MakeText(Android.App.Application.Context, Android.App.Application.Context.Resources.GetString( Resource.String.NoInternet ), Android.Widget.ToastLength.Short).Show();
           });
          break;
      }
    }

  }
}
