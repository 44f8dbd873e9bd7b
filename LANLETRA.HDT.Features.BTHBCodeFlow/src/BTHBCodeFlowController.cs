using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics ;

using LANLETRA.HDT.Functions ;
using LANLETRA.HDT.Functions.BTHB ;
using LANLETRA.HDT.Functions.PCB ;
using LANLETRA.HDT.Functions.Memory ;
using LANLETRA.HDT.HDTLib ;
using LANLETRA.HDT.Functions.Registers ;

namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
	/// <summary>
	/// Controller to be used by the BTHB Code Flow Feature
	/// </summary>
	public class BTHBCodeFlowController : IHDTController
	{
		/// <summary>Default number of bytes to assume for each instructions</summary>
		private const uint DEFAULT_NUM_BYTES = 80 ;
		/// <summary>Register instance referencing CR3</summary>
		private Register m_CR3Reg ;
		/// <summary>Register instance referencing GDTR</summary>
		private Register m_GDTRReg ;
		/// <summary>Register instance referencing LDTR</summary>
		private Register m_LDTRReg ;
		/// <summary>List of all BTHB Entries</summary>
		private ArrayList m_bthbEntriesList = new ArrayList() ;
		/// <summary>List of all memory objects</summary>
		private ArrayList m_memObjsList     = new ArrayList() ;
		/// <summary>List of all instructions </summary>
		private ArrayList m_instrsList      = new ArrayList() ;
		/// <summary>Index of the current memory object</summary>
		private int m_currMemObjIdx = 0 ;
		/// <summary>CODE_SIZE</summary>
		private CODE_SIZE m_codeSize = CODE_SIZE.INVALID ;
		/// <summary>Core instance</summary>
		private Core m_core ;
		/// <summary>Index of the instruction list where a loop starts</summary>
		private int m_startLoopInstrIdx = -1 ;
		/// <summary>Index of the instruction list where a loop ends</summary>
		private int m_endLoopInstrIdx   = -1 ;
		/// <summary>Index of the instruction list for next instruction within a loop</summary>
		private int m_loopCurrInstrIdx  = -1 ;
		/// <summary>T if the instruction is in a liip for 2nd time.</summary>
		private int m_loopCount ;
		/// <summary>Th euffset of the segment within a loop</summary>
		private ulong m_loopSegOffset ;
		/// <summary>The instruction's lesecrot within a loop </summary>
		private ulong m_loopSel ;
		/// <summary>T if this is the starting locaiton.</summary>
		private bool m_start = true ;
		/// <summary>The next instruction's node</summary>
		private  BTHBInstructionNode m_nextInstr = null ;
		/// <summary>,
		///history fields , PG, PE, VM, D, L, LMA
		/// </summary>
		private uint   m_historyFields = 0 ;
		/// <summary>
		/// CR3 initial value
		/// </summary>
		private ulong  m_CR3Val ; 
		/// <summary>
		/// GDTR  initial value
		/// </summary>
		private ulong  m_GDTRVal ;
		/// <summary>
		/// LDTR  initial value
		/// </summary>
		private ulong  m_LDTRVal ;
	
		/// <summary>
		/// List of Indices to te register load entry
		/// </summary>
		private ArrayList m_regLoadIndexList ;
		/// <summary>
		/// Notmally there si a 3 status update entries per trace entries.  The
		/// status update field indentifies if this is the 1st of the 3.
		/// status update field is 
		/// </summary>
		private uint m_SU ;
	
		/// <summary>
		/// Constructor.
		/// </summary>
		public BTHBCodeFlowController()
		{
			// Reset here as well as in GetInstruction, because index 0 is read before the list
			// holds any object.
			m_currMemObjIdx = 0 ;
		}
		/// <summary>
		/// Property to get the number of instructions on file.
		/// </summary>
		public int NumInstructions
		{
			get{return m_instrsList.Count ;}
		}
		/// <summary>
		/// Property to get tthe CR3 register.
		/// </summary>
		public Register CR3Reg{ get{return m_CR3Reg ;} }
		/// <summary>
		/// Property to get the GDTR register.
		/// </summary>
		public Register GDTRReg{ get{return m_GDTRReg ;} }
		/// <summary>
		/// Property to get the LDTR register.
		/// </summary>
		public Register LDTRReg{ get{return m_LDTRReg ;} }

		/// <summary>
		/// Set the Core's index = module index, core index.
		/// </summary>
		/// <param name="node">Slave index.</param>
		/// <param name="core">Core index.</param>
		public void SetCore(int node, int core)
		{
			m_core     = Platform.Current[node, core] ;
			// Register IDs are opaque keys of the register array. SetCore must run before any
			// analysis, since RunRegLoadEntries and GetInstruction use m_core and these registers.
			m_CR3Reg   = m_core.RegisterArray.RegByID("2000000010A") ;
			m_GDTRReg  = m_core.RegisterArray.RegByID("200000000AA") ;
			m_LDTRReg  = m_core.RegisterArray.RegByID("200000000AB") ;

		}

		/// <summary>
		/// Create an instruction node at a given segment selector, offset.
		/// </summary>
		/// <param name="selector">Segment selector</param>
		/// <param name="segOffset">Offset from the segment base address</param>
		/// <returns>
		/// A valid instruction node.  The funciton will try to get the instruction
		/// from a saved list before creating one by disassembling.  
		/// Return null if cannot create an instruction node.
		/// </returns>
		protected BTHBInstructionNode GetInstruction(ulong selector, ulong segOffset)
		{
			bool  bFound = false ;
			uint   offset ;

			BTHBInstructionNode tmpInstr = null ;

			//
			// Get the proper mem obj from a saved list
			//
			BTHBCodeFlowMemObj memObj = null ;
			// The current object is tried first because consecutive instructions usually fall in
			// the same dumped block.
			if (m_currMemObjIdx < m_memObjsList.Count)
			{
				memObj = m_memObjsList[m_currMemObjIdx] as BTHBCodeFlowMemObj ;

				// The 16-byte margin keeps a whole instruction inside the buffer. For example,
				// with StartAddress 0x1000 and 80 bytes, offsets up to 0x103F fit, and 0x1040
				// forces a new lookup.
				if ((selector != memObj.Segment) ||
					(segOffset < memObj.StartAddress) ||
					((segOffset + 16) >= (memObj.StartAddress + memObj.NumOfBytes)))
				{
					// Search in the saved list
					for (int i = 0 ; i < m_memObjsList.Count ; ++i)
					{
						memObj = m_memObjsList[i] as BTHBCodeFlowMemObj ;
						// The history-field match applies only in this search. The fast path above
						// does not compare modes.
						if ((selector == memObj.Segment) &&
							(segOffset >= memObj.StartAddress) &&
							((segOffset + 16) < (memObj.StartAddress + memObj.NumOfBytes)) &&
							(memObj.HistoryFields == m_historyFields))
						{
							// Found
							bFound = true ;
							m_currMemObjIdx = i ;
							break ;
						}
					}
				}
				else
				{
					bFound = true ;
				}
			}

			// 
			// Try to build it on the fly 
			//
			if (bFound == false)
			{
				// Dump memory
				memObj = new BTHBCodeFlowMemObj() ;
				memObj.HistoryFields = m_historyFields ;
				
				//
				// Set flag to setup the memType registers only when it is the first memory object
				//
				if (m_memObjsList.Count < 1)
				{
					// Only the first dump sets up the memory type registers; later dumps skip that
					// step.
					memObj.SetupMemTypeRegs = true ;
				}
				else
				{
					memObj.SetupMemTypeRegs = false ;
				}

				// A failed dump returns null, which ends the instruction chain in the caller.
				if (memObj.Create(m_core, selector, segOffset, ADDRESS_TYPE.LOGICAL, DEFAULT_NUM_BYTES, true, 0, 0))
				{
					memObj.ReadTarget() ;
					m_memObjsList.Add(memObj) ;
					m_currMemObjIdx = m_memObjsList.Count - 1 ;
				}
				else
				{
					return tmpInstr ;
				}
			}

			// 
			// Create an instruction at the specified offset 
			//
			tmpInstr = new BTHBInstructionNode() ;
			// This offset relative to the block must fit in a uint. It is at most
			// DEFAULT_NUM_BYTES when the block was just created for this address.
			offset = (uint)(segOffset - memObj.StartAddress) ; 
			tmpInstr.Create(memObj, offset, m_codeSize ) ;
			tmpInstr.MemObjIdx = m_currMemObjIdx ;

			return tmpInstr ;
		}

		/// <summary>
		/// Return the next instruction node, using the current instruction's selector offset and
		/// possible the current branch trace entry's selector offset.
		/// </summary>
		/// <param name="currInstr">Current instruction node</param>
		/// <param name="currEntryIdx">Index of the current branch trace entry</param>
		/// <param name="condBranchTaken">T if this is a conditional branch and the branch is taken.</param>
		/// <param name="selFieldVal">The corresponding Selector field value of the target trace entry if any</param>
		/// <param name="addrFieldVal">The corresponding Address field value of the target trace entry if any</param>
		/// <param name="doneWithThisEntry">T if the previous trace entry is done with the entry and should move to the next one.</param>
		/// <param name="addToList">T if this instruction needs to be added to the instruction list.</param>
		/// <returns></returns>
		public BTHBInstructionNode GetNextInstruction(
			BTHBInstructionNode currInstr, 
			int  currEntryIdx, 
			bool condBranchTaken, 
			uint selFieldVal, 
			ulong addrFieldVal,
			ref bool doneWithThisEntry,
			ref bool addToList)
		{
			ulong  nextOffset, nextSel, currFirstOffset ;
			bool skipLoopCheck = false ;
			bool followTrace   = false ;

			doneWithThisEntry = false ;

			if (currInstr == null)
			{
				return null ;
			}

			addToList = true ;
			string mnemCode = currInstr.Mnemonic ;
			if (mnemCode == null)
			{
				return null ;
			}

			nextSel     = currInstr.Segment ;
			// This is the fall-through address, the offset just past the current instruction's
			// opcode bytes. Relative jumps add their displacement to it.
			currFirstOffset = currInstr.SegmentOffset + (ulong) currInstr.OpCodesSize ; 
			nextOffset  = currFirstOffset ;


			//
			// Do not process an instruction with "?"
			//
			if (mnemCode.IndexOf("?", 0, mnemCode.Length) >= 0)
			{
				// An instruction the disassembler could not decode is stepped over by its size,
				// with no trace matching.
				return GetInstruction(nextSel, nextOffset) ;
			}

			// This assumes currEntryIdx is inside m_bthbEntriesList; there is no range check.
			int entryTag = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).Tag ;

			// Direct branch entry at the current instruction
			if ((entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_BRANCH_DIR) && 
				(selFieldVal == currInstr.Segment) &&
				(addrFieldVal == currInstr.SegmentOffset))
			{
				// A direct branch entry that points at this instruction returns the same node, so
				// the caller adds it once more and then moves to the next entry.
				addToList       = true ;
				doneWithThisEntry = true ;
				currInstr.DisplayEntryOffset = true ;
				currInstr.EntryIndex = currEntryIdx ;
				return currInstr ;
			}

			//
			// If there are 2 lines, select selector, offset from the 2nd line.
			//
			if (((m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).NumLines > 1) &&
				(selFieldVal == currInstr.Segment) &&
				(addrFieldVal == currInstr.SegmentOffset))
			{	
				// A two-line entry's second line gives the destination used when the first line
				// matches the current instruction.
				nextSel       = (m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).SecondLineSelector ;
				nextOffset    = (m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).SecondLineAddress ;
				currInstr.DisplayEntryOffset = true ;
				currInstr.EntryIndex = currEntryIdx ;
				doneWithThisEntry = true ;
			}


			//
			// Process any exceptional cases: OTHER EXCEPTION, GP FAULT, PAGE FAULT
			//
			if ((entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_EXCEPTION) || (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_GPFAULT))
			{
				if ((selFieldVal == currInstr.Segment) && (addrFieldVal == currInstr.SegmentOffset))
				{
					// A fault at this instruction leaves it out of the list and skips loop
					// handling; an interrupt at the same spot still lists it.
					addToList = false ;
					skipLoopCheck = true ;
				}
			}

			//
			// Process any exceptional cases: INTERRUPT
			//
			if ((entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_INT) || (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_EXTERNAL_INT))
			{
				if ((selFieldVal == currInstr.Segment) && (addrFieldVal == currInstr.SegmentOffset))
				{
					addToList = true ;
					skipLoopCheck = true ;
				}
			}

			if (skipLoopCheck == false)
			{
				// Get the instruction Type
				INSTRUCTION_TYPE instrType = currInstr.InstructionType() ;

				switch (instrType)
				{
					case INSTRUCTION_TYPE.COND_BRANCH:
					case INSTRUCTION_TYPE.LOOP:
						// For conditional branch, offset is the selector field if branch is taken.  Otherwise, it is the current instruction's
						if (condBranchTaken == true)
						{
							// The fall-through offset stays unless the branch was taken.
							nextOffset = currFirstOffset + currInstr.GetJumpDisplacement() ;
						}
						nextSel = currInstr.Segment ;
						currInstr.DisplayEntryOffset = true ;
						currInstr.BranchTaken = condBranchTaken ;
						currInstr.EntryIndex = currEntryIdx ;
						if (entryTag != (int) BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP)
						{
							// Outside runstamp entries, a conditional branch ends the chain here.
							// The caller's do-while also stops on conditional branches.
							return null ;
						}
						followTrace = true ;
						break ;

					// These instrucitons will generate calls intermediate function calls, even if it is an indirect jump.
					// We will follow the trace.
					case INSTRUCTION_TYPE.IRET:
					case INSTRUCTION_TYPE.JMP_INDIR:
					case INSTRUCTION_TYPE.RET:
					case INSTRUCTION_TYPE.SYSCALL:
					case INSTRUCTION_TYPE.CALL_INDIR:
					case INSTRUCTION_TYPE.CALL_FAR_DIR:
					case INSTRUCTION_TYPE.JMP_FAR_DIR:
					case INSTRUCTION_TYPE.SYSRET:
						// Indirect-type instructions take their destination from the trace entry
						// fields, not from the decoded bytes.
						nextOffset = addrFieldVal ;
						nextSel = selFieldVal ;
						currInstr.DisplayEntryOffset = true ;
						currInstr.EntryIndex = currEntryIdx ;
						
						doneWithThisEntry = true ;

						if ((entryTag != (int) BTHBTraceEntry.TAG_ENTRY.TAG_CALL_IND) &&
							(entryTag != (int) BTHBTraceEntry.TAG_ENTRY.TAG_RET_IND))
						{
							// Only indirect call and return entries continue past this point;
							// other tags end the chain with null.
							return null ;
						}
						followTrace = true ;
						break ;

					case INSTRUCTION_TYPE.CALL_NEAR_REL:
					case INSTRUCTION_TYPE.JMP_NEAR_REL:
						nextOffset = currFirstOffset + currInstr.GetJumpDisplacement() ;
						break ;
				}

				if (followTrace == false)
				{
					//
					// for regular instruction, check if there is a specific offset
					//
					ulong  selFieldVal_, addrFieldVal_ ;
					// The second line is preferred when present, the same as the earlier two-line
					// check.
					if ((m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).NumLines > 1)
					{
						selFieldVal_   = (m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).SecondLineSelector ;
						addrFieldVal_    = (m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).SecondLineAddress ;
					}
					else
					{
						selFieldVal_   = (m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).FirstLineSelector ;
						addrFieldVal_    = (m_bthbEntriesList[currEntryIdx]as BTHBTraceEntry).FirstLineAddress ;
					}

					//
					// DIsplay the entry offset for these tag types
					//
					if (((entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_INT) || 
						 (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_EXCEPTION) || 
						 (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_GPFAULT) || 
						 (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_EXTERNAL_INT) || 
						 (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_RET_IND) || 
						 (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_BRANCH_IND) || 
						 (entryTag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_CALL_IND)) &&
						(currInstr.Segment == selFieldVal_) && 
						(currInstr.SegmentOffset == addrFieldVal_))
					{
						currInstr.DisplayEntryOffset = true ;
						doneWithThisEntry = true ;
					}
					else
					{
						currInstr.DisplayEntryOffset = false ;
					}
					currInstr.EntryIndex = currEntryIdx ;
				}

				// Reset the loop stuff for continuing branches
				if (entryTag != (int) BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP)
				{
					// Outside runstamps, loop tracking restarts at every branch, so loops are
					// detected only inside runstamp bit sequences.
					m_loopSegOffset = 0 ;
					m_loopSel = 0 ;
				}

				//
				// Process the branch loop
				// first conditional branch loop
				if (((instrType == INSTRUCTION_TYPE.COND_BRANCH) &&	(condBranchTaken == true)) ||
					(instrType == INSTRUCTION_TYPE.LOOP))
				{
					// A taken branch to the same target as the last one counts as one more loop
					// pass. The first repeat records the end index, and later passes are replayed
					// from the list without being added.
					if ((nextOffset == m_loopSegOffset) && (nextSel == m_loopSel))
					{
						m_loopCount++ ;
						currInstr.LoopCount = m_loopCount ;

						// End of a loop
						// Remember the instruction list index
						if (m_loopCount < 2)
						{
							m_endLoopInstrIdx = m_instrsList.Count ;
						}

						// in 2nd loop
						if (m_loopCount > 1)
						{
							addToList = false ;
						}
						m_loopCurrInstrIdx = m_startLoopInstrIdx ;
						return (m_instrsList[m_startLoopInstrIdx] as BTHBInstructionNode) ;
					}
					else
					{
						m_loopCount     = 0 ;
						m_loopSegOffset = nextOffset ;
						m_loopSel       = nextSel ;
						m_loopCurrInstrIdx = -1 ;

						// Remember the instruction list index
						m_startLoopInstrIdx = m_instrsList.Count + 1 ;
						m_endLoopInstrIdx = m_startLoopInstrIdx ;
					}
				}
				else if (m_loopCount > 0)
				{
					// Not in a loop
					addToList = false ;
					// While replaying a loop, matching nodes are returned from the list. The first
					// mismatch leaves replay mode and resets the loop state.
					if (((m_loopCurrInstrIdx + 1) < m_instrsList.Count) && 
						(currInstr.Segment == (m_instrsList[m_loopCurrInstrIdx] as BTHBInstructionNode).Segment) &&  
						(currInstr.SegmentOffset == (m_instrsList[m_loopCurrInstrIdx] as BTHBInstructionNode).SegmentOffset))
					{
						m_loopCurrInstrIdx ++ ;
						return (m_instrsList[m_loopCurrInstrIdx] as BTHBInstructionNode) ;
					}
					else
					{
						m_loopCount     = 0 ;
						m_loopSegOffset = 0 ;
						m_loopSel       = 0 ;
						m_loopCurrInstrIdx = -1 ;
					}
				}
			}

			// The mode and code size are taken from the entry only when the computed destination
			// is that entry's address.
			if ((nextSel == selFieldVal) && (nextOffset == addrFieldVal))
			{
				SetCodeSize(m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry) ;

				// Update operating mode history fields
				UpdateOpModeHistoryFields(m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry) ;
			}

			// We need to get the next instruction
			return  GetInstruction(nextSel, nextOffset) ;
		}

		/// <summary>
		/// Update operating mode history fields of the core.
		/// </summary>
		/// <param name="entry">The target entry</param>
		protected void UpdateOpModeHistoryFields(BTHBTraceEntry entry)
		{
			if (entry == null)
			{
				return ;
			}

			uint newHistoryFields ;

			// Get the history fields
			newHistoryFields = GetHistoryFields(entry) ;

			//
			// Force to do history update now if it is the first instruction
			//
			if (m_instrsList.Count < 1)
			{
				m_core.UpdateOpMode(newHistoryFields, true) ;
			}
			else if (newHistoryFields != m_historyFields)
			{
				//
				// Otherwise, update the core only when there are changes
				//
				m_core.UpdateOpMode(newHistoryFields, false) ;
			}
			m_historyFields = newHistoryFields ;
		}

		/// <summary>
		/// Parse a single trace entry to put all instructions in position.  
		/// A trace entry could potentially generate more than 1 instruction.  A pretty instruction can 
		/// generate 13 instructions for add [eax+addr], ebx.  Then if there is a branch at the last instruction
		/// there could be a number of instructions.
		/// </summary>
		/// <param name="entryIdx">The index of the target trace entry.</param>
		/// <returns>T if success</returns>
		public bool AnalyzeTraceEntry (int entryIdx)
		{
			BTHBTraceEntry bthbEntry ;
			ulong  offset, selField ;
			BTHBInstructionNode instr = null ;
			bool bDone          = false ;
			bool firstHalf      = false ;
			bool bOpInstr       = false ;
			bool bTaken ;
			int  instrCount ; // Counter for number of instructions to disasm
			bool bAdd           = true ;
			
			instr = m_nextInstr ;
			
			bTaken = false ;

			//
			// Only Call, Branch, and Runstamp indicates beginning of a trace
			//
			instrCount = 1 ; // Just process 1 instruction and ignore others for Call, Branch, and Runstamp
			bthbEntry = m_bthbEntriesList[entryIdx] as BTHBTraceEntry ;

			// These tags carry no code flow and are skipped without touching state. Every tag
			// value from TAG_BINARY_TRANSLATION upward is skipped.
			if ((bthbEntry.Tag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_DB_ENTRY) ||
				(bthbEntry.Tag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_FROM_IFU) ||
				(bthbEntry.Tag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_NOP) ||
				(bthbEntry.Tag >= (int) BTHBTraceEntry.TAG_ENTRY.TAG_BINARY_TRANSLATION))
			{
				return true ;
			}

			// This runs on every processed entry, before m_start is checked, so register values
			// match this position even for a skipped leading runstamp.
			RunRegLoadEntries(entryIdx) ;

			// Skip a Runstamp entry at the start.
			if (m_start == true)
			{
				if (bthbEntry.Tag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP)
				{
					return true ;
				}
				m_start = false ;
			}

			//
			// Get the code size
			//
			if ((m_SU < 1) && (m_instrsList.Count > 0))
			{
				if ((m_bthbEntriesList[entryIdx - 1] as BTHBTraceEntry).Tag != (int) BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP)
				{
					SetCodeSize(m_bthbEntriesList[entryIdx - 1] as BTHBTraceEntry) ;

					// Update operating mode history fields
					UpdateOpModeHistoryFields(m_bthbEntriesList[entryIdx - 1] as BTHBTraceEntry) ;
				}
	}
			else
			{
				SetCodeSize(bthbEntry) ;
				//
				// If history flush or information available, update history fields
				//
				UpdateOpModeHistoryFields(m_bthbEntriesList[entryIdx] as BTHBTraceEntry) ;
			}

			// Select offset
			selField = bthbEntry.FirstLineSelector ; 
			offset   = bthbEntry.FirstLineAddress ;
			
			// Nonzero SU from the previous entry (1 after setup) means this entry starts a new
			// trace. It only seeds m_nextInstr and marks it with LoopCount -1 for IsNewTraceStart.
			if (m_SU > 0)
			{
				if (bthbEntry.NumLines > 1)
				{
					instr = GetInstruction(bthbEntry.SecondLineSelector, bthbEntry.SecondLineAddress) ;
				}
				else
				{
					instr = GetInstruction(selField, offset) ;
				}

				if (instr != null)
				{
					instr.LoopCount = -1 ;
				}
				

				m_nextInstr = instr ;
				m_SU = bthbEntry.SU ;
				return true ;
			}

			// If this is a runstamp, we must handle the 2nd half footprint seperately
			if (bthbEntry.Tag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP)
			{
				firstHalf = false ; 
				bOpInstr = true ; // Skip conditional branch addional disassemble

				// For a runstamp, the address field is a bit mask, one bit per branch outcome, up
				// to 32. Bits below the first set bit are skipped; that set bit starts the
				// sequence. For example, mask 0b0110 skips bits 0 and 1, then uses bit 2 as taken
				// and bit 3 as not taken.
				instrCount = 32 ; // disassemble only 32 instructions
			}
			else
			{
				bOpInstr = false ;
			}

			for (int i = 0 ; i < instrCount ; ++i)
			{
				if (bthbEntry.Tag == (int) BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP)
				{
					bTaken = (((offset >> (int) i) & ((ulong) 0x1)) != 0) ;
					if (firstHalf == false)
					{
						if (bTaken == true)
						{
							firstHalf = true ;
						}
						continue ;
					}
				}

				if (bOpInstr == false || firstHalf == true)
				{
					// Get the next instruction
					do
					{
						instr  = m_nextInstr ;
						// The node is appended after its successor is computed, because
						// GetNextInstruction decides bAdd and may set the node's flags.
						m_nextInstr = GetNextInstruction(instr, entryIdx, bTaken, (uint) selField, offset, ref bDone, ref bAdd) ;
						if (bAdd == true)
						{
							m_instrsList.Add(instr) ;
						}
					}while ((instr != null) && (bDone == false) && (instr.InstructionType() != INSTRUCTION_TYPE.COND_BRANCH) &&
						(instr.InstructionType() != INSTRUCTION_TYPE.LOOP)) ;
				}
			}

			// A broken chain stops use of history fields on the core and reports failure.
			if (instr == null)
			{
				m_core.UseHistoryFields = false ;
				return false ;
			}

			if (entryIdx >= m_bthbEntriesList.Count)
			{
				m_core.UseHistoryFields = false ;
			}
			

			// The next call reads this SU to tell whether a new trace starts.
			m_SU  = bthbEntry.SU ;
			return true ;
		}
		/// <summary>
		/// Run to one or more register load trace entries before hitting a branch entry
		/// </summary>
		/// <param name="currEntryIdx">Index of trace entry, used to locate whether there is a register load entrin in front of a branch entry</param>
		public void RunRegLoadEntries(int currEntryIdx)
		{
			bool bModCR3 = false ;
			bool bModGDTR = false ;
			bool bModLDTR = false ;
			bool bModIDTR = false ;

			// Each later load entry supplies its own register ID and value. The loop over later load
			// indices limits this to at most one load per register kind.
			byte regID = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).FirstLineNotUsedField ;
			ulong selField = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).FirstLineSelector ;
			ulong offsetField = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).FirstLineAddress ;
		
			// Registers are reset to the setup snapshot first, so the result does not depend on
			// which entries were run before.
			m_CR3Reg.Value = m_CR3Val ;
			m_GDTRReg.Value = m_GDTRVal ;
			m_LDTRReg.Value = m_LDTRVal ;

			for (int i = 0 ; i < m_regLoadIndexList.Count ; ++i)
			{
				// Only load indices after the current entry and inside the entry list take part.
				if (m_regLoadIndexList[i] != null && (currEntryIdx < (int) m_regLoadIndexList[i]) && ((int) m_regLoadIndexList[i] < m_bthbEntriesList.Count) )
				{
					// load CR3 
					if ((bModCR3 == false) || 
						((m_bthbEntriesList[(int) m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.CR3_REG_ENCODING))
					{
					
						if ((bModGDTR == false) || 
							((m_bthbEntriesList[(int) m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.GDTR_REG_ENCODING))
						{

							if ((bModLDTR == false) || 
								((m_bthbEntriesList[(int) m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.LDTR_REG_ENCODING))
							{
								if ((bModIDTR == false) || 
									((m_bthbEntriesList[(int) m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.IDTR_REG_ENCODING))
								{
									regID = (m_bthbEntriesList[(int) m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField ;
									offsetField = (m_bthbEntriesList[(int) m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineAddress ;
									if (regID == BTHBTraceEntry.CR3_REG_ENCODING)
									{
										m_CR3Reg.Value = offsetField ;
										bModCR3 = true ;
									}
									else if (regID == BTHBTraceEntry.GDTR_REG_ENCODING)
									{
										m_GDTRReg.Value = offsetField ;
										bModGDTR = true ;
									}
									else if (regID == BTHBTraceEntry.LDTR_REG_ENCODING)
									{
										m_LDTRReg.Value = offsetField ;
										bModLDTR = true ;
									}
									else if (regID == BTHBTraceEntry.IDTR_REG_ENCODING)
									{
										bModIDTR = true ;
									}
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Perform setup before pre-analyze trace entries.
		/// There can be multiple instructions contains in a single BTHB trace entry
		/// </summary>
		/// <param name="entryList">List of Branch Trace instances</param>
		/// <param name="regLoadIndexList">List of register load instance indices</param>
		/// <param name="CR3Val">CR 3 value at that instant</param>
		/// <param name="GDTRVal">GDtR value at that instant</param>
		/// <param name="LDTRVal">LDTR value at that instant</param>
		public void PreAnalyzeSetup(ArrayList entryList, ArrayList regLoadIndexList, ulong CR3Val, ulong GDTRVal, ulong LDTRVal)
		{
			// This must be called after SetCore, because it sets a flag on m_core.
			m_core.UseHistoryFields = true ;

			// Setup branch trace entries
			m_bthbEntriesList = entryList ;

			// clear the list
			m_memObjsList.Clear();
			m_instrsList.Clear();

			m_CR3Val = CR3Val ;
			m_GDTRVal = GDTRVal ;
			m_LDTRVal = LDTRVal ;

			m_regLoadIndexList = regLoadIndexList ;

			m_start = true ;

			// Starting SU at 1 makes the first non-runstamp entry seed a trace instead of
			// disassembling.
			m_SU = 1 ;
		}
		/// <summary>
		/// T if the input index is within the range of the instruction list
		/// </summary>
		/// <param name="index">Index of the list to check</param>
		/// <returns>T if the index is in range</returns>
		protected bool IsValidInstrIndex(int index)
		{
			// Protection
			if (m_instrsList == null || (index < 0) || (m_instrsList.Count <= index))
			{
				return false ;
			}
			return true ;
		}
		
		/// <summary>
		/// T if the current instruction is the start of a trace indicated by special LoopCount = -1
		/// </summary>
		/// <param name="row">Row index to the list of instructions to do the check</param>
		/// <returns>T if the current instruction is the start of a trace</returns>
		public bool IsNewTraceStart(int row)
		{
			// Grid rows are 1-based, so row r maps to list index r - 1; out-of-range rows return
			// neutral defaults.
			if (IsValidInstrIndex(row - 1) == false)
			{
				return false ;
			}
			return(((m_instrsList[row - 1] as BTHBInstructionNode).LoopCount < 0)) ;
		}
		/// <summary>
		/// Get the disassembly's address string.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Address string</returns>
		public string GetAddrStr(int row)
		{
			if ((IsValidInstrIndex(row - 1) == false))
			{
				return ("") ;
			}
			// Pads to 4 and 16 hex digits, then joins them as selector:offset.
			string mask = HDTMaskEdit.MaskData(Convert.ToString
				((long) (m_instrsList[row - 1] as BTHBInstructionNode).Segment, 16), "HHHH") ;

			string mask1 = HDTMaskEdit.MaskData(Convert.ToString
				((long) (m_instrsList[row - 1] as BTHBInstructionNode).SegmentOffset, 16), "HHHHHHHHHHHHHHHH") ;

			return (HDTMaskEdit.MaskData(mask + mask1, "HHHH:HHHHHHHHHHHHHHHH")) ;
		}
		/// <summary>
		/// Get the code size of a particular instruction.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Code size</returns>
		/// <remarks> If the input index is invalid, return max integer.</remarks>
		public int GetCodeSize(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				// int.MaxValue tells callers the row has no instruction.
				return(int.MaxValue) ;
			}
			return((int) (m_instrsList[row - 1] as BTHBInstructionNode).CodeSize) ;
		}
		/// <summary>
		/// Get the instruction's opcode in string.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Opcode string</returns>
		public string GetHexDataStr(int row)
		{
			string  opCodeStr = "" ;

			if (IsValidInstrIndex(row - 1) == false)
			{
				return("") ;
			}
			byte[] data = (m_instrsList[row - 1] as BTHBInstructionNode).OpCodeBytes ;
			for (int i = 0 ; i < data.Length ; ++i)
			{
				opCodeStr += string.Format("{0:X2}" , data[i]) ;
			}
			return(opCodeStr) ;
		}

		/// <summary>
		/// Get instruction's mnemonic string.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Mnemonic string</returns>
		public string GetMnemonicCodeStr(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return("") ;
			}
			return ((m_instrsList[row - 1] as BTHBInstructionNode).MnemonicCode) ;
		}
		/// <summary>
		/// Property to get the instruction's mnemonic's operand string.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Operand string</returns>
		public string GetMnemonicOpStr(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return("") ;
			}
			return ((m_instrsList[row - 1] as BTHBInstructionNode).MnemonicOp) ;
		}
		/// <summary>
		/// Get the instruction's entry offset, entry tag, branch taken status.
		/// </summary>
		/// <param name="row">Row intex to the list of instructions.</param>
		/// <param name="displayEntryOffset">On return, tells if to display the entry's offset</param>
		/// <param name="branchTaken">On return, tells if this was a branch taken.</param>
		/// <param name="entryTag">On return, the entry tag type</param>
		/// <returns>T if success</returns>
		public bool GetEntryInfoAtRow(int row, ref bool displayEntryOffset, ref bool branchTaken, ref int entryTag)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return (false) ;
			}
			displayEntryOffset = (m_instrsList[row - 1] as BTHBInstructionNode).DisplayEntryOffset ;
			entryTag = (m_bthbEntriesList[(m_instrsList[row - 1] as BTHBInstructionNode).EntryIndex] as BTHBTraceEntry).Tag ;
			branchTaken = ((m_instrsList[row - 1] as BTHBInstructionNode).BranchTaken) ;
			return (true) ;
		}
		/// <summary>
		/// Get the opcode mask for a particular row
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Opcode mask string</returns>
		/// <remarks>All space separated</remarks>
		public string GetOpcodeMask(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return("") ;
			}
			string opmask = "" ;

			for (int i = 0 ; i < (m_instrsList[row - 1] as BTHBInstructionNode).OpCodesSize ; ++i)
			{
				opmask += "HH ";
			}
			opmask = opmask.Trim() ;
			return(opmask) ;
		}

		/// <summary>
		/// from a row index, return the entry offset string.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Entry offset string.</returns>
		public string GetEntryOffsetStr(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return("") ;
			}

			ulong entryOffset = (m_bthbEntriesList[(m_instrsList[row - 1] as BTHBInstructionNode).EntryIndex] as BTHBTraceEntry).OffsetFromBase;

			return(String.Format("{0:X16}" , entryOffset)) ;

		}

		/// <summary>
		/// Get the display entry offset flag.
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns> T to display the entry offset string.</returns>
		public bool DisplayEntryOffset(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return(false) ;
			}
			return((m_instrsList[row - 1] as BTHBInstructionNode).DisplayEntryOffset) ;
		}
		/// <summary>
		/// Get the loop count of this instruction
		/// </summary>
		/// <param name="row">Row index to the list of instructions.</param>
		/// <returns>Loop count</returns>
		public int LoopCount(int row)
		{
			if (IsValidInstrIndex(row - 1) == false)
			{
				return(0) ;
			}
			return((m_instrsList[row - 1] as BTHBInstructionNode).LoopCount) ;
		}

		/// <summary>
		/// Get the history fields from a trace entry, including: PG, PE, VM, D, L, LMA.
		/// </summary>
		/// <param name="entry">Branch trace entry.</param>
		/// <returns>History fields</returns>
		protected uint GetHistoryFields(BTHBTraceEntry entry)
		{
			//
			// No history field BTHBTraceEntry.TAG_ENTRY.TAG_BINARY_TRANSLATION
			//
			uint field = 0 ;
			uint histVal ;

			histVal = entry.PG ;
			// Bit layout: LMA 4, L 5, VM 8, D 9, PE 10, PG 11. For example, PG=1, PE=1, L=1 gives
			// 0xC20. Each field is assumed to be 0 or 1.
			field |= (histVal << 11) ;

			histVal = entry.PE ;
			field |= (histVal << 10) ;
			

			histVal = entry.VM ;
			field |= (histVal << 8) ;

			histVal = entry.D ;
			field |= (histVal << 9) ;


			histVal = entry.L ;
			field |= (histVal << 5) ;

			histVal = entry.LMA ;
			field |= (histVal << 4) ;

			return(field) ;
		}

		/// <summary>
		/// Set the code size.
		/// </summary>
		/// <param name="entry">Branch trace entry.</param>
		protected void SetCodeSize(BTHBTraceEntry entry)
		{
			// After the first code size is known, runstamp entries never change it.
			if (entry == null || (((int)BTHBTraceEntry.TAG_ENTRY.TAG_RUNSTAMP == entry.Tag) && (m_codeSize != CODE_SIZE.INVALID)))
			{
				return ;
			}
			uint d_val, l_val ;
			d_val = entry.D ;
			l_val = entry.L ;

			// Check if D = 0, l = 0
			if (d_val == 0)
			{
				if (l_val == 1)
				{
					m_codeSize = CODE_SIZE.CODESIZE_64 ;
				}
				else
				{
					m_codeSize = CODE_SIZE.CODESIZE_16 ;
				}
			}
			else
			{
				m_codeSize = CODE_SIZE.CODESIZE_32 ;
			}
		}

		/// <summary>
		/// Return page information for a particular address, including: Phys Addres Length, Page size, and memory type.
		/// </summary>
		/// <param name="row">Row index to the instrustion list</param>
		/// <returns>The page information string.</returns>
		public string GetAddrPageInfo(int row)
		{
			ushort  pageSize = 0, PALen = 0 ;
			string  info ;

			// Unlike the other row getters, this one has no index check and relies on the caller
			// passing a valid row.
			BTHBCodeFlowMemObj memObj = (m_instrsList[row - 1] as BTHBInstructionNode).DisasmDataObj as BTHBCodeFlowMemObj ;
			
			// Get page information
			ulong physAddress = memObj.PhysicalAddress((m_instrsList[row - 1] as BTHBInstructionNode).Offset) ;
			memObj.GetPageInfo(out pageSize, out PALen) ;
			
			// Get Address
			info = "Cursor Addr = " + GetAddrStr(row) ;
			if (memObj.AddressType != ADDRESS_TYPE.PHYSICAL)
			{
				info += " = " + String.Format("{0:X16}", physAddress) + " (Phys)\n" ;
			}
			else
			{
				info += "\n" ;
			}

			// A zero page size means no page data, so the length and size text is left out.
			if (pageSize > 0)
			{
				info += "Phys Addr Len = " + PALen.ToString() + " bits,  Page Size = " + pageSize.ToString() + " KB (dec)" ;

				if (memObj.AutoPhysType == true)
				{
					info += ",  " ;
				}
			}

			if (memObj.AutoPhysType == true)
			{
				info += memObj.GetMemType((m_instrsList[row - 1] as BTHBInstructionNode).Offset) ;
			}

			// Add history fields
			BTHBTraceEntry entry = m_bthbEntriesList[(m_instrsList[row - 1] as BTHBInstructionNode).EntryIndex] as BTHBTraceEntry ;
			info += String.Format("\nPG = {0:d},  PE = {1:d},  D = {2:d},  VM = {3:d},  SM = {4:d},  SU = {5:d},  L = {6:d},  LMA = {7:d},  REX = {8:d}",
				entry.PG,
				entry.PE, 
				entry.D, 
				entry.VM, 
				entry.SM, 
				entry.SU, 
				entry.L, 
				entry.LMA, 
				entry.REX) ;
		
			return (info) ;
		}

		/// <summary>
		/// Property to get and set the controller's data.
		/// </summary>
		public virtual ControllerData ControllerData
		{
			get 
			{
				// The data object shares these lists by reference; no copy is made.
				BTHBCFControllerData data = new BTHBCFControllerData() ;
				data.m_bthbEntriesList = m_bthbEntriesList ;
				data.m_instrsList      = m_instrsList ;
				data.m_memObjsList     = m_memObjsList ;
				return data ;
			}

			set 
			{ 
				if (value is BTHBCFControllerData)
				{
					BTHBCFControllerData tmpData = value as BTHBCFControllerData ;
					m_bthbEntriesList = tmpData.m_bthbEntriesList ;
					m_instrsList      = tmpData.m_instrsList ;
					m_memObjsList     = tmpData.m_memObjsList ;
					// Restore the disasm pointers
					for (int i = 0 ; i < m_instrsList.Count; ++i)
					{
						(m_instrsList[i] as BTHBInstructionNode).DisasmDataObj = m_memObjsList[(m_instrsList[i] as BTHBInstructionNode).MemObjIdx] as DisasmDataObj ;
					}
				}

			}
		}
	}
}
