using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions.JTAG;


namespace LANLETRA.HDT.Functions.CacheArrays
{
    /// <summary>
    /// Provides information on fields within the cache structures
    /// </summary>
    [Serializable()]
    public class CacheDisplayField : ISerializable
	{

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Field name</param>
        /// <param name="description">The field's description</param>
        /// <param name="fieldIndex">The field index in the display array</param>
        /// <param name="startBit">Bit position where field begins</param>
        /// <param name="endBit">Bit position where the field ends</param>
        public CacheDisplayField( string name, string description, int fieldIndex, int startBit, int endBit )
        {
            m_name = name;
            m_description = description;
            m_fieldIndex = fieldIndex;
            m_startBit = startBit;
            m_endBit = endBit;
        }
        
        /// <summary>
        /// Name of the field
        /// </summary>
       	public string Name { get { return m_name; } }
        
    	/// <summary>
        /// Description of the field
        /// </summary>
       	public string Description { get { return m_description; } }

        /// <summary>
        /// Starting Bit in the whole field
        /// </summary>
        public int StartBit { get { return m_startBit; } }

        /// <summary>
        /// Ending Bit in the whole field
        /// </summary>
        public int EndBit { get { return m_endBit; } }

        /// <summary>
        /// The batch field index
        /// </summary>
        public int FieldIndex { get { return m_fieldIndex; } }

        #region ISerializable Members

        public CacheDisplayField(SerializationInfo info, StreamingContext context)
        {
            m_name = (System.String)info.GetValue("CacheDisplayField_name", typeof(System.String));
            m_description = (System.String)info.GetValue("CacheDisplayField_description", typeof(System.String));
            m_startBit = (System.Int32)info.GetValue("CacheDisplayField_startBit", typeof(System.Int32));
            m_endBit = (System.Int32)info.GetValue("CacheDisplayField_endBit", typeof(System.Int32));
            m_fieldIndex = (System.Int32)info.GetValue("CacheDisplayField_fieldIndex", typeof(System.Int32));
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CacheDisplayField_name", m_name);
            info.AddValue("CacheDisplayField_description", m_description);
            info.AddValue("CacheDisplayField_startBit", m_startBit);
            info.AddValue("CacheDisplayField_endBit", m_endBit);
            info.AddValue("CacheDisplayField_fieldIndex", m_fieldIndex);
        }

        #endregion

        private string m_name;
        private string m_description;
        private int m_startBit;
        private int m_endBit;
        private int m_fieldIndex;
    } // end class CacheDisplayField

	
    /// <summary>
    /// Cache ID
    /// </summary>
    public class CACHES
    {
        public const int DCacheTagAArray = 1;
        public const int DCacheTagBArray = 2;
        public const int DCacheTagCArray = 3;
        public const int DCacheDataArray = 4;
        public const int DCacheEMAArray = 5;
        public const int DCacheL1TLBAArrayK7 = 6;
        public const int DCacheL1TLBAArray = 7;
        public const int DCacheL1TLBBArrayK7 = 8;
        public const int DCacheL1TLBBArray = 9;
        public const int DCacheL1TLBLinearArrayK7 = 10;
        public const int DCacheL2TLBArray = 11;
        public const int DCacheL2TLBPhysArrayK7 = 12;
        public const int DCacheL2TLBLinearArrayK7 = 13;
        public const int DCacheLRUArray = 14;
        public const int ICacheTagAArray = 15;
        public const int ICacheTagCArray = 16;
        public const int ICacheDataArray = 17;
        public const int ICachePredecodeArray = 18;
        public const int ICacheL1TLBLinearArrayK7 = 19;
        public const int ICacheL1TLBPhysArrayK7 = 20;
        public const int ICacheL1TLBArray = 21;
        public const int ICacheL2TLBLinearArrayK7 = 22;
        public const int ICacheL2TLBPhysArrayK7 = 23;
        public const int ICacheL2TLBArray = 24;
        public const int ICacheLRUArray = 25;
        public const int ICacheBranchSelector = 26;
        public const int ICacheBimodalCounter = 27;
        public const int ICacheBranchTarget = 28;
        public const int ICacheBranchTarget2K7 = 29;
        public const int L2CacheTagArray = 30;
        public const int L2CacheDataArray = 31;
        public const int L2CacheECCScrubArray = 32;

    } // end class CACHES
	
} // end namespace LANLETRA.HDT.Functions.CacheArrays
