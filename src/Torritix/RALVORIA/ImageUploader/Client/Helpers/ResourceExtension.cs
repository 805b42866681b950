using System;
using System.Windows.Markup;

namespace Torritix.RALVORIA.ImageUploader.Client.Helpers
{
    /// <summary>
    /// Gives XAML the text of a Properties.Resources entry, e.g. {helpers:Resource c_LoginPage_WindowTitle}.
    /// x:Static reaches public members only, and the generated Resources class is internal. The
    /// text follows the UI culture that MainApplication sets.
    /// </summary>
    public class ResourceExtension : MarkupExtension
    {
        public ResourceExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Properties.Resources.ResourceManager.GetString(Key, Properties.Resources.Culture);
        }
    }
}
