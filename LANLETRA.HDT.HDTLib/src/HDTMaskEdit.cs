using System;
using System.Collections;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for HDTMaskEdit.
	/// This class is to handle masking of data and filtering out invalid characters (based on the masks)
	/// It is also designed to handle binary/hex/alpha strings.
	/// </summary>
	public class HDTMaskEdit
	{
        public HDTMaskEdit()
        {
        }

        //*************************************************************
		/// <summary>
		/// Takes the masked data and removes all the unmasked digits and returns
		/// the unmasked data.
		/// </summary>
		/// <param name="maskedData">
		/// Masked data that represents what can be in the unmasked data zones
		/// </param>
		/// <param name="mask">
		/// Type mask that determines the output
		/// H - Valid Hex Digits
		/// B - Binary, 1 or 0 only
		/// A - Any Alpha numeric character
		/// ? - Blank - Any character that is not listed above is considered blank and does
		///     not have to be entered by the user to have a valid value set.  ie. ____ - 12 10
		///     mask of <space> - 4 hex digits 2 spaces before the 4 hex digits
		/// Example - maskedData = _Data__ mask = ?HHHH??  would yield Data Type output
		/// </param>
		/// <returns>Umasked data in proper decending order</returns>
		public static string UnmaskedData(string maskedData, string mask)
		{
			string retCode="";

			if ((mask != null) && (mask.Length>0))
			{
				// Both strings are walked from the right, so data shorter than the mask lines up
				// with the mask's right end and the leftmost mask positions are dropped.
				for(int i=maskedData.Length-1, j=mask.Length-1; (i>=0) && (j>=0); i--, j--) 
				{
					if (ValidMasks.IndexOf(mask.Substring(j, 1)) >= 0) 
					{
						// Prepending while walking backward keeps the kept characters in their
						// original left-to-right order.
						retCode = maskedData.Substring(i,1) + retCode;
					}
				}
			}
			else
				retCode = maskedData;
			
			return retCode;
		}

        //*************************************************************
		/// <summary>
		/// Returns an updated position for the unmasked data such that
		/// a cursor will point to the proper char. Used when you pass in
		/// the mask, maskedData vs. unmaskedData, but you have the unmasked
		/// (raw) data (after using the UnmaskedData function).  This can be used
		/// for validating cursor (mouse or keyboard) movements in the raw data (no mask)
		/// </summary>
		/// <param name="mask">
		/// The mask used for converstions
		/// </param>
		/// <param name="position">
		/// the raw data position
		/// </param>
		/// <returns>The converted data position</returns>
		public static int UnmaskedPosition(string mask, int position)
		{
			//now adjust position in case any invalid edit chars were entered...position should
			//be simmilar to maksdata position
			if ((mask != null) && (mask.Length > 0))
			{
				int savePosition = position;
				char[] maskArray = mask.ToCharArray();
				// The loop stops at the position it was given, so only separators before the
				// cursor move it left; with mask "HH-HH" and position 4, the result is 3.
				for(int i=0; (i<maskArray.Length) && (i<savePosition); i++) //start at position 0
				{
					if (ValidMasks.IndexOf(maskArray[i]) < 0) 
					{
						position--;
					}
				}
			}
			return position;
		}

        //*************************************************************
		/// <summary>
		/// Returns a masked data string for the data input.  This function
		/// assumes that the data passed in is in proper format, and should
		/// be called only when all data is in the control for Masked/Unmasked edit fields.
		/// </summary>
		/// <param name="data">
		/// Data for output.  Will add padding 0's on the left if data length is less
		/// then mask length. 
		/// </param>
		/// <param name="mask">
		/// The mask used for converstions
		/// </param>
		/// <returns></returns>
		public static string MaskData( string data, string mask)
		{
			// Leave everything upper case just to be consistent
			data = data.ToUpper();

			string retCode = data;			//Initialize in case mask/data null

			// Any 'A' anywhere in the mask sends the whole string through the
			// hex-pair-to-character branch, even if the mask also contains H or B.
			if ((mask != null) && (mask.Length > 0) && (mask.IndexOf('A') >= 0))
			{
				//
				// Third type mask - just convert from hexstring 'AA' to a char array
				retCode = "";
				try 
				{
					//Odd length string and mask indicates alpha numeric chars then try to
					// convert from HEX - IF IT APPEARS AS THOUGH THEY ARE HEX (ie 1C)
					// if length is odd pad a 0 on the left
					if (data.Length%2 == 1)
					{
						// The string is padded to an even length so that every two-digit slice
						// below is a complete byte; "ABC" is read as 0A and BC.
						data = "0" + data;
					}

					// The bound is mask.Length*2 because each output character uses two hex
					// digits.
					for(int i=0; (i<data.Length) && (i<(mask.Length*2)); i=i+2) 
					{
						// A pair that is not valid hex throws here, and the catch returns only the
						// characters converted before the failure.
						char temp = Convert.ToChar( Convert.ToByte( data.Substring(i, 2), 16));
                        // Check for control character
                        if (char.IsControl(temp.ToString(),0))
                        {
                            // Control characters are shown as '.' so they do not disturb the cell
                            // display.
                            temp = '.';
                        }
                        retCode = retCode + temp;
					} //END FOR i
				} //END TRY
				catch (Exception ex)
				{
					Functions.Logger.log.Warn("Unable to convert " + data + " from HEX to int");
					Functions.Logger.log.Warn(ex);
				} //END CATCH
			} // END if mask not bin/hex

			else if ((mask != null) && (mask.Length > 0))
			{
				// Clear out of masked data
				retCode = "";

				//always start with data at the end (ie right justified)
				int dataPosition = data.Length - 1; 

				char[] dataArray = data.ToCharArray();
				

				//start masking the data, from the right side
				//doing hex's is tricky since it can be multi bit per mask position
				for(int j=mask.Length-1; j>=0; j--) 
				{
					// The mask is walked right to left with its own index, so the data is
					// right-justified under the mask.
					if (ValidMasks.IndexOf(mask.Substring(j, 1)) >= 0) 
					{
						if (dataPosition >= 0)
						{
							//validate input matches mask
							if ( ValidInput(dataArray[dataPosition], j, mask) )
							{
								retCode = dataArray[dataPosition] + retCode;
								dataPosition--;
							}
							else
							{
								// A single character that fails the mask blanks the whole result
								// rather than leaving part of it masked.
								retCode = "";
								Console.WriteLine("Data does not match valid input for the mask, setting the data to blank.");
								break;
							}
						}
						else
						{ //any unmasked input should be 0's
							// Mask slots to the left of the data are padded with 0s; with data "F"
							// and mask "HHHH", the result is "000F".
							retCode = "0" + retCode;
							dataPosition --;
						}

					}
					else //this is a edit character, copy it as is
					{
						// Mask characters other than H, B or A are copied through as literal
						// separators.
						retCode = mask.Substring(j, 1) + retCode;
					}
				} //END for i loop
			} //END IF mask not hex or binary
			return retCode;

		} // END MaskData

        //*************************************************************
		/// <summary>
		/// Inserts partial data into the masked data at the position.
		/// This is only simular to "S, K, i, b" functions where insertion is 
		/// required.  All overtypes probably should not call this.  This function
		/// assums the data is in normalized form.  
		/// </summary>
		/// <param name="maskedData">
		/// The masked data that already exists
		/// </param>
		/// <param name="newData">
		/// The new data to be inserted at the position 
		/// </param>
		/// <param name="position">
		/// position to insert the data
		/// </param>
		/// <returns></returns>
		internal static string AddToMaskedData( string maskedData, string mask, char newData, ref int position)
		{
			//first unmask the data using the mask provided.  YOU MUST HAVE IT UNMASKED FIRST.
			// normalizing might not have as much precision, we lose the masked chars...
			string retCode = "";

            // Know if there is a real mask here or not
            bool useMask = false;
            // The mask only applies when the data is already fully masked, meaning its length
            // equals the mask length; otherwise the character is inserted instead of typed over.
            if( mask != null && mask.Length > 0 && maskedData.Length == mask.Length )
            {
                useMask = true;
            }
            // Get the know data to work with
			retCode = UnmaskPartialData(maskedData, mask, ref position);

            // Do the appropriate minipulation depending on is there was a mask or not
            if( useMask )
            {
                // create new unmasked string from input, old data, and position
                if (position < retCode.Length - 1)
                {
                    // In masked mode the character replaces the one at position, so the total
                    // length stays the same.
                    retCode = retCode.Substring(0, position) + 
                              newData + retCode.Substring(position + 1);
                }
                else
                {
                    if( position == retCode.Length )
                    {
                          // A cursor just past the end is moved back one, so typing there
                          // overwrites the last character instead of growing the value.
                          position = position - 1;
                    }
                    retCode = retCode.Substring(0, position) + newData;
                }
            }
            else
            {
                // create new unmasked string from input, old data, and position
                retCode = retCode.Substring(0, position) +
                    newData + retCode.Substring(position);

            }
            // The cursor moves forward one before the separators are added back, and
            // MaskPartialData then shifts it past each separator to its left.
            position = position + 1;
			return MaskPartialData(retCode, mask, ref position);

		} // END AddToMaskedData

        //*************************************************************
		/// <summary>
		/// This function takes only partially masked data and fully unmasks
		/// it based and positions the carrot in the proper spot.  This is used
		/// when data sizes across registers may change - ie register 100 is 24 bits,
		/// and register 1FF is 64 bits large.  Possibly could be used when doing
		/// blank padding from the user perspective (no longer need padding zeros).
		/// This function must be called prior to doing a masked input and after
		/// fully unmasking (result of this function) data - Ensures that position
		/// is valid
		/// </summary>
		/// <param name="maskedData">
		/// Data that is unmasked already, does not have the fully specified characters
		/// inside the data.  So invalid characters are filtered out prior to input here
		/// </param>
		/// <param name="mask">
		/// Mask applied to the data
		/// </param>
		/// <param name="position">
		/// position passed by reference as we need to return the position in the masked
		/// data (unmasked) as a valid position for cursor positioning.
		/// </param>
		/// <returns>
		/// Returns the unmasked data 
		/// </returns>
		internal static string UnmaskPartialData( string maskedData, string mask, ref int position )
		{
			//first unmask the data using the mask provided.  YOU MUST HAVE IT UNMASKED FIRST.
			// normalizing might not have as much precision, we lose the masked chars...
			string retCode ="";
			
			if ((mask != null) && (mask.Length > 0))
			{
				// Walking right to left aligns shorter partial data with the right end of the
				// mask.
				for(int i=maskedData.Length-1, j=mask.Length-1; (i>=0) && (j>=0); i--, j--) 
				{
					if (ValidMasks.IndexOf(mask.Substring(j, 1)) >= 0) 
					{
						retCode = maskedData.Substring(i,1) + retCode;
					}
					else if (i < position)
					{
						// Each separator that sits before the cursor moves the cursor back one, so
						// it points into the unmasked text.
						position = position - 1;
					}
				}
			}
			else
            {
				retCode = maskedData;
            }
			return retCode;
		}
		/// <summary>
		/// Reverse of UnmaskPartialData, takes in the unmasked data, the mask, and the 
		/// position of cursor (invalid data may have been inserted)
		/// And Returns the full masked data, and valid cursor position
		/// Internal as it can be used w/ other helper function for partial
		/// data entry.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="mask"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		internal static string MaskPartialData( string data, string mask, ref int position )
		{
			string retCode = data; // initialize it in case mask/data null

			// Data longer than the mask is returned unchanged and without masking.
			if ((mask != null) && (mask.Length > 0) && (data.Length <= mask.Length ))
			{
				// Clear out of masked data
				retCode = "";

				//always start with data at the end (ie right justified)
				// start at end of mask and work our way back
				int maskPosition = mask.Length - 1; 

				char[] dataArray = data.ToCharArray();
				
				//start masking the data, from the right side
				//doing hex's is tricky since it can be multi bit per mask position
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    // Insert control chars from mask in appropriate places
				    while (maskPosition > 0)
                    {
                        if (ValidMasks.IndexOf(mask.Substring(maskPosition, 1)) >= 0)
                        {
                            break;
                        }
                        else
                        {
                            // Every separator added to the left of the cursor moves it right one,
                            // which undoes the shift made in UnmaskPartialData.
                            if (i < position)
                                position++;

                            retCode = mask.Substring(maskPosition, 1) + retCode;
                            maskPosition--;
                        }
                    }

					//validate input matches mask
					if ( ValidInput(dataArray[i], maskPosition, mask) )
					{
						retCode = dataArray[i] + retCode;
						maskPosition--;
					}
					else
					{
						retCode = "";
						Console.WriteLine("Data does not match valid input for the mask, setting the data to blank.");
						break;
					}

				} // END for i loop

				// Separators at the start of the mask with no data slot before them are added too
				int leadPosition = maskPosition;
				while (leadPosition >= 0 && ValidMasks.IndexOf(mask[leadPosition]) < 0)
				{
					leadPosition--;
				}
				if (retCode.Length > 0 && maskPosition >= 0 && leadPosition < 0)
				{
					position = position + maskPosition + 1;
					retCode = mask.Substring(0, maskPosition + 1) + retCode;
				}
			} //END IF input valid to mask
			return retCode;
		} //END MaskPartialData

        //*************************************************************
		/// <summary>
		/// Takes the register contents and a display type of hex or bin
		/// and converts and returns a display string.  The maskedData must
		/// be fully masked, and cannot be a partial entry as this will
		/// strip all the separator characters out of the display.
		/// </summary>
		/// <param name="data">
		/// Masked Data of Register data, and device it is associated with
		/// </param>
		/// <param name="displayType">
		/// Either hex or binary currently
		/// </param>
		/// <returns>
		/// Display data that can be used to represent the mask in a display.
		/// Currently 32 bit per line display for hex and 16 bits per line display
		/// for binary
		/// </returns>
		public static string GetDisplayData( string data, DataDisplayType displayType, string mask )
		{
            // The enum's numeric value is used as a bit count per display group.
            int displayInt = (int)displayType;
			string retCode = "";
			data = data.ToUpper();

			//In both cases, should be able to use the byte variable to break up the lines
            int letterLines = (displayInt / 4) + (((displayInt % 4)+3) / 4);
			
			// bits per display line, MUST BE evenly divisible by 4 as these 
			//  are all VALID sizes.
			int lineLength = mask.Length;

			//Load up a variable with the display letters
            string lineInfo = "";
            // The output width comes from the mask length, not the data length, so short data is
            // left-padded with 0s and extra leading data characters are dropped.
            for (int j = 0; j < lineLength; j++)
			{
				//every 4 or 8 depending upon display type start a new line
				if( (j > 1) && ((j % letterLines) == 0) )
				{
					// Groups are joined with a trailing space, so there is one space between each
					// pair of groups.
					retCode = retCode + lineInfo + " ";
					lineInfo = "";
				}
				
				//as long as within data add it, always insert new data at start
				if( j < data.Length)
				{
					//this is going to insert the data in reverse order, so 8 bits will be
					// 1 or 0 in proper order instead of Most Significant Bit FIRST
					// ie 10101010
					lineInfo = data.Substring(data.Length - j - 1, 1) + lineInfo;
				}
				else
					lineInfo = "0" + lineInfo;
			}
			retCode += lineInfo;
			
			//return the formatted data
			return retCode;

		} //END getDisplayData

        //*************************************************************
		/// <summary>
		/// Takes the display data (masked) and converts back to masked unformatted 
		/// string for setting back into the register.
		/// </summary>
		/// <param name="maskedData">
		/// Display data in Hex or Binary format
		/// </param>
		/// <param name="mask">
		/// mask used to convert to the register masked data type.  Mask is used to determine
		/// the register sizes which determine how to split the lines upon.
		/// </param>
		/// <param name="displayType">
		/// Display/Mask type
		/// </param>
		/// <returns></returns>
		public static string UnmaskedDisplayType( string maskedData, string mask, DataDisplayType displayType )
		{			
			string unmaskedData = "";
			int partialPosition;

			//Convert display data into unmasked data
			if (maskedData.Length != mask.Length)
			{
				partialPosition = 0;
				// Display data whose length differs from the mask length is treated as a partial
				// entry; the cursor position is not needed here, so a throwaway 0 is passed.
				unmaskedData = UnmaskPartialData(maskedData, mask, ref partialPosition);
			}
			else
			{
				unmaskedData = UnmaskedData(maskedData, mask);
			}

            int displayInt = (int)displayType;
			string retCode = "";
            int letterLines = (displayInt / 4) + (((displayInt % 4) + 3) / 4);
			
			// bits per display line, MUST BE evenly divisible by 4 as these 
			//  are all VALID sizes.
			int lineLength = unmaskedData.Length;
			
			//Load up a variable with the display letters, should be lsb first
			string lineInfo = "";
			
            // lineLength equals unmaskedData.Length, so the else branch below is never reached.
            for (int j = 0; j < lineLength; j++)
			{
				//every 4 or 8 depending upon display type start a new line
				if( (j > 1) && ((j % letterLines) == 0) )
				{
					// Each finished group is placed in front of the earlier ones, so the groups
					// come out in reverse order while the characters inside each group keep their
					// order.
					retCode = lineInfo + retCode;
					lineInfo = "";
				}
				
				if (j < unmaskedData.Length)
				{
					//this is going to insert the data in reverse order, so 8 bits will be
					// 1 or 0 in proper order instead of Most Significant Bit FIRST
					// ie 10101010
					lineInfo += unmaskedData.Substring(j, 1);
				}
				else
				{
					Console.WriteLine("ERROR");
					lineInfo += "0";
				}
			}
			retCode = lineInfo + retCode;

			return retCode;

		}
		/// <summary>
		/// Determines if the inputChar is valid for insert at the inputPos
		/// based on the mask passed in.  Only hex, bin, and alpha are currently
		/// supported for inputs
		/// </summary>
		/// <param name="inputChar">
		/// next input char in the data stream
		/// </param>
		/// <param name="mask">
		/// mask to use for determining if valid character
		/// </param>
		/// <param name="inputPos">
		/// Position within the mask for validation - from keyboard, this does NOT
		/// point to a cursor position, since overtyping would yield check clear field..
		/// </param>
		/// <returns>
		/// returns a boolean indicating valid (yes) or not (no)
		/// </returns>
		public static bool ValidInput(char inputChar, int inputPos, string mask )
		{
			//Pass on valid by default...since if we don't know what it is then are
			// fairly sure it is a valid input
			bool retCode = true;

			if ((mask != null) && (mask.Length >0))
			{				
				// A position past the end of the mask is rejected, but a null or empty mask
				// accepts every character.
				if (inputPos < mask.Length)
				{
					string inputType = mask.Substring(inputPos, 1);
					switch (inputType)
					{
						case "H" : // hex input
							// Only uppercase hex digits are listed, which is why MaskData
							// upper-cases its input before validating.
							if ( HexInput.IndexOf(inputChar) < 0 )
								retCode = false;
							break;
						case "B" : // bin input
							if ( BinInput.IndexOf(inputChar) < 0 )
								retCode = false;
							break;
						case "A" : //alpha input
							retCode = true;
							break;
						// Separator positions accept any character.
						default:
							break;
					}
				}
				else //position not in mask!...not sure what to do with this one by outputting a mesage.
				{
					retCode = false;
				}
			}
			return retCode;
		}
     
		/// <summary>
		/// Determines the position owed to the control characters in the data
		/// based upon the mask and position given.  Meant to iterate the position
		/// of data that is not all masked (ie only contains 0xF and mask is /464????8 instead
		/// of simply showing the 0000000F since this data is not fully the list length.
		/// This is passed mask and not masked data, so that we can make multiple cell
		/// calls and just call this function when required.  
		/// </summary>
		/// <param name="dataLength"></param>
		/// <param name="mask"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		public static int GetValidPosition( int dataLength, int position, string mask)
		{
			if ( (mask != null) && (mask.Length > 0) && (dataLength > 0))
			{
				//This masked data is longer than the display data
				if (mask.Length > dataLength)
				{
					// For partial data, the cursor is shifted by the number of mask characters
					// left of the data minus one, then moved left until it lands on an H, B or A
					// slot.
					position = position + (mask.Length - dataLength -1);
					//iterate cursor to be >= 0, no edit control characters...
					for(; position >= 0; position--)
					{
						//EITHER have an acceptable value lets GET OUT NOW!!!
						if ( ValidMasks.IndexOf( mask.Substring(position, 1))>=0)
							break;
					}
				}
				else
				{
					//Move the cursor right to be within mask and not on an edit control character
					//iterate cursor not on edit control character
					for(;position < mask.Length; position++)
					{
						if ( ValidMasks.IndexOf( mask.Substring(position, 1))>=0)
							break;
					}
				}
			}
			return position;
		}

		//Check for valid masks
		public static bool ValidMask( string maskChar )
		{
			return (ValidMasks.IndexOf(maskChar) >= 0);
		}

		//Get a mask specifier for hex or binary (2 values only) for interleaving
		public static string GetHexMask( int bitSize )
		{
			string retCode = "";
			//Hacky for now, should be a bitwise operation
			if (bitSize == 1)
			{
				retCode = "B";
			}
			else
			{
                // This rounds up to whole hex digits, so 5 bits give 2 H characters and 8 bits
                // give 2.
                int numChars = ((bitSize + 3) / 4);
				for (int i=0; i<numChars; i++) 
				{
					retCode = retCode + "H";
				}
			}
			return retCode;
		}

		// Private class data
		private const string HexInput = "ABCDEF1234567890";
		private const string BinInput = "01";
		//Valid masked Input Data / Invalids are ignored unmasked or masked
		// also H,B,A are the only valid ways to type them!
		private const string ValidMasks = "HBA";
		//Valid alpha input eliminates any input, and just assumes its a good char
	} // END class HDTMaskEdit
} // END Namespace HDT.HDTLib

public class RegisterSort : System.Collections.IComparer 
{
    public int Compare(object reg1, object reg2)
    {
        // Both arguments are cast with 'as', so anything that is not a Register causes a
        // NullReferenceException rather than a comparison; names compare using the
        // culture-sensitive string CompareTo.
        return (reg1 as LANLETRA.HDT.Functions.Registers.Register).Name.CompareTo((reg2 as LANLETRA.HDT.Functions.Registers.Register).Name);
    }
}
