/*
 * Holds one port access that is never changed after construction and can be serialized: the
 * address, the value as text, the access size and an operation tag, which the controller sets to
 * "R" or "W".
 */
namespace LANLETRA.HDT.Features.IOAccessFeature
{
    using System;

    using LANLETRA.HDT.Functions.IOAccess;

    [Serializable]
    public class IOPortData
    {
        private ulong m_portAddress = 0;
        private string m_portValue;
        /// <summary>
        /// Holds the accessSize given by the controller and is exposed as AccessSize.
        /// </summary>
        private int m_valueSize;
        private string m_operation;

        public IOPortData(ulong portAddress, string portValue, int valueSize, string portOperation)
        {
            this.m_portAddress = portAddress;
            this.m_portValue = portValue;
            this.m_valueSize = valueSize;
            this.m_operation = portOperation;
        }

        public ulong PortAddress
        {
            get { return this.m_portAddress; }
        }

        public string PortValue
        {
            get { return this.m_portValue; }
        }

        public int AccessSize
        {
            get { return this.m_valueSize; }
        }

        public string LastPortOperation
        {
            get { return this.m_operation; }
        }
    }
}
