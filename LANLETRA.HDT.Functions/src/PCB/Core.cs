/*
 * Models one processor core: Create builds its register list, cache arrays, breakpoints and die
 * object from DataStore records, then caches ten registers in m_OpModeRegsList whose fields decide
 * the operating mode. The OperatingMode property computes the mode lazily through UpdateOpMode,
 * which reads those registers from the target and maps their field values to an OpMode subclass.
 * m_opModeDirty is the shared invalidation flag: a write to any of the ten registers, a JTAG
 * single step or a DBReady-asserted event sets it, and the next OperatingMode read recomputes.
 * UpdateOpMode(uint, bool) instead derives the mode from caller-supplied history bits written into
 * the same registers.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.OperatingMode;

namespace LANLETRA.HDT.Functions.PCB
{
	#region CORE_CLASS
	public class Core
	{
		// State of HDT
		bool m_dbReadyStatus;
		/// <summary>
		/// Set true by the constructor and not changed inside this class; exposed read-only through
		/// Enabled.
		/// </summary>
		bool m_enabled;
		
		// First and foremost: coremask
		private ulong coreMask;

		// Content of the Core
		protected RegisterList m_registerList;
		protected CacheArrayList m_cacheArrayList;
		protected OpMode m_operatingMode;
		protected Breakpoints.BreakpointList m_breakpoints;

		// Node containing the cores
		private Node m_node;

		// Operating Mode
		public bool UpdateOperatingMode { set { m_opModeDirty=value; } }
		private Hashtable	m_OpModeRegsList	= new Hashtable();
		/// <summary>
		/// Starts true so the first OperatingMode read always computes a mode; UpdateOpMode clears
		/// it and the three event handlers set it again.
		/// </summary>
		private bool m_opModeDirty = true;
		/// <summary>
		/// When true, OperatingMode no longer treats a register that is not REFRESHED as a reason
		/// to recompute, so a mode built from history fields is kept until something marks it
		/// dirty.
		/// </summary>
		private bool m_useHistoryFields = false;

		// Processor Die 
		protected Die m_DieCoreOn = null;

		#region CONSTRUCTORS
		// Private Constructor
		private Core(ulong mask) { coreMask = mask; m_dbReadyStatus = false; m_enabled = true; }
		
		// Static method to create a Core
		public static Core Create(DataStore dataStore, ulong coreMask, Int32 revKey, Node node)
		{
			// Order matters: the register list must exist before the cache arrays, opmode
			// registers and breakpoints, since each of them looks registers up through
			// RegisterArray.
			Core c = new Core(coreMask);
			c.m_node = node;

			// Add the Registers to the core
			if(dataStore.m_registerDataArray == null)
				throw new ApplicationException("LANLETRA.HDT.Functions.Systems.Core.Create ( ):\n No regs info found.");
			c.m_registerList = RegisterList.CreateRegisterList(dataStore.m_registerDataArray, revKey, REG_DEPENDENT.CORE_BASED, c.CoreMask);
			c.m_registerList.AddCompoundRegisters(dataStore.m_compoundRegisterDataArray, dataStore, c.CoreMask);
			c.m_registerList.AddCombinationRegisters(dataStore.m_combinationRegisterDataArray, revKey, REG_DEPENDENT.CORE_BASED, c.CoreMask);
			c.InitializeRegField();

			// m_DieCoreOn is still null here, so reading DieCoreOn makes its getter create the Die
			// from node.DieId.
			c.m_cacheArrayList = CacheArrayList.Create(c.RegisterArray, revKey, dataStore.CacheArrayRecs, c.DieCoreOn);

			// Needs all ten opmode register IDs in the register list; a missing one makes the
			// event hookup in BuildOpModeRegsList throw NullReferenceException.
			c.BuildOpModeRegsList();

			c.m_breakpoints = new BreakpointList(c.RegisterArray, c);

			// Now create the specialized subclasses
			c.m_DieCoreOn = Die.Create(node.DieId, c);
			
			// Return created instance
			return c;
		}
		#endregion

		#region private protected
		/// <summary>
		/// Hashtable.Add throws ArgumentException on a duplicate key, so this can run only once per
		/// core. The ten write subscriptions plus the single-step and DBReady subscriptions are the
		/// only places that set m_opModeDirty back to true.
		/// </summary>
		protected void BuildOpModeRegsList()
		{
			m_OpModeRegsList.Add("10000000008", (this.RegisterArray.RegByID("10000000008")));
			m_OpModeRegsList.Add("20000000000", (this.RegisterArray.RegByID("20000000000")));
			m_OpModeRegsList.Add("2000000010A", (this.RegisterArray.RegByID("2000000010A")));
			m_OpModeRegsList.Add("20000000001", (this.RegisterArray.RegByID("20000000001")));
			m_OpModeRegsList.Add("200000000C1", (this.RegisterArray.RegByID("200000000C1")));
			m_OpModeRegsList.Add("200000000CA", (this.RegisterArray.RegByID("200000000CA")));
			m_OpModeRegsList.Add("200000000AA", (this.RegisterArray.RegByID("200000000AA")));
			m_OpModeRegsList.Add("200000000CB", (this.RegisterArray.RegByID("200000000CB")));
			m_OpModeRegsList.Add("200000000AB", (this.RegisterArray.RegByID("200000000AB")));
			m_OpModeRegsList.Add("300C0000080", (this.RegisterArray.RegByID("300C0000080")));
			
			(m_OpModeRegsList["10000000008"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["20000000000"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["2000000010A"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["20000000001"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["200000000C1"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["200000000CA"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["200000000AA"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["200000000CB"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["200000000AB"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			(m_OpModeRegsList["300C0000080"] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(OnOpModeRegisterWrite);
			
			JTagLib.Current.OnSingleStep +=new JTagLib.JTagDelegate(Core_OnSingleStep);
			JTagOperation.OnDBReadyAssertedAll +=new JTagOperation.JTagOperationDelegate(Core_OnDBReadyAssertedAll);
		}

		/// <summary>
		/// With bUpdateAllRegs true, all ten registers are read first and any failed read returns
		/// INVALID; with false, the values already held in the registers are used as they stand.
		/// </summary>
		protected OP_MODE_TYPE CalculateOpMode(bool bUpdateAllRegs)
		{
			OP_MODE_TYPE result = OP_MODE_TYPE.INVALID;

			if( bUpdateAllRegs && !RefreshOpModeRegs( ) )
				return OP_MODE_TYPE.INVALID;

			// For Family below 8 only CR0_PG matters: nonzero gives LEGACY_32, zero gives
			// LEGACY_16.
			if(0x8 > Node.Family)
			{
				result = ((m_OpModeRegsList["20000000000"] as Register).GetFieldValue("CR0_PG") > 0x0)?OP_MODE_TYPE.LEGACY_32:OP_MODE_TYPE.LEGACY_16;
			}
			else
			{
				// Example: LMA=1, L=0, D=1 gives COMPATIBLE_32; LMA=1, L=1, D=0 gives LONG_64; L
				// and D both set gives INVALID. With LMA=0 only CR0_PE is checked.
				if((m_OpModeRegsList["300C0000080"] as Register).GetFieldValue("LMA") > 0x0)
					if((m_OpModeRegsList["200000000C1"] as Register).GetFieldValue("L") > 0x0)
						result = ((m_OpModeRegsList["200000000C1"] as Register).GetFieldValue("D") > 0x0)?OP_MODE_TYPE.INVALID:OP_MODE_TYPE.LONG_64;
					else
						result = ((m_OpModeRegsList["200000000C1"] as Register).GetFieldValue("D") > 0x0)?OP_MODE_TYPE.COMPATIBLE_32:OP_MODE_TYPE.COMPATIBLE_16;
				else
					result = ((m_OpModeRegsList["20000000000"] as Register).GetFieldValue("CR0_PE") > 0x0)?OP_MODE_TYPE.LEGACY_32:OP_MODE_TYPE.LEGACY_16;
			}

			return result;	
		}

		/// <summary>
		/// Each history bit writes one field: 0x800 to CR0_PG, 0x400 to CR0_PE, 0x200 to D, 0x100
		/// to VM, 0x20 to L, 0x10 to LMA. The final call passes false so no target read overwrites
		/// them. Example: 0x830 sets CR0_PG, L and LMA and clears the rest, giving LONG_64 when
		/// Family is 8 or more.
		/// </summary>
		protected virtual OP_MODE_TYPE CalculateOpMode(uint dwHistoryFields, bool bForceRefresh)
		{
			// fill regs with state of the processor
			if(bForceRefresh)
				RefreshOpModeRegs( );

			#region ADD history fields
			// Paging
			if((dwHistoryFields & 0x800) > 0)
				(m_OpModeRegsList["20000000000"] as Register).SetFieldValue("CR0_PG",0x1);
			else 
				(m_OpModeRegsList["20000000000"] as Register).SetFieldValue("CR0_PG",0x0);

			// Protection
			if((dwHistoryFields & 0x400) > 0)
				(m_OpModeRegsList["20000000000"] as Register).SetFieldValue("CR0_PE",0x1);
			else 
				(m_OpModeRegsList["20000000000"] as Register).SetFieldValue("CR0_PE",0x0);

			// Operation size
			if((dwHistoryFields & 0x200) > 0)
				(m_OpModeRegsList["200000000C1"] as Register).SetFieldValue("D", 0x1);
			else 
				(m_OpModeRegsList["200000000C1"] as Register).SetFieldValue("D", 0x0);

			// Virtual 8086 Mode
			if((dwHistoryFields & 0x100) > 0)
				(m_OpModeRegsList["10000000008"] as Register).SetFieldValue("VM", 0x1);
			else 
				(m_OpModeRegsList["10000000008"] as Register).SetFieldValue("VM", 0x0);

			// Code Segment Mode
			if((dwHistoryFields & 0x20) > 0)
				(m_OpModeRegsList["200000000C1"] as Register).SetFieldValue("L", 0x1);
			else 
				(m_OpModeRegsList["200000000C1"] as Register).SetFieldValue("L", 0x0);

			// Long Mode Active
			if((dwHistoryFields & 0x10) > 0)
				(m_OpModeRegsList["300C0000080"] as Register).SetFieldValue("LMA",0x1);
			else
				(m_OpModeRegsList["300C0000080"] as Register).SetFieldValue("LMA",0x0);
			#endregion
			
			// Calculate Operating Mode
			return CalculateOpMode(false);
		}

		private OpMode UpdateOpMode()
		{
			// opmode should be up to date now
			m_opModeDirty = false;
			OpMode retValue;
			// Reads all ten registers from the target; if any read fails the type is INVALID.
			OP_MODE_TYPE newType = CalculateOpMode(true);

			// check to see if nothing changed externally
			if(m_operatingMode != null)
			{
				OP_MODE_TYPE oldType = m_operatingMode.TypeOpMode;
				// When the type is unchanged the existing object is returned, including an old
				// INVALID mode after a failed read, so callers keep the same instance.
				if(newType == oldType)
				{
					return m_operatingMode;// old mode is still valid										
				}
			}
			
			// update the opmode			
			switch(newType)
			{
				// 16-bit legacy and compatibility modes share OpMode16Bits and 32-bit ones share
				// OpMode32Bits; any other value, INVALID included, gets OpModeInvalid.
				case OP_MODE_TYPE.LEGACY_16:
				case OP_MODE_TYPE.COMPATIBLE_16:
					retValue = new OpMode16Bits(newType,m_OpModeRegsList,this);
					break;
				case OP_MODE_TYPE.LEGACY_32:
				case OP_MODE_TYPE.COMPATIBLE_32:
					retValue = new OpMode32Bits(newType,m_OpModeRegsList,this);
					break;
				case OP_MODE_TYPE.LONG_64:
					retValue = new OpMode64Bits(newType,m_OpModeRegsList,this);
					break;
				default:
					retValue = new OpModeInvalid(OP_MODE_TYPE.INVALID,m_OpModeRegsList,this);
					break;
			}

			m_operatingMode = retValue;
			return m_operatingMode;
		}

		/// <summary>
		/// Unlike the private overload this always builds a new OpMode and stores it in
		/// m_operatingMode. m_opModeDirty is cleared only when bForceRefresh is true, so without it
		/// a dirty flag left set makes the next OperatingMode read recompute from the target.
		/// </summary>
		public OpMode UpdateOpMode(uint dwHistoryFields, bool bForceRefresh)
		{
			if(bForceRefresh)
				m_opModeDirty = false;

			OpMode retValue;
			OP_MODE_TYPE newType = CalculateOpMode(dwHistoryFields, bForceRefresh);

			switch(newType)
			{
				case (OP_MODE_TYPE.LEGACY_16):
				case (OP_MODE_TYPE.COMPATIBLE_16):
					retValue = new OpMode16Bits(newType,m_OpModeRegsList,this);
					break;
				case OP_MODE_TYPE.LEGACY_32:
				case OP_MODE_TYPE.COMPATIBLE_32:
					retValue = new OpMode32Bits(newType,m_OpModeRegsList,this);
					break;
				case OP_MODE_TYPE.LONG_64:
					retValue = new OpMode64Bits(newType,m_OpModeRegsList,this);
					break;
				default:
					retValue = new OpModeInvalid(OP_MODE_TYPE.INVALID,m_OpModeRegsList,this);
					break;
			}

			m_operatingMode = retValue;
			return retValue;
		}

		/// <summary>
		/// Stops at the first ReadTarget that returns false. Hashtable order is unspecified, so
		/// which registers were refreshed before a failure is not fixed.
		/// </summary>
		protected bool RefreshOpModeRegs()
		{
			if(m_OpModeRegsList==null)
				return false;

			bool bSuccess = true;
			ICollection values = m_OpModeRegsList.Values;
			foreach(Register reg in values)
			{
				if(bSuccess == false)
					break; // a register read failed, get out now
				bSuccess = reg.ReadTarget();
			}
			return bSuccess;
		}
		private void InitializeRegField(){}
		#endregion

		#region PROPERTIES
		public ulong CoreMask { get{ return coreMask; } }
		public CacheArrayList CacheArray { get{ return m_cacheArrayList; } }
		public RegisterList RegisterArray { get{ return m_registerList; } }
		public OpMode OperatingMode
		{
			get
			{
				// Recomputes when no mode exists yet, when the dirty flag is set, or, unless
				// history fields are in use, when any of the ten registers is not in the REFRESHED
				// state.
				if(m_operatingMode == null || m_opModeDirty || (!m_useHistoryFields && (VALUE_STATUS.REFRESHED != (m_OpModeRegsList["10000000008"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["20000000000"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["2000000010A"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["20000000001"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["200000000C1"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["200000000CA"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["200000000AA"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["200000000CB"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["200000000AB"] as Register).DataState 
					|| VALUE_STATUS.REFRESHED != (m_OpModeRegsList["300C0000080"] as Register).DataState))) 
					return UpdateOpMode();
				else return m_operatingMode;
			}
		}
		public BreakpointList Breakpoints { get{ return m_breakpoints; } }
		public Node Node { get { return m_node; } }
		#endregion

		#region METHODS
		/// <summary>
		/// Pairs addrsList[i] with RegClassList[i]; returns null when either array is empty or
		/// there are fewer classes than addresses, and ignores extra classes.
		/// </summary>
		public Register[] GetRegisterList(UInt64[] addrsList, int[] RegClassList)
		{
			if((addrsList.Length < 0x1)||(RegClassList.Length < 0x1)||(RegClassList.Length < addrsList.Length))
				return null;

			Register[] retValue = new Register[addrsList.Length];
			if(retValue == null)
				return null;

			for(int i=0;i<addrsList.Length;i++)
			{
				retValue[i] = RegisterArray.RegisterByAddress_Class(addrsList[i],(REG_CLASS)RegClassList[i]);
			}
			return retValue;
		}
		/// <summary>
		/// Looks every address up with the same register class; an empty array gives null.
		/// </summary>
		public Register[] GetRegisterList(UInt64[] addrsList, REG_CLASS regClass)
		{
			if(addrsList.Length < 0x1)
				return null;

			Register[] retValue = new Register[addrsList.Length];
			if(retValue == null)
				return null;

			for(int i=0;i<addrsList.Length;i++)
			{
				retValue[i] = RegisterArray.RegisterByAddress_Class(addrsList[i],regClass);
			}
			return retValue;
		}
		/// <summary>
		/// Looks registers up by ID in input order; an empty array gives null.
		/// </summary>
		public Register[] GetRegisterList(string[] regIdsList)
		{
			if(regIdsList.Length < 0x1)
				return null;

			Register[] retValue = new Register[regIdsList.Length];
			if(retValue == null)
				return null;

			for(int i=0;i<regIdsList.Length;i++)
			{
				retValue[i] = RegisterArray.RegByID(regIdsList[i]);
			}
			return retValue;
		}
		#endregion

		#region READ ONLY PROP
		public bool Enabled { get { return m_enabled; } }
		#endregion

		#region INTERNAL PROP
		public bool DBReadyState { get { return m_dbReadyStatus; } }
		/// <summary>
		/// Only code inside this assembly can change the DBReady state that DBReadyState reports.
		/// </summary>
		internal void SetDBReadyState(bool dbReady) { m_dbReadyStatus = dbReady; }
		#endregion

		#region EVENT HANDLERS
		/// <summary>
		/// Any write to one of the opmode registers makes the next OperatingMode read recompute.
		/// </summary>
		private void OnOpModeRegisterWrite(Register sender, RegisterArgs e)
		{
			m_opModeDirty = true;
		}
		private void Core_OnSingleStep(object sender, JTagArgs e)
		{
			m_opModeDirty = true;
		}
		private void Core_OnDBReadyAssertedAll(DBReadyState state)
		{
			m_opModeDirty = true;
		}
		#endregion

		/// <summary>
		/// Creates the Die on first access from the node's die ID; Die.Create throws
		/// ApplicationException for an unsupported ID.
		/// </summary>
		public Die DieCoreOn
		{
			get
			{
				if(m_DieCoreOn != null )
					return m_DieCoreOn;
				m_DieCoreOn = Die.Create(m_node.DieId, this);
				return m_DieCoreOn;
			}
		}

		/// <summary>
		/// Write-only switch read by the OperatingMode getter.
		/// </summary>
		public bool UseHistoryFields { set { m_useHistoryFields = value; } }
	}
	#endregion
	
}
