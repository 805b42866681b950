// Stands in for Xamarin.Android's Android.Views, Android.Widget, Android.Text and Android.Util
// (Mono.Android): the views of the app's layouts, list adapters, menus and toasts, each able to
// describe itself in text.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Gone (8) is missing here, so a layout with android:visibility set to gone fails to parse in
    /// this stub, where Android hides the view and gives it no space.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4 }

    public class View
    {
        public int Id { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; } = true;
        /// <summary>
        /// These are fixed at 0 here, where Android gives the view's position and padding in
        /// pixels.
        /// </summary>
        public int Top => 0;
        public int PaddingTop => 0;
        public event EventHandler Click;

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? (T)this : null;

        public bool PerformClick()
        {
            OnClick();
            Click?.Invoke(this, EventArgs.Empty);
            // This always returns true here, where Android returns true only if a click listener
            // was called.
            return true;
        }

        internal virtual void OnClick() { }

        /// <summary>What a person sees of the view; empty when it is hidden.</summary>
        internal virtual IEnumerable<string> Describe() => new string[0];

        /// <summary>The view's id name and state, before what it shows.</summary>
        protected string Label => (Id != 0 ? Phone.Name(Id) : "") + (Enabled ? "" : " (disabled)") + (Id != 0 || !Enabled ? ": " : "");
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public override T FindViewById<T>(int id)
        {
            return base.FindViewById<T>(id) ?? Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
        }

        internal override IEnumerable<string> Describe() => Children.Where(c => c.Visibility == ViewStates.Visible).SelectMany(c => c.Describe());
    }

    public class LayoutInflater
    {
        /// <summary>
        /// The root is ignored and the view is never attached to it, unlike Android, which attaches
        /// the view when a root is given.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => Phone.Inflate(resource);
    }

    public interface IMenu
    {
        void Clear();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    internal class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string Title;
    }

    internal class Menu : IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
        public void Clear() => Items.Clear();
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu) => ((Menu)menu).Items.AddRange(Phone.InflateMenu(menuRes));
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        string text = "";

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        internal override IEnumerable<string> Describe() => new[] { Label + Text };
    }

    public class EditText : TextView
    {
        internal override IEnumerable<string> Describe() => new[] { Label + "[" + Text + "]" };
    }

    public class Button : TextView
    {
        internal override IEnumerable<string> Describe() => new[] { Label + "(" + Text + ")" };
    }

    public class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
        }

        bool isChecked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
                }
            }
        }

        internal override void OnClick() => Checked = !Checked;

        internal override IEnumerable<string> Describe() => new[] { Label + "[" + (Checked ? "x" : " ") + "] " + Text };
    }

    public class CheckBox : CompoundButton
    {
    }

    public class ProgressBar : View
    {
        int progress;

        /// <summary>Kept between 0 and the maximum, 100.</summary>
        public int Progress
        {
            get { return progress; }
            set { progress = Math.Clamp(value, 0, 100); }
        }

        internal override IEnumerable<string> Describe() => new[] { Label + "working... " + Progress + "%" };
    }

    public enum ChoiceMode { None = 0, Multiple = 2 }

    public interface IListAdapter
    {
        int Count { get; }
        object GetItem(int position);
    }

    public class ArrayAdapter<T> : IListAdapter
    {
        readonly IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            // The context and row layout are ignored; Android's adapter uses the layout to build
            // each row's view.
            this.objects = objects;
        }

        public int Count => objects.Count;
        public object GetItem(int position) => objects[position];
    }

    public class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; internal set; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void OnItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
    }

    public class ListView : AdapterView
    {
        IListAdapter adapter;
        readonly SparseBooleanArray checkedItems = new SparseBooleanArray();

        /// <summary>A new adapter clears the checked items.</summary>
        public IListAdapter Adapter
        {
            get { return adapter; }
            set { adapter = value; checkedItems.Clear(); }
        }

        public ChoiceMode ChoiceMode { get; set; }
        public int Count => adapter?.Count ?? 0;
        public SparseBooleanArray CheckedItemPositions => checkedItems;
        public int FirstVisiblePosition { get; private set; }

        public void SetAdapter(IListAdapter adapter) => Adapter = adapter;
        public void SetItemChecked(int position, bool value) => checkedItems.Put(position, value);
        public object GetItemAtPosition(int position) => adapter.GetItem(position);
        /// <summary>
        /// Any index below the row count minus the first visible position gives a new empty view,
        /// where Android gives only rows laid out on screen; SetSelectionFromTop ignores its
        /// offset.
        /// </summary>
        public View GetChildAt(int index) => index < Count - FirstVisiblePosition ? new View() : null;
        public void SetSelectionFromTop(int position, int y) => FirstVisiblePosition = position;

        /// <summary>A tap on a row: in multiple choice it toggles the row's check.</summary>
        public void PerformItemClick(int position)
        {
            if (ChoiceMode == ChoiceMode.Multiple)
            {
                SetItemChecked(position, !checkedItems.Get(position));
            }
            OnItemClick(position);
        }

        internal override IEnumerable<string> Describe()
        {
            yield return Label + (Count == 0 ? "(empty)" : "");
            for (int i = 0; i < Count; i++)
            {
                yield return "   " + i + ". " + (ChoiceMode == ChoiceMode.Multiple ? (checkedItems.Get(i) ? "[x] " : "[ ] ") : "") + GetItemAtPosition(i);
            }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Phone.Show("toast: " + text);
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Util
{
    public class SparseBooleanArray
    {
        readonly Dictionary<int, bool> values = new Dictionary<int, bool>();

        public bool Get(int key) => values.TryGetValue(key, out bool value) && value;
        public void Put(int key, bool value) => values[key] = value;
        public void Clear() => values.Clear();
    }
}
