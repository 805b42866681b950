/*
 * Calls the exchange service over HTTP with WebClient. Each URL is the server address setting plus
 * "/Service1.svc/" and the operation with its query. ListFiles, ListTexts and GetMD5 each run the
 * request on a thread-pool task, read the response with DataContractSerializer and pass the result
 * to the matching event. SendText posts on the caller's thread, so its errors reach the caller
 * directly.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using WcfService1;

namespace FileTransfer
{
    public class ListFileCompletedEventArgs : EventArgs
    {
        public ListFileCompletedEventArgs(FileListModel[] result) { Result = result; }

        public FileListModel[] Result { get; }
    }

    public class ListTextCompletedEventArgs : EventArgs
    {
        public ListTextCompletedEventArgs(string[] result) { Result = result; }

        public string[] Result { get; }
    }

    public class GetMD5CompletedEventArgs : EventArgs
    {
        public GetMD5CompletedEventArgs(string result) { Result = result; }

        public string Result { get; }
    }

    /// <summary>
    /// Calls the exchange service at the server address setting. The list and MD5 calls answer
    /// through their events on a background thread.
    /// </summary>
    public class ServiceConnector
    {
        public event Action<ListFileCompletedEventArgs> OnListFileCompleted;
        public event Action<ListTextCompletedEventArgs> OnListTextCompleted;
        public event Action<GetMD5CompletedEventArgs> OnGetMD5Completed;

        public void ListFiles(string token)
        {
            // The token is escaped so characters such as & or + cannot split the query. If the
            // request or deserialization throws, the discarded task ends faulted and the event is
            // not raised.
            Task.Run(() => Raise(() => OnListFileCompleted, new ListFileCompletedEventArgs(Call<FileListModel[]>("ListFiles?token=" + Uri.EscapeDataString(token)))));
        }

        public void ListTexts(string token)
        {
            Task.Run(() => Raise(() => OnListTextCompleted, new ListTextCompletedEventArgs(Call<string[]>("ListTexts?token=" + Uri.EscapeDataString(token)))));
        }

        public Task GetMD5(string token, int id)
        {
            // Returns the task, so a caller can wait until the handler has run or observe a
            // failure.
            return Task.Run(() => Raise(() => OnGetMD5Completed, new GetMD5CompletedEventArgs(Call<string>("GetMD5?token=" + Uri.EscapeDataString(token) + "&id=" + id))));
        }

        public void SendText(string token, string text)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // UploadString without a method name sends a POST, with the text as the UTF-8
                // body.
                client.UploadString(Address("SendText?token=" + Uri.EscapeDataString(token)), text);
            }
        }

        // The handler is read once the answer is in, as the callers subscribe after calling.
        static void Raise<T>(Func<Action<T>> handler, T e)
        {
            // The null-conditional call skips raising when the event has no subscriber at that
            // moment.
            handler()?.Invoke(e);
        }

        static T Call<T>(string operation)
        {
            using (var client = new WebClient())
            using (Stream stream = client.OpenRead(Address(operation)))
            {
                // The response must be DataContract XML for T; other content makes ReadObject
                // throw.
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }

        static string Address(string operation)
        {
            return SettingsFile.GetOption(SettingsFile.Option.serverAddress) + "/Service1.svc/" + operation;
        }
    }
}
