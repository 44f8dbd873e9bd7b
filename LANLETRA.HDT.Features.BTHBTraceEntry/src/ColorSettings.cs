/*
 * Edits the colour of each trace tag on a working copy of the caller's array. Init keeps a
 * reference to the caller's array and clones it. The owner-drawn list paints each tag row in its
 * edited colour. Change, or a double-click, edits one entry through a ColorDialog, and OK copies
 * the working copy back element by element. Init must run before the dialog is shown, because the
 * drawing and Change handlers index m_edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LANLETRA.HDT.Functions.BTHB;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
  /// <summary>
  /// Custom Colors dialog of the trace entry viewer: one colour per trace tag. The caller's array
  /// is changed only when the dialog closes with OK.
  /// </summary>
  public class ColorSettings : System.Windows.Forms.Form
  {
    /// <summary>
    /// The caller's array itself, so Accept's Array.Copy writes into the array the caller holds.
    /// </summary>
    private Color[] m_colors;
    /// <summary>
    /// Working copy that SetColor edits and lbTags_DrawItem reads.
    /// </summary>
    private Color[] m_edited;
    private System.Windows.Forms.ListBox lbTags;
    private System.Windows.Forms.Button buChange;
    private System.Windows.Forms.Button buOK;
    private System.Windows.Forms.Button buCancel;

    public ColorSettings()
    {
      lbTags = new ListBox();
      buChange = new Button();
      buOK = new Button();
      buCancel = new Button();
      lbTags.SetBounds(8, 8, 220, 240);
      // OwnerDrawFixed makes the list raise DrawItem for every row, which lbTags_DrawItem uses to
      // paint the tag colours.
      lbTags.DrawMode = DrawMode.OwnerDrawFixed;
      lbTags.DrawItem += new DrawItemEventHandler(lbTags_DrawItem);
      lbTags.DoubleClick += new EventHandler(buChange_Click);
      buChange.Text = "Change...";
      buChange.SetBounds(236, 8, 80, 24);
      buChange.Click += new EventHandler(buChange_Click);
      buOK.Text = "OK";
      buOK.SetBounds(236, 194, 80, 24);
      buOK.Click += new EventHandler(buOK_Click);
      buCancel.Text = "Cancel";
      buCancel.SetBounds(236, 224, 80, 24);
      buCancel.DialogResult = DialogResult.Cancel;
      this.Controls.AddRange(new Control[] { lbTags, buChange, buOK, buCancel });
      this.AcceptButton = buOK;
      this.CancelButton = buCancel;
      this.ClientSize = new Size(324, 256);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Trace Entry Colors";
    }

    public void Init(ref Color[] colors)
    {
      m_colors = colors;
      // Color is a value type, so edits to the clone leave the caller's entries as they are until
      // Accept.
      m_edited = (Color[])colors.Clone();
      lbTags.Items.Clear();
      // Each item is the tag number in hex, then its BTHB_ENTRY_TAG name; for example, index 11
      // gives "B " followed by the name. For an index with no enum member, GetName returns null
      // and concatenation treats it as empty.
      for (int i = 0; i < m_edited.Length; i++)
        lbTags.Items.Add(i.ToString("X") + " " + Enum.GetName(typeof(BTHB_ENTRY_TAG), i));
    }

    /// <summary>Sets the colour shown for one tag; the caller's array is updated by Accept.</summary>
    public void SetColor(int tag, Color color)
    {
      m_edited[tag] = color;
      // Repaints the list so the new colour shows at once.
      lbTags.Invalidate();
    }

    /// <summary>Copies the edited colours into the caller's array (the OK button).</summary>
    public void Accept()
    {
      // Both arrays have the same length because m_edited was cloned from m_colors.
      Array.Copy(m_edited, m_colors, m_edited.Length);
    }

    private void lbTags_DrawItem(object sender, DrawItemEventArgs e)
    {
      // An index of -1 has no item to draw.
      if (e.Index < 0) return;
      using (Brush b = new SolidBrush(m_edited[e.Index]))
        e.Graphics.FillRectangle(b, e.Bounds);
      // The text is always black, whatever the background colour.
      e.Graphics.DrawString(lbTags.Items[e.Index].ToString(), lbTags.Font, Brushes.Black, e.Bounds);
      e.DrawFocusRectangle();
    }

    private void buChange_Click(object sender, EventArgs e)
    {
      if (lbTags.SelectedIndex < 0) return;
      ColorDialog dlg = new ColorDialog();
      dlg.Color = m_edited[lbTags.SelectedIndex];
      if (dlg.ShowDialog(this) == DialogResult.OK)
        SetColor(lbTags.SelectedIndex, dlg.Color);
    }

    private void buOK_Click(object sender, EventArgs e)
    {
      Accept();
      // Setting DialogResult on a modal form closes it.
      this.DialogResult = DialogResult.OK;
    }
  }
}
