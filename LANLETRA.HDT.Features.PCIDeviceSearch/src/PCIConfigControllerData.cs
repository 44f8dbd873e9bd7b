using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    [System.Serializable]
    public class PCIConfigControllerData : HDTLib.ControllerData
    {
        public int busNumber;
        public int deviceNumber;
        public int functionNumber;
        public int displaySize;
        public bool ecs;
        public string deviceName;
        public ArrayList cellList = new ArrayList();

        public PCIConfigControllerData()
        {
        }

        public PCIConfigControllerData(SerializationInfo info, StreamingContext context)
        {
            cellList = new ArrayList();
            busNumber = (int)info.GetValue("busNumber", typeof(int));
            deviceNumber = (int)info.GetValue("deviceNumber", typeof(int));
            functionNumber = (int)info.GetValue("functionNumber", typeof(int));
            cellList = (ArrayList)info.GetValue("cellList", typeof(ArrayList));
            displaySize = (int)info.GetValue("displaySize", typeof(int));
            ecs = (bool)info.GetValue("ecs", typeof(bool));
            deviceName = (string)info.GetValue("deviceName", typeof(string));
        }
#if FRAMEWORK_4
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#else
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
#endif
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("busNumber", busNumber);
            info.AddValue("deviceNumber", deviceNumber);
            info.AddValue("functionNumber", functionNumber);
            info.AddValue("cellList", cellList);
            info.AddValue("displaySize", displaySize);
            info.AddValue("ecs", ecs);
            info.AddValue("deviceName", deviceName);
        }
        public override bool Equals(HDTLib.ControllerData cData)
        {
            bool validControllerData = false;
            if (cData is PCIConfigControllerData &&
                base.Equals(cData))
            {
                validControllerData = true;
            }
            return validControllerData;
        }
    }
}
