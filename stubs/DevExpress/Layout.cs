/* Stand-in for DevExpress's StackPanel: a FlowLayoutPanel whose own layout engine stacks the visible
   children top-down or left-to-right, centred across; stretched children share the space left along
   the stack. */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace DevExpress.Utils.Layout
{
    /// <summary>
    /// Each change of direction, indents, stretching or the panel's visibility reruns the one
    /// static layout engine, which reads the panel's private fields and places each child with
    /// SetBounds, returning AutoSize so that the parent lays out again when the panel sizes itself.
    /// </summary>
    public enum StackPanelLayoutDirection { LeftToRight, TopDown }

    public class StackPanel : FlowLayoutPanel, ISupportInitialize
    {
        static readonly LayoutEngine engine = new StackLayout();
        readonly HashSet<Control> stretched = new HashSet<Control>();
        StackPanelLayoutDirection direction;
        bool useSkinIndents;

        public StackPanel() => WrapContents = false;

        public override LayoutEngine LayoutEngine => engine;

        public StackPanelLayoutDirection LayoutDirection
        {
            get => direction;
            set { direction = value; PerformLayout(); }
        }

        // Keeps a 10-pixel indent inside the panel's edges.
        public bool UseSkinIndents { get => useSkinIndents; set { useSkinIndents = value; PerformLayout(); } }

        public void SetStretched(Control control, bool stretch)
        {
            if (stretch) stretched.Add(control); else stretched.Remove(control);
            PerformLayout();
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); PerformLayout(); }

        sealed class StackLayout : LayoutEngine
        {
            public override bool Layout(object container, LayoutEventArgs e)
            {
                var panel = (StackPanel)container;
                var area = panel.DisplayRectangle;
                if (panel.useSkinIndents) area.Inflate(-10, -10);
                var down = panel.direction == StackPanelLayoutDirection.TopDown;
                // Visible is false for every child until the panel itself shows; lay them all out then.
                var kids = panel.Controls.Cast<Control>().Where(c => c.Visible || !panel.Visible).ToList();
                Size Want(Control c) => c is Label && c.AutoSize ? c.GetPreferredSize(Size.Empty) : c.Size;
                int Along(Size s) => down ? s.Height : s.Width;
                var used = kids.Sum(c => (down ? c.Margin.Vertical : c.Margin.Horizontal) + (panel.stretched.Contains(c) ? 0 : Along(Want(c))));
                var count = kids.Count(panel.stretched.Contains);
                var share = count == 0 ? 0 : Math.Max(0, (Along(area.Size) - used) / count);
                var pos = down ? area.Top : area.Left;
                foreach (var c in kids)
                {
                    var size = Want(c);
                    var m = c.Margin;
                    var length = panel.stretched.Contains(c) ? share : Along(size);
                    if (down)
                    {
                        c.SetBounds(area.Left + m.Left + (area.Width - m.Horizontal - size.Width) / 2, pos + m.Top, size.Width, length);
                        pos += m.Vertical + length;
                    }
                    else
                    {
                        c.SetBounds(pos + m.Left, area.Top + m.Top + (area.Height - m.Vertical - size.Height) / 2, length, size.Height);
                        pos += m.Horizontal + length;
                    }
                }
                return panel.AutoSize;
            }
        }
    }
}
