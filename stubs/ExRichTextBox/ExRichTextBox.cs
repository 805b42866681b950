// Stands in for the ExRichTextBox library (a RichTextBox that embeds controls such as file icons
// and clickable hit texts): written from the FileTransfer dialogs' calls. Each inserted control
// sits on its own line over a placeholder character of its own; clicking it selects that
// character as an object, and a double-click reaches the box's MouseDoubleClick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ExRichTextBox
{
    public enum RtfColor
    {
        Black,
        White
    }

    public enum HitTextType
    {
        Link
    }

    /// <summary>
    /// A clickable text in the box and what kind of text it is.
    /// </summary>
    public class HitTextTypeObjectFuncationClass
    {
        public HitTextTypeObjectFuncationClass(string hitText, HitTextType textType)
        {
            HitText = hitText;
            TextType = textType;
        }

        public string HitText { get; private set; }

        public HitTextType TextType { get; private set; }
    }

    public class ExRichTextBox : RichTextBox
    {
        // Placeholders are taken from the private use area: the character for id n is E000 + n.
        private const char FirstPlaceholder = '\uE000';

        private uint nextControlId = 1;
        private readonly List<KeyValuePair<int, HitTextTypeObjectFuncationClass>> hitTexts = new List<KeyValuePair<int, HitTextTypeObjectFuncationClass>>();
        private RtfColor textColor;
        private readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        public ExRichTextBox()
        {
            InsertControlDictionary = new Dictionary<uint, Control>();
            InsertControlDictionaryPastion = new Dictionary<int, Control>();
        }

        /// <summary>
        /// Inserted controls by their id.
        /// </summary>
        public Dictionary<uint, Control> InsertControlDictionary { get; set; }

        /// <summary>
        /// Inserted controls by the text position of their placeholder.
        /// </summary>
        public Dictionary<int, Control> InsertControlDictionaryPastion { get; private set; }

        public Hashtable PictureKeyValues { get; set; }

        public RtfColor HiglightColor { get; set; }

        public RtfColor TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                ForeColor = Color.FromName(value.ToString());
            }
        }

        /// <summary>
        /// Object when the selection is exactly one inserted control's placeholder.
        /// </summary>
        public new RichTextBoxSelectionTypes SelectionType
        {
            get
            {
                if (SelectionLength == 1 && InsertControlDictionaryPastion.ContainsKey(SelectionStart))
                    return RichTextBoxSelectionTypes.Object;
                return base.SelectionType;
            }
        }

        /// <summary>
        /// Inserts the control at the caret, on a line of its own.
        /// </summary>
        public void InsertControl(Control control)
        {
            uint id = nextControlId++;
            char placeholder = (char)(FirstPlaceholder + id);
            bool readOnly = ReadOnly;
            ReadOnly = false;
            if (SelectionStart > 0 && Text[SelectionStart - 1] != '\n')
                SelectedText = "\n";
            SelectedText = placeholder + "\n";
            ReadOnly = readOnly;

            control.MouseDown += Control_MouseDown;
            control.MouseDoubleClick += Control_MouseDoubleClick;
            InsertControlDictionary[id] = control;
            Controls.Add(control);
            LayoutControls();
            FormatText();
        }

        /// <summary>
        /// The inserted control whose placeholder is at the given position, or null.
        /// </summary>
        public Control SelectionControl(int position)
        {
            Control control;
            InsertControlDictionaryPastion.TryGetValue(position, out control);
            return control;
        }

        /// <summary>
        /// Appends a clickable text; a click on it raises LinkClicked with the text. The value is
        /// not kept: no caller reads it.
        /// </summary>
        public void HitTextValue(string hitText, string value, HitTextType textType)
        {
            int position = TextLength;
            AppendText(hitText);
            hitTexts.Add(new KeyValuePair<int, HitTextTypeObjectFuncationClass>(position, new HitTextTypeObjectFuncationClass(hitText, textType)));
            FormatText();
        }

        /// <summary>
        /// The hit text the link text belongs to, or null.
        /// </summary>
        public HitTextTypeObjectFuncationClass DisopseHitText(string linkText)
        {
            foreach (var item in hitTexts)
            {
                if (item.Value.HitText == linkText)
                    return item.Value;
            }
            return null;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int index = GetCharIndexFromPosition(e.Location);
            foreach (var item in hitTexts)
            {
                if (index >= item.Key && index < item.Key + item.Value.HitText.Length)
                {
                    OnLinkClicked(new LinkClickedEventArgs(item.Value.HitText));
                    break;
                }
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            LayoutControls();
        }

        // Positions are only known, and formats only kept, once the box is shown.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            FormatText();
            LayoutControls();
        }

        protected override void OnVScroll(EventArgs e)
        {
            base.OnVScroll(e);
            LayoutControls();
        }

        // Keys the controls by where their placeholders now are, drops those whose placeholder
        // was deleted, and moves each over its placeholder.
        private void LayoutControls()
        {
            string text = Text;
            InsertControlDictionaryPastion.Clear();
            for (int i = 0; i < text.Length; i++)
            {
                Control control;
                if (text[i] >= FirstPlaceholder && InsertControlDictionary.TryGetValue((uint)(text[i] - FirstPlaceholder), out control))
                {
                    InsertControlDictionaryPastion[i] = control;
                    control.Location = GetPositionFromCharIndex(i);
                }
            }
            foreach (var item in InsertControlDictionary.Where(c => !InsertControlDictionaryPastion.ContainsValue(c.Value)).ToList())
            {
                InsertControlDictionary.Remove(item.Key);
                Controls.Remove(item.Value);
            }
        }

        // Hit texts are blue and underlined; a placeholder's font makes its line as high as its
        // control.
        private void FormatText()
        {
            // Formats set before the box is shown are lost, and Mono's layout fails on them.
            if (!Visible)
                return;
            int start = SelectionStart;
            int length = SelectionLength;
            foreach (var item in hitTexts)
            {
                Select(item.Key, item.Value.HitText.Length);
                SelectionColor = Color.Blue;
                SelectionBackColor = Color.FromName(HiglightColor.ToString());
                SelectionFont = FontOf(Font.Height, FontStyle.Underline);
            }
            foreach (var item in InsertControlDictionaryPastion)
            {
                Select(item.Key, 1);
                SelectionFont = FontOf(item.Value.Height + 2, FontStyle.Regular);
            }
            Select(start, length);
        }

        // One font object per line height and style: Mono's text layout fails on several equal
        // fonts in one box.
        private Font FontOf(int height, FontStyle style)
        {
            string key = height + style.ToString();
            Font font;
            if (!fonts.TryGetValue(key, out font))
            {
                font = new Font(Font.FontFamily, Font.Size * height / Font.Height, style);
                fonts[key] = font;
            }
            return font;
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            int position = ControlPosition(sender as Control);
            if (position >= 0)
                Select(position, 1);
        }

        private void Control_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Control control = sender as Control;
            Select(ControlPosition(control), 1);
            OnMouseDoubleClick(new MouseEventArgs(e.Button, e.Clicks, e.X + control.Left, e.Y + control.Top, e.Delta));
        }

        private int ControlPosition(Control control)
        {
            foreach (var item in InsertControlDictionaryPastion)
            {
                if (item.Value == control)
                    return item.Key;
            }
            return -1;
        }
    }
}
