using System;
using System.Collections;

using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Registers
{
    #region CompoundRegister
    /// <summary>
    /// An 16-bit / 32-bit / 64-bit / 128-bit logical representation of several 
    /// connected registers.  all of them are executed so read/write will 
    /// return deterministic values.
    /// </summary>
    [Serializable()]
    public class CompoundRegister : Register
    {
        private Register[] connectedRegs;
        private MISC_FUNCTION misc_func = MISC_FUNCTION.INVALID;

        public CompoundRegister(CompoundRegisterData regData, Register[] connectedRegs, ulong cpuMask)
            :base(regData, cpuMask)
        {
            // remembers all connected registers
            this.connectedRegs = connectedRegs;

            // get the MiscFunction from the DB and set it.
            if (regData.MiscFunction >= 11)
            {
                // MiscFunction must be below 11 to be cast to MISC_FUNCTION. Larger values stop
                // the construction.
                Console.WriteLine("Invalid Value in DB for ConnectedRegs: MiscFunction");
                throw new ApplicationException("Invalid Value in DB for ConnectedRegs: MiscFunction");  
            }
            else
                misc_func = (MISC_FUNCTION)regData.MiscFunction;
        }

        #region Read / Write

        /// <summary>
        /// WriteAccess the 16 bit / 32 bit / 64 bit value to connected registers
        /// they are updated in the order defined by correct reg implementation.
        /// Normally the un-order them might cause some reg writing be
        ///	ignored as the registers physically will interact with each other.
        /// Once the register has been written it assign the register new  value
        /// and set the register status.
        /// </summary>
        /// <returns> True if all updates were successful, otherwise False</returns>
        public override bool ExecuteWrite()
        {
            bool status = true;
            for (int i = 0; i < connectedRegs.Length; i++)
            {
                // Every connected register gets the full compound value, in array order. That
                // order is the write order on the target.
                connectedRegs[i].Value = this.Value;
                // A failure from any connected write makes this method return false.
                if (connectedRegs[i].ExecuteWrite() == false)
                {
                    status = false;
                }
            }
            // This runs after all connected writes, so the misc function sees the values just
            // written.
            if (misc_func >= 0)    // some read/write involves misc_func
            {
                JTagLib.Current.HDT_Misc(m_cpuMask, misc_func);
            }

            // update our status
            if (status)
            {
                m_regStatus = VALUE_STATUS.WRITTEN;
            }

            return status;
        }
        #endregion

        public override string GetPerlCodeWrite(string hexString)
        {
            string perlcode = "";
            hexString = hexString.PadLeft(16, '0');
            perlcode += "# Begin writing compound register " + Name + Environment.NewLine;

            for (int i = 0; i < connectedRegs.Length; i++)
            {
                if (connectedRegs[i] != null)
                {
                    perlcode += connectedRegs[i].GetPerlCodeWrite(hexString) + Environment.NewLine;
                }
            }

            if (misc_func >= 0)    // some read/write involves misc_func
            {
                // The generated script uses the same order as ExecuteWrite: connected writes
                // first, then the misc command.
                perlcode += "$retStatus = hdtPerl::execute_hdt_command32 (0xF, 0, " + (int)misc_func + ", 0);" + Environment.NewLine;
            }
            perlcode += "# End writing compound register " + Name + Environment.NewLine;
            return perlcode;
        }
    }
    #endregion

    #region CombinationRegister
    /// <summary>
    /// A variable width register: it's size will be the accumulative sizes of the
    /// individual registers comprising it.
    /// </summary>
    [Serializable()]
    internal class CombinationRegister : Register
    {
        private Register[] comboRegs;
        private int m_batchElementCount = 0;

        public CombinationRegister(CombinationRegisterData regData, ArrayList comboRegisters, ulong cpuMask)
            : base(regData, cpuMask)
        {
            // remembers all combination registers
            comboRegs = new Register[comboRegisters.Count];
            for (int i = 0; i < comboRegisters.Count; i++)
            {
                comboRegs[i] = comboRegisters[i] as Register;
                // Each part's count is added up, but BatchElementCount below returns
                // comboRegs.Length and does not use this total.
                m_batchElementCount += comboRegs[i].BatchElementCount;
            }
        }

        #region Read / Write
        /// <summary>
        /// Read each register in reverse order.
        /// Wrong for some registers (i.e. ESP).
        /// </summary>
        /// <returns></returns>
        public override bool ExecuteRead()
        {
            // Every part is read even if one fails. The status becomes REFRESHED even when the
            // method returns false.
            bool status = true;
            // read the registers in reverse order, to make sure no-one is preventing access 
            // to it (i.e. ESP and ESI)
            for (int reg = comboRegs.Length - 1; reg >= 0; reg--)
            {
                if (comboRegs[reg].ExecuteRead() == false)
                {
                    status = false;
                }
            }
            // update our status
            m_regStatus = VALUE_STATUS.REFRESHED;
            return status;
        }

        /// <summary>
        /// Aggregate other register's ExecutePost.
        /// </summary>
        /// <returns></returns>
        public override bool ExecuteWrite()
        {
            bool status = true;
            // write the registers in the reverse order, to make sure no-one is preventing access 
            // to it (i.e. ESP and ESI)
            for (int reg = comboRegs.Length - 1; reg >= 0; reg--)
            {
                if (comboRegs[reg].ExecuteWrite() == false)
                {
                    status = false;
                }
            }
            // update our status
            m_regStatus = VALUE_STATUS.WRITTEN;
            return status;
        }
        #endregion

        /// <summary>
        /// Elements come out in array order, one for each part, so SetBatchElements expects the
        /// same order back.
        /// </summary>
        public override ArrayList GetBatchElements(byte operationType)
        {
            ArrayList retValue = new ArrayList();
            foreach (Register reg in comboRegs)
            {
                retValue.Add(reg.GetBatchElement(operationType));
            }
            return retValue;
        }

        public override void SetBatchElements(ArrayList be)
        {
            m_regStatus = VALUE_STATUS.REFRESHED;
            // A list of the wrong length logs an error and changes no part, but the status above
            // is already REFRESHED.
            if (be.Count == comboRegs.Length)
            {
                for (int i = 0; i < comboRegs.Length; i++)
                {
                    comboRegs[i].SetBatchElements(be.GetRange(i, 1));
                }
            }
            else
            {
                Logger.log.Error("Attempting to write batch elements not equal to # of regs");
            }
        }

        public override int BatchElementCount
        {
            get { return comboRegs.Length; }
        }

        public override VALUE_STATUS DataState
        {
            get
            {
                return m_regStatus;
            }
        }

        /// <summary>
        /// Register specific methods
        /// </summary>
        public override string GetPerlCodeRefresh()
        {
            string perlcode = "";
            for (int reg = comboRegs.Length - 1; reg >= 0; reg--)
            {
                perlcode += comboRegs[reg].GetPerlCodeRefresh() + Environment.NewLine;
            }
            return perlcode;
        }

        public override string GetPerlCodeWrite(string hexString)
        {
            string perlcode = "";
            // Part widths are counted in whole hex digits, so every part size must be a multiple
            // of 4.
            hexString = hexString.PadLeft(ValueSizeInBits / 4, '0');
            int counter = 0;
            try
            {
                for (int reg = comboRegs.Length - 1; reg >= 0; reg--)
                {
                    // The last part takes the leading hex digits. Example: parts of 32 and 32 bits
                    // with "AAAABBBBCCCCDDDD" give the last part AAAABBBB and the first part
                    // CCCCDDDD.
                    string inhex = hexString.Substring(counter, comboRegs[reg].ValueSizeInBits / 4);
                    perlcode += comboRegs[reg].GetPerlCodeWrite(inhex) + Environment.NewLine;
                    counter += comboRegs[reg].ValueSizeInBits / 4;
                }
            }
            catch
            {
                // A hex string that is too short makes Substring throw, and then no script is
                // produced at all.
                return "";
            }
            return perlcode;
        }

        /// <summary>
        /// Access internal bits of individual registers
        /// </summary>
        /// <param name="startBit"></param>
        /// <param name="endBit"></param>
        /// <returns></returns>
        public override ulong GetBitsValue(int startBit, int endBit)
        {
            int outShiftAmount = 0;
            ulong retValue = 0;
            // Bit 0 is in the last part, so the loop goes from the end. Example: parts of 32 and
            // 32 bits with bits 28 to 35 take bits 28 to 31 of the last part and add bits 0 to 3
            // of the first part shifted left by 4.
            for (int reg = comboRegs.Length - 1; reg >= 0; reg--)
            {
                if (endBit < comboRegs[reg].ValueSizeInBits)
                {
                    // The parts are combined with + and not |. This works because the shifted
                    // pieces never overlap.
                    retValue += comboRegs[reg].GetBitsValue(startBit, endBit) << outShiftAmount;
                    return retValue;
                }
                endBit -= comboRegs[reg].ValueSizeInBits;
                if (startBit < comboRegs[reg].ValueSizeInBits)
                {
                    retValue += comboRegs[reg].GetBitsValue(startBit, comboRegs[reg].ValueSizeInBits - 1) << outShiftAmount;
                    outShiftAmount += comboRegs[reg].ValueSizeInBits - startBit;
                    startBit = 0;
                }
                else
                {
                    startBit -= comboRegs[reg].ValueSizeInBits;
                }
            }
            Logger.log.Error("Unable to access the bits in the ComboRegs");
            return 0;
        }

        public override ulong SetBitsValue(int startBit, int endBit, ulong bitsValue)
        {
            int outShiftAmount = 0;
            // The combo is marked DIRTY before any checks, even when the bit range does not fit
            // any part.
            m_regStatus = VALUE_STATUS.DIRTY;
            for (int reg = comboRegs.Length - 1; reg >= 0; reg--)
            {
                if (endBit < comboRegs[reg].ValueSizeInBits)
                {
                    // bitsValue is shifted down by the bits that lower parts already took, so each
                    // part gets its own slice.
                    return comboRegs[reg].SetBitsValue(startBit, endBit, bitsValue >> outShiftAmount);
                }
                endBit -= comboRegs[reg].ValueSizeInBits;
                if (startBit < comboRegs[reg].ValueSizeInBits)
                {

                    comboRegs[reg].SetBitsValue(startBit, comboRegs[reg].ValueSizeInBits - 1, bitsValue >> outShiftAmount);
                    outShiftAmount += comboRegs[reg].ValueSizeInBits - startBit;
                    startBit = 0;
                }
                else
                {
                    startBit -= comboRegs[reg].ValueSizeInBits;
                }
            }
            Logger.log.Error("Unable to access the bits in the ComboRegs");
            return 0;
        }

        /// <summary>
        /// Concat all of the individual registers together.
        /// </summary>
        public override ulong Value
        {
            get
            {
                string strVal = this.StrValue;
                // Only the low 16 hex digits, which is 64 bits, fit into a ulong. Higher bits are
                // dropped.
                if (strVal.Length > 16)
                {
                    strVal = strVal.Substring(strVal.Length - 16);
                }

                return Convert.ToUInt64(strVal, 16);
            }
            set
            {
                // The value is written to the parts through StrValue, so it is padded to the full
                // width and split into hex digits for each part.
                StrValue = value.ToString("X");
            }
        }

        public override string StrValue
        {
            get
            {
                string strVal = "";
                foreach (Register reg in comboRegs)
                {
                    // The first part forms the highest digits of the result, which matches how
                    // StrValue is split in the setter.
                    strVal += String.Format("{0:X" + reg.ValueSizeInBits / 4 + "}", reg.Value);
                }
                return strVal;
            }
            set
            {
                // A value with more digits than the combo width is not cut. The Substring calls
                // then give each part the leading digits, and the trailing digits are dropped.
                string wantedStrVal = value.PadLeft(ValueSizeInBits / 4, '0');
                int index = 0;
                foreach (Register reg in comboRegs)
                {
                    reg.StrValue = wantedStrVal.Substring(index, reg.ValueSizeInBits / 4);
                    index += reg.ValueSizeInBits / 4;
                }
                m_regStatus = VALUE_STATUS.DIRTY;
            }
        }

    }
    #endregion
}
