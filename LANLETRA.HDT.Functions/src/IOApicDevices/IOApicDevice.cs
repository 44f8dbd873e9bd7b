/*
 * Holds a device name and base address, fixed at construction and exposed through read-only
 * properties.
 */
using System;
using System.Xml.Serialization;

namespace LANLETRA.HDT.Functions.IOApicDevices
{
    /// <summary>
    /// Summary description for IOApicDevice.
    /// </summary>
    [Serializable]
    public class IOApicDevice
    {
        #region Local Variables

        private string m_deviceName;
        private ulong m_baseAddress;

        #endregion Local Variables

        #region Public Constructors
        /// <summary>
        /// Stores both values unchanged with no checks; the class is marked Serializable, so both
        /// fields take part in its serialization.
        /// </summary>
        public IOApicDevice(string deviceName, ulong baseAddress)
        {
            m_deviceName = deviceName;
            m_baseAddress = baseAddress;
        }

        #endregion Public Constructors

        #region Local Properties
        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }
        public ulong BaseAddress
        {
            get
            {
                return m_baseAddress;
            }
        }
        #endregion Local Properties
    }
}
