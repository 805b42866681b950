// Stands in for Xamarin.Android's Android.OS, Android.Net, Android.Runtime and the framework's own
// resource ids (Mono.Android); Android.Database, Android.Provider and Android.Animation are imported
// by the app but nothing in them is used.
using System;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SelectDialogMultiChoice = 17367056;
            public const int SimpleListItemActivated1 = 17367062;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Net
{
    /// <summary>Like Android's, parsing never fails: a text that is no valid URI has no path.</summary>
    public sealed class Uri
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out System.Uri uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : null;
        public override string ToString() => text;
    }

    public class NetworkInfo
    {
        public bool IsConnected => Phone.Online;
    }

    /// <summary>The phone's network, switched on and off through Phone.Online.</summary>
    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo => Phone.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's generated Resource class (Resource.designer.cs).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Database { internal static class Unused { } }

namespace Android.Provider { internal static class Unused { } }

namespace Android.Animation { internal static class Unused { } }
