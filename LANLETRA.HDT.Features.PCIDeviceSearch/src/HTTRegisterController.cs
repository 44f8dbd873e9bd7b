/*
 * Extends the PCI register controller for trace registers kept per node. m_registers,
 * m_extraRegisters and m_extraBits are indexed as [node][0][slot], and in NDA builds two extra
 * registers per node carry checkbox bit fields. The write methods choose which arrays go into an
 * ArrayList passed to the HDTGridObject write helpers. When asked, they first run
 * ClearTraceControl, which writes 0 to each qualifying control register that lacks the flush bit
 * before the real value goes out. StartNow and StopNow OR a bit into fixed register indexes and
 * write it back on each chosen node, and the ControllerData setter either copies saved values into
 * the live grid objects or adopts the saved arrays outright.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;

using LANLETRA.HDT.Functions.Registers;  // RegisterArgs
using LANLETRA.HDT.Functions.HTTrace;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    /// <summary>
    /// Summary description for HTTRegisterController.
    /// </summary>
    public partial class HTTRegisterController : PCIRegisterController, IDisposable
    {
        /// <summary>
        /// Holds, per node, three checkbox objects bound to bit fields of the two extra registers;
        /// CreateExtraBits fills them only in NDA builds.
        /// </summary>
        private HDTGridCheckBoxObject[][] m_extraBits;
        /// <summary>
        /// Indexed [node][0][slot]: slot 0 holds the register from group 0 returned by
        /// GetDisableObjects, and slot 1 holds the register from group 1.
        /// </summary>
        private HDTGridTextBoxObject[][][] m_extraRegisters;

        /// <summary>
        /// HTMIRS serialization data
        /// </summary>
        [Serializable()]
        public class HTTRegisterControllerData : HDTLib.ControllerData
        {
            /// <summary>
            /// Main register grid objects as [node][0][register]; when the data is applied, either
            /// their Data is copied into the live objects or these arrays replace them.
            /// </summary>
            public HDTGridTextBoxObject[][][] view;
            public HDTGridTextBoxObject[][][] extraRegisters;
            public HDTGridCheckBoxObject[][] extraBits;
            public int busNumber;
            public int deviceNumber;
            public int functionNumber;
            public string devicename;
			/// <summary>
			/// Number of active cores per node, copied to m_coresPerNode whenever the data is
			/// applied.
			/// </summary>
			public int[]  coresPerNode;

            public HTTRegisterControllerData() : base() { }

            /// <summary>
            /// Deserialization constructor; each key must match the key written in GetObjectData,
            /// and only the fields declared in this class are read here.
            /// </summary>
            public HTTRegisterControllerData(SerializationInfo info, StreamingContext context)
            {
                view = (HDTGridTextBoxObject[][][])info.GetValue("view", typeof(HDTGridTextBoxObject[][][]));
                extraBits = (HDTGridCheckBoxObject[][])info.GetValue("extraBits", typeof(HDTGridCheckBoxObject[][]));
                extraRegisters = (HDTGridTextBoxObject[][][])info.GetValue("extraRegisters", typeof(HDTGridTextBoxObject[][][]));
                busNumber = (int)info.GetValue("busNumber", typeof(int));
                deviceNumber = (int)info.GetValue("deviceNumber", typeof(int));
                functionNumber = (int)info.GetValue("functionNumber", typeof(int));
                devicename = (string)info.GetValue("devicename", typeof(string));
				coresPerNode = (int[])info.GetValue("coresPerNode", typeof(int[]));
            }

            /// <summary>
            /// Writes the same eight keys the deserialization constructor reads back, so renaming
            /// one on either side breaks loading of saved data.
            /// </summary>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("view", view);
                info.AddValue("extraBits", extraBits);
                info.AddValue("extraRegisters", extraRegisters);
                info.AddValue("busNumber", busNumber);
                info.AddValue("deviceNumber", deviceNumber);
                info.AddValue("functionNumber", functionNumber);
                info.AddValue("devicename", devicename);
				info.AddValue("coresPerNode", coresPerNode);
            }

            /// <summary>
            /// Matches on type and then defers to the base comparison; the bus, device, function,
            /// name and array fields of this class play no part in the result.
            /// </summary>
            public override bool Equals(HDTLib.ControllerData cData)
            {
                bool isEquals = false;
                if ((cData is HTTRegisterControllerData))
                {
                    if (base.Equals(cData))
                        isEquals = true;
                }
                return isEquals;
            }
        }

		/// <summary>
		/// The seriallized data for this class
		/// </summary>
		public HTTRegisterControllerData info = null;
        /// <summary>
        /// Holds the strings "148" through "163" inclusive, sixteen entries, built in the
        /// constructor.
        /// </summary>
        private ArrayList subsetList = null;

        /// <summary>
        /// Slots in each node's register row: the control register that takes the flush bit, and
        /// the registers that take the start and stop bits.
        /// </summary>
        private const int controlIndex  = 4;
        private const int startIndex    = 5;
        private const int stopIndex     = 6;
        private int[]     m_coresPerNode;
        /// <summary>
        /// Start and stop use the same bit value but go to different registers (startIndex and
        /// stopIndex), so they do not clash; flushTCB is the bit that ClearTraceControl tests and
        /// StopNow sets.
        /// </summary>
        private ulong stopNow           = 0x80000000;
        private ulong startNow          = 0x80000000;
        private ulong flushTCB          = 0x00001000;

        /// <summary>
        /// Create the HTTriace register controller
        /// </summary>
        public HTTRegisterController():base()
        {
            subsetList = new ArrayList();

            int start = Convert.ToInt32("148");
            int end = Convert.ToInt32("163");

            // The loop bound is inclusive, so both 148 and 163 are added.
            for (int k = start; k <= end; k++)
            {
                subsetList.Add(k.ToString());
            }

            // CreateExtraBits reads m_extraRegisters.Length and indexes its [i][0] rows, so those
            // arrays must exist by the time it runs.
            CreateRegisters();

            // Extra bits exist only in NDA builds; SetRegisterList and the all-node write methods
            // guard their use of m_extraRegisters with the same check.
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.NDA)
            {
                CreateExtraBits();
            }
        }

		/// <summary>
		/// The number of active cpu cores on each node
		/// </summary>
		public int[] CoresPerNode
		{
			// Set only by the ControllerData setter, from saved data.
			get {return m_coresPerNode;}
		}
        
        /// <summary>
        /// Create extra extended bits if the access rights allow for NDA
        /// </summary>
        private void CreateExtraBits()
        {

            // Allocates, for each node, three bit slots and a two-entry register row; the outer
            // [i] entry of m_extraRegisters must already exist.
            for (int i = 0; i < m_extraRegisters.Length; i++)
            {
                m_extraBits[i] = new HDTGridCheckBoxObject[3];
                m_extraRegisters[i][0] = new HDTGridTextBoxObject[2];
            }

            // GetDisableObjects returns two groups per node: group 1 holds a register and one
            // field, and group 0 holds a register and two fields. Each field becomes a checkbox
            // tied to its register and is added as a sub-field of it.
            for (int i = 0; i < Functions.PCB.Platform.Current.Count; i++)
            {
                ArrayList[] temp = HTTraceUtilities.GetDisableObjects(i);
                m_extraRegisters[i][0][1] = new HDTGridTextBoxObject(temp[1][0] as Functions.Registers.Register);
                HDTGridTextBoxObject mcaNbCfg = m_extraRegisters[i][0][1];

                Functions.Registers.RegisterField regField = temp[1][1] as Functions.Registers.RegisterField;

                // When group 1 has no field, bit slot 2 stays null and that register gets no write
                // handler, although its grid object is still created.
                if (regField != null)
                {
                    m_extraBits[i][2] = new HDTGridCheckBoxObject(regField, mcaNbCfg);

                    // After the field is attached, the register's OnRegisterWrite is hooked so
                    // that any write through it reloads the matching grid object; Dispose removes
                    // this hook.
                    mcaNbCfg.AddSubField(m_extraBits[i][2]);

                    (mcaNbCfg.TargetData as Functions.Registers.Register).OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(HTTRegisterController_OnRegisterWrite);
                }

                Functions.Registers.Register register = temp[0][0] as Functions.Registers.Register;
                m_extraRegisters[i][0][0] = new HDTGridTextBoxObject(register);

                HDTGridTextBoxObject nbCfg = m_extraRegisters[i][0][0];

                // Fields 1 and 2 of group 0 become bit slots 0 and 1 of this node, both bound to
                // the register in slot 0.
                m_extraBits[i][0] = new HDTGridCheckBoxObject(temp[0][1] as Functions.Registers.RegisterField, nbCfg);

                m_extraBits[i][1] = new HDTGridCheckBoxObject(temp[0][2] as Functions.Registers.RegisterField, nbCfg);

                nbCfg.AddSubField(m_extraBits[i][0]);

                nbCfg.AddSubField(m_extraBits[i][1]);

                (nbCfg.TargetData as Functions.Registers.Register).OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(HTTRegisterController_OnRegisterWrite);
            }

            // Storing the live arrays in info makes them part of the serialized controller data.
            info.extraBits = m_extraBits;

            info.extraRegisters = m_extraRegisters;
        }
        
        /// <summary>
        /// Initializes the register list to the specified node
        /// </summary>
        /// <param name="htNode">The node to set</param>
        public void SetRegisterList(int htNode)
        {
            // Replaces the list with a single node so that RegisterList-based reads and writes
            // touch only htNode. Each entry is wrapped in a one-element outer array to keep the
            // three-level shape that ClearTraceControl and RegisterDirty index into.
            m_arrayListRegisters.Clear();

            HDTGridTextBoxObject[][][] temp = new HDTGridTextBoxObject[1][][];

            temp[0] = m_registers[htNode];

            m_arrayListRegisters.Add(temp);

            // In NDA builds the node's extra registers become a second entry, so they are read and
            // written together with the main ones.
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.NDA)
            {
                HDTGridTextBoxObject[][][] temp1 = new HDTGridTextBoxObject[1][][];
                temp1[0] = m_extraRegisters[htNode];
                m_arrayListRegisters.Add(temp1);
            }
        }

        /// <summary>
        /// Write only registers which have been changed.  The trace control register
        /// is handled in a special manner because it implements a bit which either
        /// stop or starts the trace mechanism
        /// </summary>
        public void WriteChanges(int tapNode, bool resetControl)
        {
            // Here only dirty control registers in the current RegisterList get the flush-first
            // treatment.
            if (resetControl)
                ClearTraceControl(false, RegisterList);

            WriteChanges(tapNode);
        }

        /// <summary>
        /// Write all registers.  The trace control register
        /// is handled in a special manner because it implements a bit which either
        /// stop or starts the trace mechanism
        /// </summary>
        public void WriteAll(int tapNode, bool resetControl)
        {
            // Every control register in RegisterList is considered, dirty or not, because all
            // values will be written.
            if (resetControl)
                ClearTraceControl(true, RegisterList);

            WriteAll(tapNode);
        }

        /// <summary>
        /// Write only registers which have been changed to All Nodes
        /// </summary>
        public void WriteChangesToAllNodesCores(int tapNode, int htNode, bool resetControl)
        {

            // Unlike SetRegisterList, this list holds the full per-node arrays, so the helpers see
            // every node at once.
            ArrayList regList = new ArrayList();
            regList.Add(m_registers);

            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.NDA)
                regList.Add(m_extraRegisters);

            // Runs only when resetControl is set, with writeAll forcing every control register
            // on all nodes to be handled.
            if (resetControl)
                ClearTraceControl(true, regList);

            // The CPU mask for tapNode is stored in the static PCIRegister field that the
            // following register accesses use.
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);
            HDTGridObject.WriteChangesToAllNodesCores(regList, htNode, 0);
        }

        /// <summary>
        /// Write all registers to all activated cores on all nodes
        /// </summary>
        public void WriteToAllNodesCores(int tapNode, int htNode, bool resetControl)
        {
            // The mask is set first, so ClearTraceControl's reads and writes also go through
            // tapNode's CPUs.
            PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);

            ArrayList registerList = new ArrayList();
            registerList.Add(m_registers);

            // Only the main registers are flushed first; the extra registers follow in a second
            // write, using the same list object cleared and refilled.
            if (resetControl)
                ClearTraceControl(true, registerList);
            HDTGridObject.WriteToAllNodesCores(registerList, htNode, 0);

            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.NDA)
            {
                registerList.Clear();
                registerList.Add(m_extraRegisters);
                HDTGridObject.WriteToAllNodesCores(registerList, htNode, 0);
            }
        }

        /// <summary>
        /// Clear the Cycle masks from the register so the changes may be committed
        /// </summary>
        /// <param name="writeAll">Indicates whether all the values should be cleared or only the changed ones</param>
        /// <param name="regList">The registerList containing the HTMonitor register</param>
        private void ClearTraceControl(bool writeAll, ArrayList regList)
        {
            // Walks every array in the list and each entry of its first dimension, looking only at
            // register row [0] of each; a null list or a null array is skipped.
            if (regList != null)
            {
                foreach (HDTGridObject[][][] arrayReg in regList)
                {
                    if (arrayReg != null)
                    {
                        for (int regView = 0; regView < arrayReg.Length; regView++)
                        {
                            foreach (object oHDTReg in arrayReg[regView][0])
                            {
                                if (oHDTReg is HDTGridTextBoxObject)
                                {
                                    HDTGridTextBoxObject hdtReg = oHDTReg as HDTGridTextBoxObject;
                                    // Control registers are found by name, so any register
                                    // carrying that name on any node is handled.
                                    if (hdtReg.Name == HTTraceUtilities.CTRL_REG_NAME)
                                    {
                                        if (writeAll || (hdtReg.DataState == VALUE_STATUS.DIRTY))
                                        {
                                            ulong ctrlVal = 0;

                                            // A register never read yet has no value to test, so
                                            // it is read from the target first.
                                            if (hdtReg.DataState == VALUE_STATUS.INITIAL)
                                                hdtReg.ReadTarget();

                                            ctrlVal = Convert.ToUInt64(hdtReg.Data, 16);

                                            // When the flush bit is clear, the pending value is
                                            // saved, 0 is written to the target and read back, and
                                            // the saved value is restored into Data so the later
                                            // write still sends it. For example, Data "00000010"
                                            // produces a write of 0 now and of 00000010 later,
                                            // while "00001010" has the bit set and nothing is
                                            // written here.
                                            if ((ctrlVal & flushTCB) == 0)
                                            {
                                                // Flush first
                                                string startCtrlVal = hdtReg.Data;
                                                hdtReg.Data = "0";
                                                hdtReg.WriteReadTarget();
                                                hdtReg.Data = startCtrlVal;
                                            }                                            
                                        }
                                    }
                                }
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Calculates the temporary base pointers into the TCB data buffer read memory of each node / core
        /// </summary>
        public void SetPointersToBase(int tapNode, int htNode)
        {
            int nodeStart;
            int nodeEnd;
            ulong addrPtr = 0;
            ulong addrLimit = 0;
            ulong baseLimit = 0;
            ulong baseCtrl = 0;
            int found = 0;

            // A negative htNode does nothing. An htNode equal to the platform node count means
            // every node from 0 to count-1, and any other value means that node only.
            if (htNode >= 0)
            {
                // Apply to a given node, or all
                if (htNode == Functions.PCB.Platform.Current.Count)
                {
                    nodeStart = 0;
                    nodeEnd = htNode;
                }
                else
                {
                    nodeStart = htNode;
                    nodeEnd = nodeStart + 1;
                }

                for (int i = nodeStart; i < nodeEnd; i++)
                {
                    // found is reset per node, so matches on one node never count toward the next.
                    found = 0;

                    // Only registers with non-empty Data are considered. The base-limit value
                    // keeps its low 16 bits (e.g. "0012ABCD" gives 0xABCD), and the control value
                    // is taken whole.
                    foreach (HDTGridTextBoxObject hdtReg in m_registers[i][0])
                    {
                        if (hdtReg.Data != "")
                        {
                            if (hdtReg.Name == HTTraceUtilities.BASELIMIT_REG_NAME)
                            {
                                baseLimit = Convert.ToUInt64(hdtReg.Data, 16) & 0xFFFF;
                                found++;
                            }
                            else if (hdtReg.Name == HTTraceUtilities.CTRL_REG_NAME)
                            {
                                found++;
                                baseCtrl = Convert.ToUInt64(hdtReg.Data, 16);
                            }
                        }
                    }

                    // if both control and base address are available then
                    // calculate og update for all nodes
                    if (found == 2)
                    {
                        // When both values were found (found is 2 when each name occurs once with
                        // data), the pointers are derived from them. Otherwise the other overload
                        // works them out from the target through tapNode and device
                        // FIRST_HT_DEVICE + i.
                        HTTraceUtilities.SetAddressPointerToBase(baseLimit, baseCtrl,
                                                                    ref addrPtr,
                                                                    ref addrLimit);
                    }
                    else
                    {
                        // Update Local TCB Base adderss and determine TCB size for each node
                        HTTraceUtilities.SetAddressPointerToBase(tapNode, HTTraceUtilities.FIRST_HT_DEVICE + i,
                                                                    ref addrPtr,
                                                                    ref addrLimit);
                    }

                    // Set the value into the registers
                    SetPtrData(i, addrPtr, addrLimit, m_registers);
                }
            }
        }

        /// <summary>
        /// Sets the specified control and address pointer values on the node
        /// </summary>
        private void SetPtrData(int htNode, ulong ctrlVal, ulong addrVal, HDTGridTextBoxObject[][][] reg)
        {
            // The first value goes into the register named as the control register and the second
            // into the address pointer register. Each is cut to 32 bits and stored as eight hex
            // digits, e.g. 0x1000000FF becomes "000000FF"; only Data changes, and nothing is
            // written to the target.
            foreach (HDTGridTextBoxObject hdtReg in reg[htNode][0])
            {
                if (hdtReg.Name == HTTraceUtilities.CTRL_REG_NAME)
                {
                    uint val = (uint)ctrlVal;
                    hdtReg.Data = val.ToString("X8");
                }
                else if (hdtReg.Name == HTTraceUtilities.ADDRPTR_REG_NAME)
                {
                    uint val = (uint)addrVal;
                    hdtReg.Data = val.ToString("X8");
                }
            }
        }

        /// <summary>
        /// Start the trace on the specified nodes
        /// </summary>
        public void StartNow(int tapNode, int htNode)
        {
            // Sets the start bit in the register at startIndex on the chosen nodes and writes it.
            ApplyTraceBit(tapNode, htNode, startIndex, startNow);
        }

        /// <summary>
        /// Stop the trace on the specified nodes
        /// </summary>
        public void StopNow(int tapNode, int htNode)
        {
            // The stop bit goes out first, then the flush bit in the control register, each in its
            // own write pass over the nodes.
            ApplyTraceBit(tapNode, htNode, stopIndex, stopNow);
            ApplyTraceBit(tapNode, htNode, controlIndex, flushTCB);
        }

        /// <summary>
        /// Provide the ability to the bit to the specified node
        /// </summary>
        /// <param name="tapNode">The tap node used to access the registers</param>
        /// <param name="htNode">The ht node to apply the bit to</param>
        private void ApplyTraceBit(int tapNode, int htNode, int registerIndex, ulong registerValue)
        {
            ulong trData = 0;
            int nodeStart;
            int nodeEnd;

            // Uses the same node selection as SetPointersToBase: the platform node count means all
            // nodes, and any other value means that single node.
            if (htNode == Functions.PCB.Platform.Current.Count)
            {
                nodeStart = 0;
                nodeEnd = htNode;
            }
            else
            {
                nodeStart = htNode;
                nodeEnd = nodeStart + 1;
            }

            Functions.Registers.PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(tapNode, 0);

            HDTGridTextBoxObject reg;
            for (int i = nodeStart; i < nodeEnd; i++)
            {
                trData = 0;
                reg = m_registers[i][0][registerIndex];

                // An empty value is read from the target first, so the bit is ORed into the
                // current hardware value.
                if (reg.Data == "")
                    reg.ReadTarget();

                trData = Convert.ToUInt64(reg.Data, 16);
                // Other bits are kept; e.g. "00000010" OR 0x80000000 gives "80000010". X8 pads the
                // result to at least eight digits.
                trData |= registerValue;
                reg.Data = String.Format("{0:X8}", trData);
            }

            // All values are prepared before any write, so the nodes are then written back to back
            // in a second loop.
            for (int i = nodeStart; i < nodeEnd; i++)
                m_registers[i][0][registerIndex].WriteReadTarget();
        }

        /// <summary>
        /// Get the Address and Pointer pointers that are associated with the current HT Node
        /// </summary>
        public void GetAddrPtrObjects(ref HDTGridTextBoxObject addrObject, ref HDTGridTextBoxObject ctrlObject, int node)
        {
            // An out-of-range node leaves both refs unchanged; if a name occurs more than once,
            // the last match wins.
            if ((node >= 0) && (node < m_registers.Length))
            {
                foreach (HDTGridTextBoxObject hdtReg in m_registers[node][0])
                {
                    if (hdtReg.Name == HTTraceUtilities.ADDRPTR_REG_NAME)
                    {
                        addrObject = hdtReg;
                    }
                    else if (hdtReg.Name == HTTraceUtilities.CTRL_REG_NAME)
                    {
                        ctrlObject = hdtReg;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of dirty registers on the selected node
        /// </summary>
        public int RegisterDirty(int htNode)
        {
            int dirtyCount = 0;

            // Counts only the node's main registers, not its extra registers; an out-of-range node
            // gives 0.
            if (htNode >= 0 && htNode < Functions.PCB.Platform.Current.Count)
            {
                foreach (HDTGridTextBoxObject regView in m_registers[htNode][0])
                {
                    if (regView != null)
                        if (regView.DataState == VALUE_STATUS.DIRTY)
                        { dirtyCount++; }
                }
            }

            return dirtyCount;
        }

        /// <summary>
        /// Handles the OnRegisterWrite events for the stored registers
        /// </summary>
        private void HTTRegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            // Searches every node's extra-register row for the grid object bound to the written
            // Register and reloads it, so the display follows writes made through any path.
            for (int i = 0; i < m_extraRegisters.Length; i++)
            {
                if (m_extraRegisters[i] != null)
                {
                    for (int j = 0; j < m_extraRegisters[i][0].Length; j++)
                    {
                        if (m_extraRegisters[i][0][j].TargetData != null && sender == m_extraRegisters[i][0][j].TargetData)
                        {
                            m_extraRegisters[i][0][j].ReloadData();
                        }
                    }
                }
            }
        }

        #region IHDTController implementation
        /// <summary>
        /// Assigning data of any other type is ignored.
        /// </summary>
        public override HDTLib.ControllerData ControllerData
		{
			get {return info;}
			set 
			{
				if(value is LANLETRA.HDT.Features.PCIDeviceSearch.HTTRegisterController.HTTRegisterControllerData)
				{
					info = value as LANLETRA.HDT.Features.PCIDeviceSearch.HTTRegisterController.HTTRegisterControllerData;

				// Because the getter returns info, which was just assigned, the data is compared
				// with itself. The outcome therefore rests on whether the current m_registers
				// match the saved view in node count, row lengths and names. Outside reader mode
				// and on a match, only Data values are copied into the existing objects node by
				// node, so their event hooks stay in place.
				if(!m_readerMode && ControllerDataEquals(info, ControllerData as LANLETRA.HDT.Features.PCIDeviceSearch.HTTRegisterController.HTTRegisterControllerData))
				{
					m_readerMode = false;
					//Same as before, no need to rebuild
					for(int m=0; m< info.view.Length; m++)
					{
						for(int n=0; n< info.view[m][0].Length; n++)
						{
							// Controller only updates the Update value and not Display
							m_registers[m][0][n].Data = info.view[m][0][n].Data;
						}

						// Extra registers and bits are copied only when the saved data has them,
						// and the live arrays must then have the same shape.
						if(info.extraRegisters != null)
						{
							for(int n=0; n< info.extraRegisters[m][0].Length; n++)
							{
								// Controller only updates the Update value and not Display
								m_extraRegisters[m][0][n].Data = info.extraRegisters[m][0][n].Data;
							}
						}

						if(info.extraBits != null)
						{
							for(int n=0; n< info.extraBits[m].Length; n++)
							{
								// Controller only updates the Update value and not Display
								m_extraBits[m][n].Data = info.extraBits[m][n].Data;
							}
						}
					}
				}
				else
				{
					// Clear the old configuration
					Dispose();
					// On a mismatch or in reader mode, the old extra registers' write handlers are
					// detached first. The saved arrays then replace the live ones, and reader mode
					// stays on.
					m_readerMode = true;
					m_registers = info.view;
					m_extraRegisters = info.extraRegisters;
					m_extraBits = info.extraBits;
				}
					// Runs in both cases: the register list is rebuilt with all nodes' main and
					// extra arrays, and info is pointed back at the live arrays so later saves
					// serialize them.
					m_coresPerNode = info.coresPerNode;

					m_arrayListRegisters.Clear();
					m_arrayListRegisters.Add(m_registers);
					m_arrayListRegisters.Add(m_extraRegisters);

					// Reassign values after we have build them
					info.view = m_registers;
					info.extraRegisters = m_extraRegisters;
					info.extraBits = m_extraBits;
				}
			}
		}

		private bool ControllerDataEquals(LANLETRA.HDT.Features.PCIDeviceSearch.HTTRegisterController.HTTRegisterControllerData info, LANLETRA.HDT.Features.PCIDeviceSearch.HTTRegisterController.HTTRegisterControllerData data)
		{
			bool isEquals = false;

			try
			{
				// Requires equality and a matching node count, then compares row counts, row
				// lengths and register names position by position; any exception, such as one from
				// a null array, yields false.
				if(info.Equals(data) && m_registers.Length == data.view.Length)
				{
					isEquals = true;

					for(int i=0; i < m_registers.Length && isEquals != false;i++)
					{
						for(int j = 0; j < m_registers[i].Length && isEquals != false;j++)
						{
							if(m_registers[i][j].Length == data.view[i][j].Length)
							{
								for(int k=0; k< m_registers[i][j].Length; k ++)
								{
									if(m_registers[i][j][k].Name.Equals(data.view[i][j][k].Name) == false)
										isEquals = false;
								}
							}
							else
								isEquals = false;				
						}
					}
				}
			}
			catch
			{
				isEquals = false;
			}

			return isEquals;
		}
		#endregion

		#region IDisposable Members

        public new void Dispose()
		{
		    // Hides the base Dispose rather than overriding it, and detaches this class's handler
		    // only from registers in m_extraRegisters. Removing a newly built delegate works
		    // because delegates for the same method and target compare equal.
		    if (m_extraRegisters != null)
		    {
			    for(int i=0; i < m_extraRegisters.Length; i++)
			    {
				    if(m_extraRegisters[i][0] != null)
				    {
					    for(int j = 0; j < m_extraRegisters[i][0].Length; j++)
					    {
						    if(m_extraRegisters[i][0][j].TargetData != null)
						    {
							    (m_extraRegisters[i][0][j].TargetData as Register).OnRegisterWrite -= new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(this.HTTRegisterController_OnRegisterWrite);
						    }
					    }
				    }
			    }
		    }
		}

		#endregion
	}
}
