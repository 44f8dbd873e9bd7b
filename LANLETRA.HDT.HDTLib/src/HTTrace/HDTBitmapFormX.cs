/*
 * Shows a hex string as a grid of per-bit checkboxes and turns the edited checkboxes back into
 * hex. Each hex character takes four columns: row 1 holds a merged bit-range label, row 2 a merged
 * right-aligned field, and row 3 one checkbox per bit, most significant first. ShowBitmap sets the
 * shared tri-state flag, builds a new form for the value, shows it modally, and on OK reads the
 * result through getAlteredValue. With tri-state on, an "X" character shows as four X cells and
 * comes back as "X".
 */
using LANLETRA.HDT.HDTLib.HTTrace;
using Syncfusion.Windows.Forms.Grid;
using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.HTTrace
{
    public class HDTBitmapFormX : HDTBitmapForm
    {
        public HDTBitmapFormX() : base()
        {
        }

        public HDTBitmapFormX(string stringValue) : base(stringValue)
        {
        }

        /// <summary>
        /// Opens a new form for bitmapValue and writes the edited value back through the ref only
        /// when the dialog returned OK.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowBitmap(ref string bitmapValue, bool showTriState)
        {
             try
            {
                // The flag is static, so it is set before the new form is built, and every
                // instance reads the same value.
                m_showTriState = showTriState;
                HDTBitmapFormX partialMask = new HDTBitmapFormX(bitmapValue);
                DialogResult res = partialMask.ShowDialog();
                if (res == DialogResult.OK)
                    bitmapValue =  partialMask.getAlteredValue();
                return res;             
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:" + ex.ToString());
                // On any exception, the ref receives this fixed string and Cancel is returned.
                bitmapValue = "DEADBEEF";
                return DialogResult.Cancel;
            }
        }

        public static bool m_showTriState = false;

        /// <summary>
        /// Displays the bitmapped (hex) value in a form of a grid of individual checkboxes.
        /// </summary>
        /// <param name="StringValue"></param>
        public override void InitBitmap(string StringValue)
        {
            int StartBitPosition = 0;
            int EndBitPosition = 0;
            int maxLength = 0;
            string rightExpr = "";
              hdtGridControl1.Properties.ColHeaders = false;
            hdtGridControl1.Properties.RowHeaders = false;
            
            // Four columns per hex character, for example "A5" gives 8 columns.
            hdtGridControl1.ColCount = (StringValue.Length * 4);

            for (int i = 1; i <= hdtGridControl1.ColCount; i++)
            {
                hdtGridControl1.ColWidths[i] = 15;
            }

            for (int i = 1; i <= hdtGridControl1.RowCount; i++)
            {
                hdtGridControl1.RowHeights[i] = 15;
            }

            // Row 3 holds the bit checkboxes, and their Text is set to "1", "0" or "X" below.
            hdtGridControl1.RowStyles[3].CellType = "CheckBox";
            // Checkbox tristate as requested
            hdtGridControl1.RowStyles[3].TriState = m_showTriState;
            // Checkbox not flat
            hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;        
   
            int tempVal=0;
            // Need to change the Bitmapped values to both hex and checkbox values for each character,
            //  3 rows up to 4 bitwise values per hex character.
            int j = 0;
            for (int i = 1; i <= hdtGridControl1.ColCount; i += 4)
            {                
                
                // j walks the string one character per group of four columns.
                string hexVal = StringValue.Substring(j, 1);
                uint val = 0;
                try
                {
                    //Convert the hex string to a 32 bit usigned int
                    val = Convert.ToUInt32(hexVal, 16);
                }
                catch 
                {
                    val = 0;
                }
                j++;

                // The masks 8, 4, 2 and 1 map the character's bits to columns i to i+3, so "A"
                // (1010) gives 1, 0, 1, 0.
                if ((val & 0x8) > 0)
                {
                    hdtGridControl1[3, i].Text = "1";
                }
                else
                {
                    //if show tri state and value is X, block off bit
                    if (m_showTriState && hexVal == "X")
                    {
                        hdtGridControl1[3, i].Text = "X";
                    }
                    else
                    {
                        hdtGridControl1[3, i].Text = "0";
                    }
                }

                if ((val & 0x4) > 0)
                {
                    hdtGridControl1[3, i + 1].Text = "1";
                }
                else
                {
                    //if show tri state and value is X, block off bit
                    if (m_showTriState && hexVal == "X")
                    {
                        hdtGridControl1[3, i + 1].Text = "X";
                    }
                    else
                    {
                        hdtGridControl1[3, i + 1].Text = "0";
                    }
                }

                if ((val & 0x2) > 0)
                {
                    hdtGridControl1[3, i + 2].Text = "1";
                }
                else
                {
                    //if show tri state and value is X, block off bit
                    if (m_showTriState && hexVal == "X")
                    {
                        hdtGridControl1[3, i + 2].Text = "X";
                    }
                    else
                    {
                        hdtGridControl1[3, i + 2].Text = "0";
                    }
                }

                if ((val & 0x1) > 0)
                {
                    hdtGridControl1[3, i + 3].Text = "1";
                }
                else
                {
                    //if show tri state and value is X, block off bit
                    if (m_showTriState && hexVal== "X")
                    {
                        hdtGridControl1[3, i + 3].Text = "X";
                    }
                    else
                    {
                        hdtGridControl1[3, i + 3].Text = "0";
                    }
                }
            }

           

            for (int i = 1; i <= hdtGridControl1.ColCount; i += 4)
            {
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, i, 1, i + 3));
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, i, 2, i + 3));
                hdtGridControl1[1, i].CellType = "Static";
                hdtGridControl1[2, i].HorizontalAlignment = GridHorizontalAlignment.Right;

                //Complicated statement to print the bit labels in the grid.
                maxLength = 7;
                // Bits are numbered from the right. With 8 columns, the group at i = 1 covers bits
                // 7 to 4 and the group at i = 5 covers bits 3 to 0.
                StartBitPosition = hdtGridControl1.ColCount - i;
                EndBitPosition = hdtGridControl1.ColCount - i - 3;
                // Pads the label to 7 characters: "7" and "4" leave 5 spaces, giving "7     4".
                // Two-digit positions get fewer spaces.
                maxLength -= StartBitPosition.ToString().Length;
                maxLength -= EndBitPosition.ToString().Length;
                rightExpr = "";
                for (int t = 0; t < maxLength; t++) 
                {
                    rightExpr += " ";
                }
                hdtGridControl1[1, i].Text = StartBitPosition + rightExpr + EndBitPosition;
             }
          
            ConvertChecksToFields();
            hdtGridControl1.BackColor = System.Drawing.SystemColors.Control;
            hdtGridControl1.Properties.BackgroundColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// Rebuilds one hex character from each group of four row-3 cells.
        /// </summary>
        protected override string getAlteredValue()
        {
 	        int fieldValue = 0;
            string retVal = "";
            for (int i = 1; i <= hdtGridControl1.ColCount; i += 4)
            {
                try
                {
                    // Each "0" or "1" is shifted into its place, for example 1, 0, 1, 0 gives 8 |
                    // 2 = 10, written as "A".
                    fieldValue = Convert.ToByte(hdtGridControl1[3, i].Text) << 3;
                    fieldValue |= Convert.ToByte(hdtGridControl1[3, i + 1].Text) << 2;
                    fieldValue |= Convert.ToByte(hdtGridControl1[3, i + 2].Text) << 1;
                    fieldValue |= Convert.ToByte(hdtGridControl1[3, i + 3].Text);
                    retVal += fieldValue.ToString("X"); ;
                }
                catch
                {
                    if (m_showTriState)
                    {
                        retVal += "X";
                    }
                    else
                    {
                        retVal += "0";
                    }
                }
            }
            return retVal;

        }
    }
}
