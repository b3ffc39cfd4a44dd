/* Stand-in for the DevExpress WinForms editors that the sign-in panel uses (XtraEditors, their
   Properties repository items and appearance), built on plain Windows Forms controls. */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        readonly Control owner;
        Control? parent;
        int delta;

        internal AppearanceObject(Control owner)
        {
            this.owner = owner;
            owner.ParentChanged += (s, e) =>
            {
                if (parent != null) parent.FontChanged -= Apply;
                parent = owner.Parent;
                if (parent != null) parent.FontChanged += Apply;
                Apply(s, e);
            };
        }

        public AppearanceOptions Options { get; } = new AppearanceOptions();

        // Points added to the font the control would inherit.
        public int FontSizeDelta { get => delta; set { delta = value; Apply(null, EventArgs.Empty); } }

        void Apply(object? sender, EventArgs e)
        {
            if (delta == 0) return;
            var f = owner.Parent?.Font ?? Control.DefaultFont;
            owner.Font = new Font(f.FontFamily, f.SizeInPoints + delta, f.Style, GraphicsUnit.Point);
        }
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        internal RepositoryItem(Control owner) => Appearance = new AppearanceObject(owner);
        public AppearanceObject Appearance { get; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        readonly TextBox box;
        internal RepositoryItemTextEdit(TextBox box) : base(box) => this.box = box;
        public CharacterCasing CharacterCasing { get => box.CharacterCasing; set => box.CharacterCasing = value; }
        public bool UseSystemPasswordChar { get => box.UseSystemPasswordChar; set => box.UseSystemPasswordChar = value; }
    }

    public class RepositoryItemImageComboBox : RepositoryItem
    {
        internal RepositoryItemImageComboBox(ImageComboBoxEdit owner) : base(owner) => Items = new ImageComboBoxItemCollection(owner);
        public ImageComboBoxItemCollection Items { get; }
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        readonly ProgressBar bar;
        internal RepositoryItemProgressBar(ProgressBar bar) : base(bar) => this.bar = bar;
        public int Maximum { get => bar.Maximum; set => bar.Maximum = value; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) => Kind = kind;
        public ButtonPredefines Kind { get; }
    }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value) { Description = description; Value = value; }
        public string Description { get; }
        public object Value { get; }
        public override string ToString() => Description;
    }

    public class ImageComboBoxItemCollection
    {
        readonly ImageComboBoxEdit owner;
        internal ImageComboBoxItemCollection(ImageComboBoxEdit owner) => this.owner = owner;
        public void Add(ImageComboBoxItem item) => owner.Items.Add(item);
        /// <summary>
        /// Clearing drops the selection and raises EditValueChanged when an item was selected. In
        /// DevExpress, EditValue is kept apart from the items and does not change on Clear.
        /// </summary>
        public void Clear() { owner.Items.Clear(); owner.SelectionChanged(); }
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, Vertical }

    public class XtraUserControl : UserControl { }

    public class SimpleButton : Button { }

    // Sizes itself to its text by default; Vertical keeps the width and fits the height to the wrapped text.
    public class LabelControl : Label
    {
        LabelAutoSizeMode autoSizeMode;

        public LabelControl()
        {
            AutoSize = true;
            Appearance = new AppearanceObject(this);
        }

        public AppearanceObject Appearance { get; }

        public LabelAutoSizeMode AutoSizeMode
        {
            get => autoSizeMode;
            set { autoSizeMode = value; AutoSize = value == LabelAutoSizeMode.Default; FitHeight(); }
        }

        void FitHeight()
        {
            if (autoSizeMode == LabelAutoSizeMode.Vertical)
                Height = TextRenderer.MeasureText(Text, Font, new Size(Width, int.MaxValue), TextFormatFlags.WordBreak).Height + Padding.Vertical;
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); FitHeight(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitHeight(); }
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); FitHeight(); }
    }

    public class TextEdit : TextBox
    {
        public TextEdit() => Properties = new RepositoryItemTextEdit(this);
        public RepositoryItemTextEdit Properties { get; }
    }

    // A drop-down list of ImageComboBoxItems; EditValue is the selected item's Value.
    public class ImageComboBoxEdit : ComboBox
    {
        object? shown;

        public ImageComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemImageComboBox(this);
        }

        public RepositoryItemImageComboBox Properties { get; }

        public event EventHandler? EditValueChanged;

        /// <summary>
        /// Here EditValue only mirrors the selected item. Setting a value that matches no item
        /// leaves nothing selected and reads back as null. DevExpress keeps whatever value was set,
        /// even one not in the list.
        /// </summary>
        public object? EditValue
        {
            get => (SelectedItem as ImageComboBoxItem)?.Value;
            set
            {
                var index = -1;
                for (var i = 0; i < Items.Count && index < 0; i++)
                    if (Equals(((ImageComboBoxItem)Items[i]).Value, value)) index = i;
                SelectedIndex = index;
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); SelectionChanged(); }

        /// <summary>
        /// The event fires only when the selected item really changes. Setting the selected item
        /// again raises nothing.
        /// </summary>
        internal void SelectionChanged()
        {
            if (SelectedItem == shown) return;
            shown = SelectedItem;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() => Properties = new RepositoryItemProgressBar(this);
        public RepositoryItemProgressBar Properties { get; }
        public int Position { get => Value; set => Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
    }
}
