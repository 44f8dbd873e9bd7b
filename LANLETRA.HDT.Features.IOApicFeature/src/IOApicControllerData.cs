/*
 * Wraps a list of IO APIC devices as ControllerData so that it can be serialized. The list is
 * written under the key m_ioApicDeviceList after the base fields, and the serialization
 * constructor reads it back under the same key.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;

using LANLETRA.HDT.HDTLib;



namespace LANLETRA.HDT.Features.IOApicFeature
{
    [Serializable]
    public class IOApicControllerData :  ControllerData, ISerializable
    {
        private ArrayList m_ioApicDeviceList;

        public ArrayList DeviceList
        {
            get { return m_ioApicDeviceList; }
        }
        /// <summary>
        /// Keeps the caller's ArrayList reference rather than a copy, so later changes to that list
        /// show through DeviceList.
        /// </summary>
        public IOApicControllerData(ArrayList deviceList) : base()
        {
            m_ioApicDeviceList = deviceList;
        }

        public IOApicControllerData(SerializationInfo info, 
            StreamingContext context) : base(info, context)
        {            
            // The key must match the one used in GetObjectData, or deserialization cannot find the
            // stored list.
            m_ioApicDeviceList = 
                (ArrayList)info.GetValue("m_ioApicDeviceList", 
                typeof(ArrayList));
        }

        public override void GetObjectData ( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData(info, context);
            info.AddValue("m_ioApicDeviceList", m_ioApicDeviceList);
        }

        public override bool Equals(ControllerData cData)
        {
            bool bEquals = false;

            // Equality needs this type plus the base comparison, and the device list takes no part
            // in it.
            if( cData is IOApicControllerData && base.Equals(cData) )
            {
                bEquals = true;
            }

            return bEquals;
        }

    }

}
