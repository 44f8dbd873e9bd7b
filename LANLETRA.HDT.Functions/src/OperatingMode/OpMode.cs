/*
 * Translates addresses on a target core reached through JTagLib, from logical (selector and
 * offset) to linear and from linear to physical, and reads page-table entries from target memory.
 * Public virtual methods forward to protected abstract hooks that each operating-mode subclass
 * implements; the shorter overloads supply a local upper-bound value that the caller never sees.
 * Failures return false and leave text in ErrorMsg instead of throwing. Control-register flags go
 * through registers held in m_RegList, so a subclass must fill that table before the flag
 * properties or RefreshRegs are used.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.OperatingMode
{
	#region ExceptionMemCtrl class
    /// <summary>
    /// Carries an EXCEPTION_CODE; the parameterless constructor leaves the code at OK.
    /// </summary>
    public class ExceptionMemCtrl:Exception
    {
        public enum EXCEPTION_CODE
	    {
		    /// <summary>
		    /// INVALID is -1, so OK is 0 and NUM_ITEMS comes out as 8, the count of codes from OK
		    /// through PHYSTYPE_REG_ACCESS_FAIL.
		    /// </summary>
		    INVALID = -1,
		    OK=0,
		    NULL_CORE,
		    ILLEGAL_INPUT,		    
		    REG_NOT_EXIST_IN_CORE,
		    PAGE_TABLE_ENTRY_NOT_EXIST,
		    UNKNOWN_OPERATING_MODE,
		    JTAGLIB_ACCESS_FAIL,
            PHYSTYPE_REG_ACCESS_FAIL,

		    NUM_ITEMS
	    };
		
		protected EXCEPTION_CODE m_eExceptionCode = EXCEPTION_CODE.OK;
	    
		public ExceptionMemCtrl(){}

		public ExceptionMemCtrl( EXCEPTION_CODE eExceptionCode )
		{
			ExceptionCode = eExceptionCode;
		}
		
		public EXCEPTION_CODE ExceptionCode
	    {
		    get {return m_eExceptionCode;}
		    set { m_eExceptionCode = value;}
	    }
    }
	#endregion ExceptionMemCtrl class
	
	public class OpModeName
	{
		public const string LONG_64="Long 64-bit Mode";
		public const string PROTECTED="Protected Mode";
		public const string LEGACY_32="Legacy 32-bit Mode";
		public const string COMP_32="Compatible 32-bit Mode";
		public const string REAL="Real Mode";
		public const string LEGACY_16="Legacy 16-bit Mode";
		public const string COMP_16="Compatible 16-bit Mode";
		public const string INVALID="Invalid Operating Mode";
	}

	public abstract class OpMode
	{
		#region Class attributes

		    /// <summary>
		    /// Bit masks for table entries. TABLE_INDICATOR and LDT are both 0x004, so a test
		    /// against either one checks the same bit.
		    /// </summary>
		    public const ulong PRESENT = 0x01;
            public const ulong PS_FLAG = 0x080;
		    public const ulong TABLE_INDICATOR = 0x004;
		    public const ulong LDT = 0x004;

		    protected Core m_Core = null;
		    /// <summary>
		    /// None of the methods here clears this field, so a message from an earlier failure
		    /// stays after a later success.
		    /// </summary>
		    protected string m_ErrorMsg; // Work around for a lack of a thorow. Functions calling LinToPhys etc do not check exceptions
		    protected OP_MODE_TYPE m_eTypeOpMode;
		    protected Register m_MemAccessReg = null;
		    protected Hashtable m_RegList = null;
		    /// <summary>
		    /// Both stay 0 until a subclass sets them; GetPageInfo and GetFrameMaxLinearAddr read
		    /// them as they are.
		    /// </summary>
		    protected ushort m_nPhysAddrWidthInBits = 0;
		    protected ushort m_nPageSizeInKB = 0;

            /// <summary>
            /// Indicates whether PHYS_TYPE register needs to be updated or not
            /// </summary>
            protected bool m_bUpdatePhysType = true;

        #endregion Class attributes

		#region Services

		protected abstract bool LinToPhys( ulong qwLinearAddr, ref ulong qwTblUpBoundLinAddr, ref ulong qwPhysAddr );

		public virtual bool LinearToPhysical( ulong qwLinearAddr, ref ulong qwTblUpBoundLinAddr, ref ulong qwPhysAddr )
		{			
			return LinToPhys( qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr );
		}

        protected abstract PageTranslationInfo LinToPhysWithPageInfo(ulong qwLinearAddr, ref ulong qwTblUpBoundLinAddr, ref ulong qwPhysAddr,out bool result);

        public virtual PageTranslationInfo LinearToPhysicalWithPageInfo(ulong qwLinearAddr, ref ulong qwTblUpBoundLinAddr, ref ulong qwPhysAddr,out bool result)
        {
            return LinToPhysWithPageInfo(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result);
        }

		/// <summary>
		/// Discards the table upper bound the hook reports.
		/// </summary>
		public virtual bool LinearToPhysical( ulong qwLinearAddr, ref ulong qwPhysAddr )
		{
			ulong qwTblUpBoundLinAddr = 0;
			return LinearToPhysical( qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr );
		}


        public virtual PageTranslationInfo LinearToPhysicalWithPageInfo(ulong qwLinearAddr, ref ulong qwPhysAddr, out bool result)
        {
            ulong qwTblUpBoundLinAddr = 0;
            return LinearToPhysicalWithPageInfo(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result );
        }

		protected abstract bool LogToLinTrans( ulong qwSelector, ulong qwOffset, ref ulong qwTblUpBoundLinAddr, ref ulong qwLinearAddr);

        protected abstract bool LogToLinTrans(ulong qwSelector, ulong qwOffset, ref ArrayList TranslationInfo, ref ulong qwLinearAddr);

        public virtual bool LogicalToLinear(ulong qwSelector, ulong qwOffset, ref ArrayList translationInfo, ref ulong qwLinearAddr)
        {
            return LogToLinTrans(qwSelector, qwOffset,ref translationInfo,ref qwLinearAddr);
        }

		public virtual bool LogicalToLinear( ulong qwSelector, ulong qwOffset, ref ulong qwTblUpBoundLinAddr, ref ulong qwLinearAddr)
		{
			return LogToLinTrans( qwSelector, qwOffset, ref qwTblUpBoundLinAddr, ref qwLinearAddr);	
		}

		public virtual bool LogicalToLinear( ulong qwSelector, ulong qwOffset, ref ulong qwLinearAddr)
		{
			ulong qwTblUpBoundLinAddr = 0;
			return LogicalToLinear( qwSelector, qwOffset, ref qwTblUpBoundLinAddr, ref qwLinearAddr );

		}

		/// <summary>
		/// Runs both stages with the same qwTblUpBoundLinAddr, so the linear stage can overwrite
		/// the bound the logical stage wrote. On failure qwPhysAddr gets qwLinearAddr, which is
		/// ulong.MaxValue unless the hook wrote it before failing.
		/// </summary>
		public virtual bool LogicalToPhysical( ulong qwSelector, ulong qwOffset, ref ulong qwTblUpBoundLinAddr, ref ulong qwPhysAddr)
		{
			ulong qwLinearAddr = ulong.MaxValue;
			if( LogicalToLinear( qwSelector, qwOffset, ref qwTblUpBoundLinAddr, ref qwLinearAddr) )
				return LinearToPhysical( qwLinearAddr,  ref qwTblUpBoundLinAddr, ref qwPhysAddr );
			else
			{
				qwPhysAddr = qwLinearAddr;
				return false; // Caller must check for error messagw
			}
		}

		public virtual bool LogicalToPhysical( ulong qwSelector, ulong qwOffset, ref ulong qwPhysAddr)
		{
			ulong qwTblUpBoundLinAddr = 0;
			return LogicalToPhysical( qwSelector, qwOffset, ref qwTblUpBoundLinAddr, ref qwPhysAddr );

		}
        public virtual void GetPageInfo(out ushort nPageSizeInKB, out ushort nPhysAddrWidthInBits)
        {
            nPageSizeInKB = m_nPageSizeInKB;
            nPhysAddrWidthInBits = m_nPhysAddrWidthInBits;
        }

		/// <summary>
		/// Joins base and offset with OR, not addition, so the offset must lie in bits that are
		/// zero in the base, e.g. 0x1000 | 0x18 = 0x1018.
		/// </summary>
		protected virtual bool DefineTable( ulong qwTableBase, ulong qwOffset, ref ulong entryAddr)
		{
			return DefineTable( qwTableBase|qwOffset, ref entryAddr );
		}

		/// <summary>
		/// Reads one 8-byte entry at physical address qwAddr into entryAddr and returns false with
		/// ErrorMsg set if the register step fails.
		/// </summary>
		protected virtual bool DefineTable( ulong qwAddr, ref ulong entryAddr)
		{
            try
            {
                byte[] Buffer = new byte[8];
                Register regPhysType = m_Core.RegisterArray.RegByID("2000000001C");
                bool bRegReadWriteSuccessful = true;

                //Read PHYS_TYPE register only if needed
                if (m_bUpdatePhysType)
                {
                    // While the flag is false the read is skipped and the compare below uses the
                    // register's cached Value.
                    bRegReadWriteSuccessful = regPhysType.ReadTarget();
                }

                // Set PHYSTYPE to physical, WB
                if (bRegReadWriteSuccessful && 0x240 != regPhysType.Value)
                {
                    regPhysType.Value = 0x240;
                    bRegReadWriteSuccessful = regPhysType.WriteTarget();
                }

                // The flag is cleared only after a successful read or write, so a failure makes
                // the next call read the register again.
                if (bRegReadWriteSuccessful)
                {
                    //PHYS_TYPE is configured. It does not need to be updated for following physical memory access, until PHYS_TYPE is changed.
                    m_bUpdatePhysType = false;

                    // Reads 8 bytes at qwAddr for the cores in CoreMask, then
                    // HDTUtilities.ConvertByteArrayToUlong turns them into the entry value.
                    JTagLib.Current.HDT_ReadBlock (m_Core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, qwAddr, 8, Buffer);
                    entryAddr = HDTUtilities.ConvertByteArrayToUlong(Buffer);
                }
                else
                {
                    m_ErrorMsg = "Fail to access PHYS_TYPE register.";
                }

                return bRegReadWriteSuccessful;
            }
            catch (Exception)
            {
                m_ErrorMsg = "Fail to access JTagLib.";
                return false;  
            }
		}

        /// <summary>
        /// Returns the last linear address of the page holding the address. With 4 KB pages the
        /// offset mask is 0xFFF, so 0x12345 has base 0x12000 and the result is 0x12FFF. With a page
        /// size of 0 the int expression gives -1, the offset mask becomes ulong.MaxValue, and the
        /// result is ulong.MaxValue.
        /// </summary>
        protected virtual ulong GetFrameMaxLinearAddr(ulong qwLinearAddress)
        {
            ulong i64PageOffsetMask = (ulong) ( (m_nPageSizeInKB*1024) - 1 );
		    ulong i64PageBaseMask = ulong.MaxValue - i64PageOffsetMask;
		    ulong qwPageBase = qwLinearAddress & i64PageBaseMask;
		
		    //Calculate the address at the end of the page/frame
		    return qwPageBase + i64PageOffsetMask;
        }

        /// <summary>
        /// Refreshes register values in the register list
        /// </summary>
        protected void RefreshRegs()
        {
            // Reads every register in the list again and ignores each read's result.
            ICollection InCol = m_RegList.Values;
            foreach ( Register R in InCol )
            {
                R.ReadTarget();
            }
        }		
		#endregion Services

		#region Properties

		public OP_MODE_TYPE TypeOpMode
		{
			get { return m_eTypeOpMode; }
		}

		public string ErrorMsg
		{
			get { return m_ErrorMsg; }
		}

		/// <summary>
		/// Each setter writes the field and at once writes the whole register to the target. The
		/// getters return the last value read or set, without a target read.
		/// </summary>
		public ulong CR0_PG
		{
			get { return ((Register)m_RegList["20000000000"]).GetFieldValue("CR0_PG"); }
			set { ((Register)m_RegList["20000000000"]).SetFieldValue("CR0_PG", value ); ((Register)m_RegList["20000000000"]).WriteTarget(); }
		}

		public ulong CR4_PAE
		{
			get { return ((Register)m_RegList["20000000001"]).GetFieldValue("Physical Addr Exts"); }
			set { ((Register)m_RegList["20000000001"]).SetFieldValue("Physical Addr Exts", value ); ((Register)m_RegList["20000000001"]).WriteTarget(); }
		}

		public ulong CR4_PSE
		{
			get { return ((Register)m_RegList["20000000001"]).GetFieldValue("Page Size Exts"); }
			set { ((Register)m_RegList["20000000001"]).SetFieldValue("Page Size Exts", value ); ((Register)m_RegList["20000000001"]).WriteTarget(); }
		}

		public ulong EFER_LMA
		{
			get { return ((Register)m_RegList["300C0000080"]).GetFieldValue("LMA"); }
			set { ((Register)m_RegList["300C0000080"]).SetFieldValue("LMA", value ); ((Register)m_RegList["300C0000080"]).WriteTarget(); }
		}

		/// <summary>
		/// Subclasses override this; the base gives 16.
		/// </summary>
		public virtual ushort MaxLinearAddrWidthInBits
		{
            get { return 16; } //virtual default         
		}

        public abstract string NameOpMode 
        { 
            get; 
        }

		#endregion Properties
	}
}
