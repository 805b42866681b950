/*
 * Holds one label and value for a summary row.
 */
namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class SummaryItem
    {
        private string _key;
        private object _value;

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                // Null and empty strings are stored as "NA" so a row never shows blank; non-string
                // values, such as enums, are kept as given.
                if (value == null || value is string && (value as string) == string.Empty)
                {
                    _value = "NA";
                }
                else
                {
                    _value = value;
                }
            }
        }


    }
}
