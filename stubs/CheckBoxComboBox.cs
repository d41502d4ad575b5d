// Stand-in for the PresentationControls CheckBoxComboBox control, written from the calls the toolkit
// makes: a ComboBox whose CheckBoxItems[i] is a check box for Items[i].
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PresentationControls
{
    /// <summary>
    /// A combo box whose items can be ticked: picking an item in the list flips its check box, the
    /// list draws each item's tick and the text shows the ticked items.
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        private readonly List<CheckBox> _checkBoxItems = new List<CheckBox>();
        private bool _updating;

        public CheckBoxComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>One check box per entry of Items, in the same order; brought in step on each read.</summary>
        public List<CheckBox> CheckBoxItems
        {
            get
            {
                while (_checkBoxItems.Count > Items.Count)
                    _checkBoxItems.RemoveAt(_checkBoxItems.Count - 1);
                while (_checkBoxItems.Count < Items.Count)
                {
                    var checkBox = new CheckBox();
                    checkBox.CheckedChanged += (sender, e) => ShowChecked();
                    _checkBoxItems.Add(checkBox);
                }
                for (int i = 0; i < Items.Count; i++)
                    _checkBoxItems[i].Text = GetItemText(Items[i]);
                return _checkBoxItems;
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_updating || SelectedIndex < 0)
                return;
            int index = SelectedIndex;
            _updating = true;
            CheckBoxItems[index].Checked = !CheckBoxItems[index].Checked;
            SelectedIndex = -1;
            _updating = false;
            ShowChecked();
        }

        /// <summary>
        /// Shows the ticked items as the text. A single item reads "X only", so the text never equals
        /// an item (setting the text to an item's name would select that item).
        /// </summary>
        private void ShowChecked()
        {
            if (_updating)
                return;
            _updating = true;
            string[] names = CheckBoxItems.Where(c => c.Checked).Select(c => c.Text).ToArray();
            Text = names.Length == 1 ? names[0] + " only" : string.Join(", ", names);
            _updating = false;
            Invalidate();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                var box = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - 12) / 2, 12, 12);
                ControlPaint.DrawCheckBox(e.Graphics, box, CheckBoxItems[e.Index].Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
                var textArea = new Rectangle(box.Right + 4, e.Bounds.Y, e.Bounds.Width - box.Right - 4, e.Bounds.Height);
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, textArea, e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
            e.DrawFocusRectangle();
        }
    }
}
