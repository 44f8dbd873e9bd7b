/*
 * Reads and writes one IO port on a target CPU through JTagLib's HDT_Read and HDT_Write. Each
 * instance fixes its CPU mask at construction from the IO Access Node property, while the port
 * address and access size can be set later. ReadTarget, WriteTarget and WriteReadTarget first
 * check DBRDY and then call the virtual ReadPort or WritePort, which move Value to or from the
 * target. The outcome is reported through the returned bool, DataState and WarningCode.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.IOAccess
{
    /// <summary>
    /// Summary description for IOPort.
    /// </summary>
    /// 
    public class IOPort : ITargetValue
    {

        #region local variables
        /// <summary>
        /// All ones until a read succeeds.
        /// </summary>
        protected ulong m_portValue = 0xffffffffffffffff;
        /// <summary>
        /// Passed as the IO address on every HDT read and write. It stays 0 until a constructor or
        /// PortAddress sets it.
        /// </summary>
        protected ulong m_portAddress = 0;
        /// <summary>
        /// INITIAL after construction, REFRESHED after a successful read and WRITTEN after a
        /// successful write. A failed access leaves it unchanged.
        /// </summary>
        protected VALUE_STATUS m_dataState;

        /// <summary>
        /// Flags are ORed in during an access. IsValidAccess resets it to ACCESS_OK at the start of
        /// each check, so it only reflects the latest access.
        /// </summary>
        protected REG_WARNING_CODE m_warningCode = REG_WARNING_CODE.ACCESS_OK;

        /// <summary>
        /// Sent to HDT calls as the size after a byte cast. StrValue also uses it as a bit count to
        /// choose the digit count.
        /// </summary>
        private int m_valueSize;
        /// <summary>
        /// Taken when the object is built, from the IO Access Node property. Later changes to that
        /// property do not affect this instance.
        /// </summary>
        private ulong m_cpuMask;

        #endregion local variables

        #region Constructors

        /// <summary>
        /// Leaves the address and size at 0 until PortAddress and AccessSize are set.
        /// </summary>
        public IOPort()
        {
            DataState = VALUE_STATUS.INITIAL;
            m_cpuMask = CPUMask;
        }

        public IOPort(ulong portAddress, int accessSize)
        {
            m_valueSize = accessSize;
            m_portAddress = portAddress;
            DataState = VALUE_STATUS.INITIAL;
            m_cpuMask = CPUMask;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Write-only. A new value is used by the next access, but the CPU mask stays the one taken
        /// at construction.
        /// </summary>
        public ulong PortAddress
        {
            set { m_portAddress = value; }
        }
        public int AccessSize
        {
            set { m_valueSize = value; }
        }
        /// <summary>
        /// Each get reads the property page and asks JTagLib for the mask of that node. Only the
        /// constructors call it.
        /// </summary>
        private ulong CPUMask
        {
            get
            {
                int currentNode = Functions.HDTProperties.PropertyPage.GetInt("General", "IO Access Node");
                return (JTagLib.Current.GetCpuMask(currentNode, 0));
            }
        }
        #endregion Properties

        #region ITargetValue Members

        /// <summary>
        /// Access needs DBRDY asserted on the chosen CPU. Otherwise DBRDY_LOW is recorded and
        /// nothing is accessed.
        /// </summary>
        private bool IsValidAccess()
        {
            m_warningCode = REG_WARNING_CODE.ACCESS_OK;

            if (!JTagLib.Current.GetDBRdyAsserted(m_cpuMask))
            {
                m_warningCode |= REG_WARNING_CODE.DBRDY_LOW;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Exceptions from HDT_Read are caught here, so ACCESS_ERROR is set and false is returned.
        /// If the read throws, Value and DataState keep their old contents.
        /// </summary>
        protected virtual bool ReadPort()
        {
            try
            {
                // use HDT Read IO Port
                Value = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, m_portAddress, (byte)m_valueSize);
                DataState = VALUE_STATUS.REFRESHED;
            }
            catch (Exception portReadExcep)
            {
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                Logger.log.Error(portReadExcep.Message.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the current Value, so Value or StrValue must be set first.
        /// </summary>
        protected virtual bool WritePort()
        {
            try
            {
                // use HDT Write IO Port
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, m_portAddress, (byte)m_valueSize, Value);
                DataState = VALUE_STATUS.WRITTEN;
            }
            catch (Exception portWriteExcep)
            {
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                Logger.log.Error(portWriteExcep.Message.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false without touching the target when DBRDY is low. Otherwise it returns the
        /// result of ReadPort.
        /// </summary>
        public bool ReadTarget()
        {
            bool bRet = false;

            if (IsValidAccess())
            {
                try
                {
                    bRet = ReadPort();
                }
                catch (Exception e)
                {
                    Logger.log.Error(e.Message.ToString());
                    return bRet;
                }
            }
            return bRet;
        }

        public bool WriteTarget()
        {
            bool bRet = false;

            if (IsValidAccess())
            {
                try
                {
                    bRet = WritePort();
                }
                catch (Exception e)
                {
                    Logger.log.Error(e.Message.ToString());
                    return bRet;
                }
            }
            return bRet;
        }

        /// <summary>
        /// The write result is overwritten, so the return value shows only whether the read worked.
        /// </summary>
        public bool WriteReadTarget()
        {
            bool bRet = false;

            if (IsValidAccess())
            {
                try
                {
                    bRet = WriteTarget();
                    bRet = ReadTarget();
                }
                catch (Exception e)
                {
                    Logger.log.Error(e.Message.ToString());
                    return bRet;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Returns whatever access size was given. StrValue treats it as a bit count when it works
        /// out the number of hex digits, e.g. 32 gives 8 digits.
        /// </summary>
        public int ValueSizeInBits
        {
            get
            {
                return m_valueSize;
            }
        }
        public string StrValue
        {
            get
            {
                // Rounds the bit size up to whole hex digits. For example, 8 bits gives (8+3)/4 =
                // 2 and "{0:X2}", and 12 bits gives 3 digits.
                string formatstr = "{0:X" + ((this.ValueSizeInBits + 3) / 4).ToString() + "}";
                return string.Format(formatstr, Value);
            }
            set
            {
                // Throws FormatException on text that is not hex.
                Value = Convert.ToUInt64(value, 16);
            }
        }
        public ulong Value
        {
            get
            {
                return m_portValue;
            }
            set
            {
                m_portValue = value;
            }
        }
        /// <summary>
        /// Always READWRITE for IO ports.
        /// </summary>
        public ACCESS_RIGHT AccessRight
        {
            get
            {
                return ACCESS_RIGHT.READWRITE;
            }
        }

        public virtual VALUE_STATUS DataState
        {
            get
            {
                return m_dataState;
            }
            set
            {
                m_dataState = value;
            }
        }
        /// <summary>
        /// Built from StrValue, so the name changes whenever Value changes.
        /// </summary>
        public string Name
        {
            get
            {
                return "IOPort(" + StrValue + ")";
            }
        }

        public REG_WARNING_CODE WarningCode
        {
            get
            {
                return m_warningCode;
            }
        }
        #endregion ITargetValue Members
    }
}
