using System;
using System.Collections;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
  using BTHBTraceEntry = LANLETRA.HDT.Functions.BTHB.BTHBTraceEntry;

  /// <summary>
  /// Search Address dialog of the trace entry viewer: finds a hex address among the shown trace
  /// entries (the address column of the first or second line) and selects its row.
  /// </summary>
  public class BTHBAddressSearch : System.Windows.Forms.Form
  {
    private TraceEntryFrm m_traceFrm;
    private int m_lastIndex = -1;
    private System.Windows.Forms.Label lbAddress;
    private System.Windows.Forms.TextBox tbAddress;
    private System.Windows.Forms.Button buFindNext;
    private System.Windows.Forms.Button buClose;
    private System.Windows.Forms.Label lbStatus;

    public BTHBAddressSearch()
    {
      lbAddress = new Label();
      tbAddress = new TextBox();
      buFindNext = new Button();
      buClose = new Button();
      lbStatus = new Label();
      lbAddress.Text = "Address (hex):";
      lbAddress.SetBounds(8, 12, 90, 20);
      tbAddress.SetBounds(100, 10, 150, 20);
      buFindNext.Text = "Find Next";
      buFindNext.SetBounds(260, 8, 80, 24);
      buFindNext.Click += new EventHandler(buFindNext_Click);
      buClose.Text = "Close";
      buClose.SetBounds(260, 38, 80, 24);
      buClose.DialogResult = DialogResult.Cancel;
      lbStatus.SetBounds(8, 42, 240, 20);
      this.Controls.AddRange(new Control[] { lbAddress, tbAddress, buFindNext, buClose, lbStatus });
      this.AcceptButton = buFindNext;
      this.CancelButton = buClose;
      this.ClientSize = new System.Drawing.Size(350, 70);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Search Address";
    }

    public void Init(TraceEntryFrm traceFrm)
    {
      m_traceFrm = traceFrm;
      m_lastIndex = -1;
    }

    /// <summary>
    /// Searches from the entry after the last match, wrapping once, and selects the matching grid
    /// row (entry line 1 is grid row 3). Returns the row, or -1 when no shown entry has the address.
    /// </summary>
    public int FindNext(ulong address)
    {
      ArrayList entries = m_traceFrm.m_Controller.traceEntries;
      int count = (entries == null) ? 0 : entries.Count;
      for (int n = 1; n <= count; n++)
      {
        int i = (m_lastIndex + n) % count;
        BTHBTraceEntry entry = entries[i] as BTHBTraceEntry;
        int row = -1;
        if (entry.Tag <= 0x0B && entry.FirstLineAddress == address)
          row = entry.LineNumber + 2;
        else if (entry.EntryHigh != null && entry.SecondLineAddress == address)
          row = entry.LineNumber + 3;
        if (row > 0)
        {
          m_lastIndex = i;
          GridControl grid = m_traceFrm.hdtGridControl1;
          grid.Selections.Clear();
          grid.Selections.Add(GridRangeInfo.Row(row));
          grid.ScrollCellInView(row, 1);
          return row;
        }
      }
      return -1;
    }

    private void buFindNext_Click(object sender, EventArgs e)
    {
      ulong address;
      if (!UInt64.TryParse(tbAddress.Text.Trim(), System.Globalization.NumberStyles.AllowHexSpecifier, null, out address))
      {
        lbStatus.Text = "Enter the address in hex.";
        return;
      }
      lbStatus.Text = (FindNext(address) > 0) ? "" : "Address not found.";
    }
  }
}
