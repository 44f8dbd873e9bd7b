/*
 * Builds a check list of the given choices with OK and Cancel below it, and sizes itself to fit
 * them. The owning grid cell renderer writes CheckedText before the list is shown and reads it
 * back after OK.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.DropDownCheckList
{
    /// <summary>
    /// The drop-down part of a check-list grid cell: the choices with a check box each, and OK and
    /// Cancel, which raise UserControlSave and UserControlCancel. CheckedText is the checked choices
    /// joined by ", ", the form the cell shows.
    /// </summary>
    public class DropDownUser : System.Windows.Forms.UserControl
    {
        private CheckedListBox m_list;

        public event EventHandler UserControlSave;
        public event EventHandler UserControlCancel;

        public DropDownUser(ArrayList choices)
        {
            m_list = new CheckedListBox();
            // With CheckOnClick, one click checks or unchecks an item, instead of a click to
            // select it and another to check it.
            m_list.CheckOnClick = true;
            m_list.IntegralHeight = false;
            foreach (object choice in choices)
                m_list.Items.Add(choice);
            Button butOK = new Button();
            Button butCancel = new Button();
            butOK.Text = "OK";
            butOK.Click += delegate(object s, EventArgs e) { if (UserControlSave != null) UserControlSave(this, e); };
            butCancel.Text = "Cancel";
            butCancel.Click += delegate(object s, EventArgs e) { if (UserControlCancel != null) UserControlCancel(this, e); };
            int width = 176;
            // The width starts at 176 pixels and grows to the widest choice's text width plus 30
            // for the check box.
            foreach (object choice in choices)
                width = Math.Max(width, TextRenderer.MeasureText(choice.ToString(), m_list.Font).Width + 30);
            // Each choice gets a row of font height plus 6, with at least one row, plus 8 in all;
            // for example, 3 choices at font height 13 give 3 * 19 + 8 = 65. The buttons sit 6
            // below the list, and the control adds 34 to the height for them.
            int height = Math.Max(1, choices.Count) * (m_list.Font.Height + 6) + 8;
            m_list.SetBounds(2, 2, width, height);
            butOK.SetBounds(2, height + 6, 70, 24);
            butCancel.SetBounds(78, height + 6, 70, 24);
            Controls.AddRange(new Control[] { m_list, butOK, butCancel });
            Size = new Size(width + 4, height + 34);
        }

        public string CheckedText
        {
            get
            {
                string text = "";
                // Items come in list order, so if "A" and "C" are checked the text is "A, C"; with
                // none checked it is "".
                foreach (object item in m_list.CheckedItems)
                    text += (text == "" ? "" : ", ") + item;
                return text;
            }
            set
            {
                ArrayList items = new ArrayList();
                // Each comma-separated part is trimmed, and an item is checked only if its text
                // matches a part exactly. A null value checks no item unless a choice's text is
                // empty.
                foreach (string s in (value == null ? "" : value).Split(','))
                    items.Add(s.Trim());
                for (int i = 0; i < m_list.Items.Count; i++)
                    m_list.SetItemChecked(i, items.Contains(m_list.Items[i].ToString()));
            }
        }
    }
}
