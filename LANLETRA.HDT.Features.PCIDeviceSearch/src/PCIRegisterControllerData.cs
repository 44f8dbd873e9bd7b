using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    [System.Serializable]
    public class PCIRegisterControllerData : HDTLib.ControllerData
    {
        public HDTLib.HDTGridTextBoxObject[][][] view;
        public int busNumber;
        public int deviceNumber;
        public int functionNumber;
        public string devicename;
        public int[] coresPerNode;

        public PCIRegisterControllerData()
        {
        }

        public PCIRegisterControllerData(SerializationInfo info, StreamingContext context)
        {
            view = (HDTLib.HDTGridTextBoxObject[][][])info.GetValue("view", typeof(HDTLib.HDTGridTextBoxObject[][][]));
            busNumber = (int)info.GetValue("busNumber", typeof(int));
            deviceNumber = (int)info.GetValue("deviceNumber", typeof(int));
            functionNumber = (int)info.GetValue("functionNumber", typeof(int));
            devicename = (string)info.GetValue("devicename", typeof(string));
            coresPerNode = (int[])info.GetValue("coresPerNode", typeof(int[]));
        }
#if FRAMEWORK_4
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#else
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
#endif
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("view", view);
            info.AddValue("busNumber", busNumber);
            info.AddValue("deviceNumber", deviceNumber);
            info.AddValue("functionNumber", functionNumber);
            info.AddValue("devicename", devicename);
            info.AddValue("coresPerNode", coresPerNode);
        }
        public override bool Equals(HDTLib.ControllerData cData)
        {
            bool validControllerData = false;
            if (cData is PCIRegisterControllerData &&
                base.Equals(cData))
            {
                validControllerData = true;
            }
            return validControllerData;
        }
    }
}
