/*
 * Reads and writes hardware I/O ports through one shared IOPort object and records each successful
 * access as an IOPortData entry in a history list. The history can be taken out and put back
 * through the ControllerData property, which wraps it in a serializable IOAccessControllerData
 * stored under the key "History". It can also be exported as a tab-separated text table with the
 * newest entry first.
 */
namespace LANLETRA.HDT.Features.IOAccessFeature
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Runtime.Serialization;

    using LANLETRA.HDT.Functions;
    using LANLETRA.HDT.Functions.IOAccess;
using LANLETRA.HDT.HDTLib;

    public class IOAccessController : IHDTController
    {
        /// <summary>
        /// Serialization adds the history list under the key "History" next to the base fields, and
        /// the deserialization constructor reads that same key back, so the two must stay in step.
        /// </summary>
        [Serializable]
        public class IOAccessControllerData : ControllerData, ISerializable
        {
            public ArrayList m_historyList;

            public IOAccessControllerData(ArrayList historyList):base()
            {
                // Only the reference is kept, so a snapshot made from the controller shares the
                // same list object with it.
                this.m_historyList = historyList;
            }

            public IOAccessControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                // The "as" cast gives null if the stored value is not an ArrayList.
                this.m_historyList = info.GetValue("History", typeof(ArrayList)) as ArrayList;
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("History", this.m_historyList);
            }

            /// <summary>
            /// No comparison of the history list is added to the base comparison.
            /// </summary>
            public override bool Equals(ControllerData data)
            {
                return base.Equals(data);
            }
        }

        private ArrayList m_historyList;
        /// <summary>
        /// One port object serves every call, and its address, size and value are overwritten
        /// before each access.
        /// </summary>
        private IOPort m_objPort;
        /// <summary>
        /// Only stored and returned here.
        /// </summary>
        private int m_node;

        public IOAccessController()
            : base()
        {
            this.m_objPort = new IOPort();
            this.m_historyList = new ArrayList();
        }

        public ArrayList HistoryList
        {
            get
            {
                return this.m_historyList;
            }
        }

        public int NodeNumber
        {
            get
            {
                return this.m_node;
            }

            set
            {
                this.m_node = value;
            }
        }

        /// <summary>
        /// Sets address and size, reads, then records the port's text value tagged "R". On any
        /// exception it logs the message, returns null and adds nothing to the history.
        /// </summary>
        public IOPortData ReadPort(ulong portAddress, int accessSize)
        {
            try
            {
                this.m_objPort.PortAddress = portAddress;
                this.m_objPort.AccessSize = accessSize;
                this.m_objPort.ReadTarget();
                IOPortData portData = new IOPortData(portAddress, this.m_objPort.StrValue, accessSize, "R");
                this.m_historyList.Add(portData);
                return portData;
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Works like ReadPort, but sets the value first and records the port's text value after
        /// WriteReadTarget, tagged "W".
        /// </summary>
        public IOPortData WritePort(ulong portAddress, ulong portValue, int accessSize)
        {
            try
            {
                this.m_objPort.PortAddress = portAddress;
                this.m_objPort.AccessSize = accessSize;
                this.m_objPort.Value = portValue;
                this.m_objPort.WriteReadTarget();
                IOPortData portData = new IOPortData(portAddress, this.m_objPort.StrValue, accessSize, "W");
                this.m_historyList.Add(portData);
                return portData;
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message.ToString());
                return null;
            }
        }

        public ControllerData ControllerData
        {
            get
            {
                // Each get builds a new wrapper around the live list.
                return new IOAccessControllerData(this.m_historyList);
            }

            set
            {
                // A null or any other type goes to the else branch, which prints ERROR and leaves
                // the history unchanged.
                if (value is IOAccessControllerData)
                {
                    IOAccessControllerData restoreData = (value as IOAccessControllerData);
                    IOAccessControllerData currentData = this.ControllerData as IOAccessControllerData;

                    // The restored list is taken by reference.
                    this.m_historyList = restoreData.m_historyList;
                }
                else
                    System.Console.WriteLine("ERROR");
            }
        }

        /// <summary>
        /// Writes a title line and a header row, then one row per entry. Each row starts with its
        /// own line break, so no newline follows the last row. The writer is neither flushed nor
        /// closed here, and any exception is logged while the rows already written stay in the
        /// stream.
        /// </summary>
        public void SaveTextfile(StreamWriter streamwriter)
        {
            try
            {
                streamwriter.WriteLine("I/O Access");
                streamwriter.Write("R/W" + "\t\t");
                streamwriter.Write("Port" + "\t\t");
                streamwriter.Write("Size" + "\t\t");
                streamwriter.Write("Value" + "\t\t");
                // Walks backwards, so a history of [R at 0x60, W at 0x64] writes the W row first.
                for (int i = this.HistoryList.Count - 1; i >= 0; --i)
                {
                    IOPortData portdata= this.HistoryList[i] as IOPortData;
                    streamwriter.WriteLine();
                    streamwriter.Write(portdata.LastPortOperation + "\t\t");
                    // The address is printed in hex with no prefix, so 100 becomes "64".
                    streamwriter.Write(portdata.PortAddress.ToString("X") + "\t\t");
                    streamwriter.Write(portdata.AccessSize + "\t\t");
                    streamwriter.Write(portdata.PortValue + "\t\t");
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message.ToString());
            }
        }
    }
}
