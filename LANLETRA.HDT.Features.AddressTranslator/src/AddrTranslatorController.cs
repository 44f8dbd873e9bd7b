/*
 * Translates either a selector and offset or a plain linear address into a physical address
 * through a supplied operating-mode object, then keeps the result for display and for saving to a
 * text file. PerformTranslation has to run first, because it sets the page info object, the
 * addresses, the mode name and type, and the error message that the properties and SaveToTextFile
 * read afterwards. A table of paging control bits starts at zero in the constructor and is
 * refreshed from the mode after each translation. The row, level-count and name outputs each
 * branch three ways: no page info at all, a NoPage result, or a paged result with one array entry
 * per table level.
 */
using System;
using System.IO;
using System.Collections;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;


namespace LANLETRA.HDT.Features.AddressTranslator
{
    public class AddrTranslatorController : IHDTController
    {
        /// <summary>
        /// These four strings are the keys of m_translationBits and are also printed as labels in
        /// SaveToTextFile.
        /// </summary>
        protected const string m_CR0_PG = "CR0.PG";
        protected const string m_CR4_PAE = "CR4.PAE";
        protected const string m_CR4_PSE = "CR4.PSE";
        protected const string m_EFER_LMA = "EFER.LMA";
        protected ulong m_linearAddress = 0;
        protected ulong m_physicalAddress = 0;
        /// <summary>
        /// Filled by opMode.GetPageInfo together with m_pageSize, and reset to 0 at the start of
        /// every translation.
        /// </summary>
        protected ushort m_physAddrLen = 0;
        protected ushort m_pageSize = 0;
        protected string m_opModeName = null;
        protected OP_MODE_TYPE m_opModeType;
        /// <summary>
        /// Stays null when an exception is thrown before LinearToPhysicalWithPageInfo returns, so
        /// callers get null back in that case.
        /// </summary>
        protected PageTranslationInfo pageInfoObject = null;
        /// <summary>
        /// Rebuilt only when a logical address is translated; a linear-address translation leaves
        /// it as it was.
        /// </summary>
        protected ArrayList translationInfo = null;

        /// <summary>
        /// Each value is whatever the mode object reports for that control bit, or 0 before the
        /// first translation.
        /// </summary>
        public System.Collections.Hashtable m_translationBits;
        protected string m_sErrorMessage = null;


        public AddrTranslatorController()
        {
            m_translationBits = new System.Collections.Hashtable();
            m_translationBits.Add(m_CR0_PG, 0);
            m_translationBits.Add(m_CR4_PAE, 0);
            m_translationBits.Add(m_CR4_PSE, 0);
            m_translationBits.Add(m_EFER_LMA, 0);
        }

        public PageTranslationInfo PerformTranslation(LANLETRA.HDT.Functions.OperatingMode.OpMode opMode,
                                                    ulong qwSelector,
                                                    ulong qwOffset,
                                                    ADDRESS_TYPE addrType)
        {
            ulong linearAddress = 0;
            ulong physicalAddress = 0;
            bool isValidTranslation;
            // Resetting these first means a failed translation does not hand back the previous
            // call's page data.
            m_pageSize = 0;
            m_physAddrLen = 0;
            pageInfoObject = null;

            try
            {
                m_opModeName = opMode.NameOpMode;
                m_opModeType = opMode.TypeOpMode;
                // Both values come back through out parameters; m_physAddrLen is later shown as a
                // bit count by ExtraTranslationInfo.
                opMode.GetPageInfo(out m_pageSize, out m_physAddrLen);

                if (addrType != ADDRESS_TYPE.LINEAR)
                {
                    translationInfo = new ArrayList();

                    //get the linear address from the segment address and offset
                    opMode.LogicalToLinear(qwSelector, qwOffset, ref translationInfo, ref linearAddress);
                }
                else
                {
                    // For a linear address the offset already is the linear address, and
                    // qwSelector is not used.
                    linearAddress = qwOffset;
                }

                // A page info object can come back even when isValidTranslation is false; in that
                // case the mode's error text is kept below.
                pageInfoObject = opMode.LinearToPhysicalWithPageInfo(linearAddress, ref physicalAddress, out isValidTranslation);

                m_linearAddress = linearAddress;
                m_physicalAddress = physicalAddress;

                // The bits are read after the translation so that they match the state the mode
                // used for it.
                RetrieveTranslationBits(opMode);

                if (!isValidTranslation)
                {
                    m_sErrorMessage = opMode.ErrorMsg;
                }
                else
                {
                    m_sErrorMessage = null;
                }
            }
            catch (Exception)
            {
                // The zeroed addresses are what TranslationAddresses prints after a failure;
                // m_opModeName and m_opModeType keep whatever was set before the exception.
                m_linearAddress = 0;
                m_physicalAddress = 0;
                m_sErrorMessage = opMode.ErrorMsg;
            }

            return pageInfoObject; //this should only return null if there is a problem
        }


        protected void RetrieveTranslationBits(LANLETRA.HDT.Functions.OperatingMode.OpMode opMode)
        {
            if (opMode != null)
            {
                m_translationBits[m_CR0_PG] = opMode.CR0_PG;
                m_translationBits[m_CR4_PAE] = opMode.CR4_PAE;
                m_translationBits[m_CR4_PSE] = opMode.CR4_PSE;
                m_translationBits[m_EFER_LMA] = opMode.EFER_LMA;
            }
            else
            {
                m_translationBits[m_CR0_PG] = 0;//Use default values if no context info
                m_translationBits[m_CR4_PAE] = 0;
                m_translationBits[m_CR4_PSE] = 0;
                m_translationBits[m_EFER_LMA] = 0;
            }
        }

        /// <summary>
        /// Writes a node and core header, the translation name, each control bit, one row per table
        /// level, then the address line and the extra info. It returns false for a null writer or
        /// for any exception, and anything written before the exception stays in the stream.
        /// </summary>
        public bool SaveToTextFile(int node, int core, StreamWriter writer)
        {
            bool res = true;
            try
            {
                if (writer == null)
                    return false;

                writer.WriteLine("Node " + node + ", Core " + core + System.Environment.NewLine);
                writer.WriteLine(TranslationName + System.Environment.NewLine);
                //Write out the translation bits
                foreach (string key in m_translationBits.Keys)
                {
                    writer.WriteLine(key + ": " + m_translationBits[key]);
                }
                writer.WriteLine();

                string[] items;

                for (int i = 0; i < NumberOfTranslationLevels; i++)
                {
                    items = GetTranslationRowInfo(i);
                    // The first column is padded to 35 characters so the tab-separated value
                    // columns line up across rows.
                    writer.Write(items[0].PadRight(35, ' ') + "\t");
                    for (int j = 1; j < items.Length; j++)
                    {
                        writer.Write(items[j] + "\t");
                    }
                    writer.WriteLine();
                }

                writer.WriteLine();
                writer.WriteLine(TranslationAddresses);
                writer.WriteLine(ExtraTranslationInfo);
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Returns null instead of throwing when the platform lookup fails for this node and core.
        /// </summary>
        public LANLETRA.HDT.Functions.PCB.Core GetCore(int node, int core)
        {
            try
            {
                return Platform.Current[node, core];
            }
            catch
            {
                return null;
            }
        }

        #region Properties
        protected ulong SegmentBase
        {
            get
            {
                ulong val = 0;
                // The base is 0 unless a logical translation left entries behind and the result is
                // not NoPage; the unboxing cast throws if element 0 is not a ulong, and
                // ExtraTranslationInfo's catch then blanks its text.
                if (translationInfo != null && translationInfo.Count != 0 && !(pageInfoObject is LANLETRA.HDT.Functions.OperatingMode.NoPage))
                {
                    val = (ulong)translationInfo[0];
                }
                return val;
            }
        }

        public int NumberOfTranslationLevels
        {
            get
            {
                int num = 0;
                // The level count is the length of BaseAddress; a NoPage result counts as one row
                // so the "no page table" message still prints, and no result at all gives 0 rows.
                if (pageInfoObject != null && pageInfoObject.BaseAddress != null)
                {
                    num = pageInfoObject.BaseAddress.Length;
                }
                else if (pageInfoObject is LANLETRA.HDT.Functions.OperatingMode.NoPage)
                {
                    num = 1;
                }
                return num;
            }
        }

        public string TranslationName
        {
            get
            {
                // Without a paged result there is no table type name, so the operating-mode name
                // is shown instead.
                if (pageInfoObject == null || pageInfoObject is LANLETRA.HDT.Functions.OperatingMode.NoPage)
                {
                    return m_opModeName;
                }
                else
                {
                    return pageInfoObject.TypeName;
                }
            }
        }

        public string TranslationAddresses
        {
            get
            {
                string retVal = "";
                // For an INVALID mode the string stays empty; otherwise a linear address of 0x1000
                // prints as "0000000000001000 (Linear) = " followed by the 16-digit physical
                // address.
                if (m_opModeType != OP_MODE_TYPE.INVALID)
                {
                    retVal = string.Format("{0:X16} (Linear) = ", m_linearAddress);
                    retVal += string.Format("{0:X16} (Physical)", m_physicalAddress);
                }
                return retVal;
            }
        }

        public string ExtraTranslationInfo
        {
            get
            {
                string strTranslationInfo = "";
                try
                {
                    // The segment base is shown only in LONG_64 mode, and the address length is
                    // left out for LEGACY_16 and INVALID; with m_physAddrLen at 48 the tail reads
                    // "Phys Addr Len = 48 bits".
                    if (m_opModeType == OP_MODE_TYPE.LONG_64)
                    {
                        strTranslationInfo = string.Format("Segment Base Address = {0:X16}, ", SegmentBase);
                    }
                    if ((m_opModeType != OP_MODE_TYPE.LEGACY_16) && (m_opModeType != OP_MODE_TYPE.INVALID))
                    {
                        strTranslationInfo += "Phys Addr Len = " + m_physAddrLen.ToString() + " bits";
                    }
                }
                catch
                {
                    strTranslationInfo = "";
                }

                return strTranslationInfo;
            }
        }

        public string[] GetTranslationBits
        {
            get
            {
                int index = 0;
                string[] retVal = null;
                try
                {
                    // Only the values are returned, in the Hashtable's key enumeration order,
                    // which need not match the order of the Adds in the constructor.
                    retVal = new string[m_translationBits.Count];
                    foreach (string key in m_translationBits.Keys)
                    {
                        retVal[index] = m_translationBits[key].ToString();
                        index++;
                    }
                }
                catch
                {
                }
                return retVal;
            }
        }

        public string[] GetTranslationRowInfo(int rowIndex)
        {
            // The result always has four slots; any slot not assigned stays null, for example when
            // pageInfoObject is null or when an index lookup throws part-way through a row.
            string[] retVal = new string[4];

            if (pageInfoObject != null)
            {
                if (pageInfoObject is LANLETRA.HDT.Functions.OperatingMode.NoPage)
                {
                    retVal[0] = " ";
                    retVal[1] = "No page table information available";
                    retVal[2] = "";
                    retVal[3] = "";
                }
                else
                {
                    try
                    {
                        //format strings
                        retVal[0] = pageInfoObject.PageTableName[rowIndex];
                        retVal[1] = string.Format("{0:X16}", pageInfoObject.BaseAddress[rowIndex]);
                        retVal[2] = string.Format("{0:X16}", pageInfoObject.Offset[rowIndex]);
                        retVal[3] = string.Format("{0:X16}", pageInfoObject.TableEntry[rowIndex]);

                        //add a label for final addr column
                        if (rowIndex == pageInfoObject.BaseAddress.Length - 1)
                            retVal[3] += "  (Phys Addr)";
                    }
                    catch
                    {
                        //let this slide, just wont display
                    }
                }
            }
            return retVal;
        }     

        /// <summary>
        /// Null after a valid translation; otherwise it holds the mode's error text from the most
        /// recent call.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_sErrorMessage;
            }
        }

        #endregion Properties
    }
}
