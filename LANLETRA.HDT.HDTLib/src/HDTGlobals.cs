using System;

using LANLETRA.HDT.Functions.PCB;
using System.Runtime.Serialization;
using System.Windows.Forms;


namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Summary description for HDTGlobals.
    /// </summary>
    public class HDTGlobals
    {
        private HDTGlobals()
        {
        }
        /// <summary>
        /// Process-wide application reference; it stays null until it is assigned.
        /// </summary>
        static private IHDTApplication m_hdtApplication = null;

        static public IHDTApplication HDTApplication
        {
            get { return m_hdtApplication; }
            set { m_hdtApplication = value; }
        }
    }
    [Serializable]
    public class ControllerData : ISerializable
    {
        public int[] m_revKeys;
        public int[] m_coresPerNode;
        public bool m_readerMode;
        public ControllerData()
        {
            // The rev keys capture the current platform's node list at the moment of construction.
            m_revKeys = new int[Platform.Current.NodeList.Count];
            for (int i = 0; i < m_revKeys.Length; i++)
            {
                m_revKeys[i] = ((Node)Platform.Current.NodeList[i]).RevKey;
            }
            m_coresPerNode = Platform.Current.CoresPerNode;
            m_readerMode = false;
        }
        public virtual bool Equals(ControllerData cData)
        {
            bool retVal = false;
            // Only rev keys are compared; cores per node and reader mode do not affect equality.
            if (cData.m_revKeys.Length == m_revKeys.Length)
            {
                retVal = true;
                for (int i = 0; i < m_revKeys.Length; i++)
                {
                    if (m_revKeys[i] != cData.m_revKeys[i])
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            return retVal;
        }
        // constructor for serialization
        public ControllerData(SerializationInfo info, StreamingContext context)
        {
            m_revKeys = (int[])info.GetValue("Controller_m_revKeys", typeof(int[]));
            m_coresPerNode = (int[])info.GetValue("Controller_m_coresPerNode", typeof(int[]));
            // Only objects rebuilt from serialized data are marked as reader mode.
            m_readerMode = true;
        }
        // serialization function
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Serializing refreshes this instance's own fields from the current platform, so it
            // writes the live state rather than the state captured at construction.
            m_revKeys = new int[Platform.Current.NodeList.Count];
            for (int i = 0; i < m_revKeys.Length; i++)
            {
                m_revKeys[i] = ((Node)Platform.Current.NodeList[i]).RevKey;
            }
            m_coresPerNode = Platform.Current.CoresPerNode;
            info.AddValue("Controller_m_revKeys", m_revKeys);
            info.AddValue("Controller_m_coresPerNode", m_coresPerNode);
        }
    }
    /// <summary>
    /// This class is used by the menu functions to associate regions
    /// of the 2D grid with the menu elements. This allows the appropriate
    /// drag and drop functionality to then be used on the grid with the HDT_Register.
    /// This serialization class basically tells what form to load, which grid load, and
    /// relative position.
    /// </summary>
    [Serializable]
    public class FormDataObject : ISerializable
    {
        // what feature to load, allows for duplicate forms.
        public string feature;
        // which form to load
        public string formName;
        private ControllerData m_ControllerData;

        public FormDataObject(string feature, string name)
        {
            this.feature = feature;
            formName = name;
            m_ControllerData = null;
        }
        // constructor for serialization
        public FormDataObject(SerializationInfo info, StreamingContext context)
        {
            feature = info.GetValue("feature", typeof(string)) as string;
            formName = info.GetValue("formName", typeof(string)) as string;
            // A FormDataObject serialized while ControllerData was null reads back as null.
            m_ControllerData = info.GetValue("ControllerData", typeof(ControllerData)) as ControllerData;
        }
        // serialization function
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("feature", feature);
            info.AddValue("formName", formName);
            info.AddValue("ControllerData", m_ControllerData);
        }
        public ControllerData ControllerData
        {
            get { return m_ControllerData; }
            set
            {
                // Setting null is ignored, so once ControllerData is assigned it cannot be
                // cleared.
                if (value != null)
                {
                    m_ControllerData = value;
                }
            }
        }
    }

}
