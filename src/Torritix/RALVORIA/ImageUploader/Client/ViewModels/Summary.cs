/*
 * Holds one titled group of key/value rows for a summary page; rows keep the order in which they
 * were added.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class Summary
    {
        private readonly List<SummaryItem> _summaryItems = new List<SummaryItem>();

        private string _header; 
 
        public string Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public void AddSummaryItem(string key, object value)
        {
            _summaryItems.Add(new SummaryItem { Key = key, Value = value });
        }

        public ReadOnlyCollection<SummaryItem> SummaryItems
        {
            // Each read wraps the live list in a new read-only view, so rows added later show
            // through but callers cannot add or remove rows.
            get { return new ReadOnlyCollection<SummaryItem>(_summaryItems); }
        }
    }
}
