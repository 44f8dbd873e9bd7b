using System;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Simple class that keeps track of the buffer data for a HDT.HDTLib.Grid
    /// Needed in cases where more read transactions happen than rows displayable.
    /// Example Transactions are 20 and Rows 19 must buffer.  
    /// Supports 2 dimensional grids
    /// </summary>
    public class GridDataBuffer
    {
        /// <summary>
        /// Grid row that maps to buffer index 0; -1 means nothing has been buffered yet.
        /// </summary>
        private int topRow;
        private GridStyleInfo[,] dataBuffer;
        
        /// <summary>
        /// Init the data Buffer
        /// </summary>
        public GridDataBuffer( int rows, int cols )
        {
            dataBuffer = new GridStyleInfo[rows,cols];
            // Starting at -1 keeps IsValid false until TopRow is set, since the setter never
            // stores a negative value.
            topRow = -1;
        }

        //***********************************************************
        /// <summary>
        /// Checks a grid for valid data.  Returns a boolean depending upon if
        ///     row is between TopRow and Toprow + number of rows in the grid passed
        ///     in.  All it takes is a simple number say * to indicate number of rows in
        ///     databuffer because databuffer has different rows than grid and we just
        ///     need to know if the passed in row could be in the buffer.
        /// Example:  Buffer = 65 rows, Grid has 20 rows, starting at 0
        ///                  passed in row = 65, returned false, not in range
        ///                                = 1, returned true, in range
        /// </summary>
        public bool IsValid( int row )
        {
            bool retCode = false;
            // The range is [topRow, topRow + buffer rows), so with topRow 10 and 20 buffer rows,
            // rows 10 to 29 are valid and 30 is not.
            if ( ( topRow >= 0 ) && ( row >= topRow ) &&
                  ( row < ( topRow + dataBuffer.GetLength(0)) ) )
            {
                retCode = true;
            }
            return retCode;
        }
        //***********************************************************
        /// <summary>
        /// Returns the data at a row and column based off of the top row.  Assumes that row
        /// has already been checked for screen
        /// </summary>
        public GridStyleInfo Data( int row, int col )
        {
            try
            {
                // Any failure here is logged and answered with an empty style instead of being
                // thrown, so a caller cannot tell a miss from a blank cell.
                return dataBuffer[row - topRow, col];
            }
            catch(Exception IndexOutOfRangeException)
            {
                Functions.Logger.log.Error("Accessing buffer out of bounds at " + " Row:" + row + " Col:" + col);
                Console.WriteLine(IndexOutOfRangeException.ToString());
                return new GridStyleInfo();
            }
        }
        //***********************************************************
        /// <summary>
        /// Top Row of buffer in the entire grid
        /// </summary>
        public int TopRow
        {
            get
            {
                return topRow;
            }
            set
            {
                // Negative values clamp to 0, so once TopRow has been assigned, IsValid can never
                // report the unset state again.
                if ( value > 0 )
                {
                    topRow = value;
                }
                else
                {
                    topRow = 0;
                }
            }
        }
        //***********************************************************
        /// <summary>
        /// Bottom Row of the buffer in the entire grid
        /// </summary>
        public int BottomRow
        {
            get
            {
                // This is one past the last buffered row, matching the exclusive bound IsValid
                // uses.
                return ( topRow + dataBuffer.GetLength(0) );
            }
        }

        public GridStyleInfo[,] Buffer
        {
        get { return dataBuffer; }
        }
    }
}
