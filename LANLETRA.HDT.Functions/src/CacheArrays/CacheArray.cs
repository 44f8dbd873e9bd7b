/*
 * Reads and writes entries of arrays reached through a pair of registers: an address register
 * whose fields select an entry, and a data register that carries its contents. CacheArray keeps a
 * name lookup over both registers' fields and derives way, bank and index ranges from field
 * widths. It accesses entries one at a time, or by queuing register batch elements for a single
 * JTagLib HDT_DoBatch call. Each entry read comes back as a CacheData holding the
 * data-then-address hex value plus per-field dirty and written bitmasks. CacheArrayList builds the
 * arrays whose revision range covers a given key and finds them by ID.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DataType;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;


namespace LANLETRA.HDT.Functions.CacheArrays
{
    /// <summary>
    /// Cache Array class
    /// </summary>
    public class CacheArray 
	{
        internal CacheArray(int id, Register address, Register data, ulong arrayID, string name, Die die )
        {
            this.m_id = id;
            this.m_name = name;
            this.m_arrayID = arrayID;
            m_die = null;
            // m_fields maps every field name of both registers to its field; Hashtable.Add throws
            // if the two registers share a field name.
            m_fields = new Hashtable();
            m_dispFields = new ArrayList();

            m_address = address;
            m_batchElements += m_address.BatchElementCount;
            m_addrFields = 0;
            foreach ( RegisterField field in m_address.RegisterFields )
            {
                m_fields.Add( field.Name, field );
               	// W and ArrayID are set by the read and write methods themselves, so they are kept
               	// out of the display list and out of m_addrFields.
               	if ( field.Name!="W" && field.Name!="ArrayID" )
                {
                    m_addrFields++;
                    // These insertions move WAY, Index and Bank toward the front of the address
                    // fields. For arrival order Tag, Index, WAY, Bank the list goes [Tag], [Index,
                    // Tag], [WAY, Index, Tag], [WAY, Index, Bank, Tag].
                    if ( field.Name=="WAY" )
                        m_dispFields.Insert( 0, field );
                    else if ( field.Name=="Index" && m_dispFields.Count>0 )
                    {
                        if ( ((RegisterField)m_dispFields[0]).Name!="WAY" )
                            m_dispFields.Insert( 0, field );
                        else if ( m_dispFields.Count==1 )
                            m_dispFields.Add( field );
                        else
                            m_dispFields.Insert( 1, field );
                    }
                    else if ( field.Name=="Bank" && m_dispFields.Count>1 )
                        m_dispFields.Insert( 2, field );
                    else
                        m_dispFields.Add( field );
                }
            }

            m_data = data;
            m_batchElements += m_data.BatchElementCount;
            // Data fields are appended after every address field, which DisplayFields relies on to
            // tell the two apart by position.
            foreach ( RegisterField field in m_data.RegisterFields )
            {
                m_fields.Add( field.Name, field );
                m_dispFields.Add( field );
            }
            
            // Each range is 2 to the power of its field width, e.g. a 7-bit Index gives 128; a
            // missing field leaves a range of 1.
            m_maxWay = 1;
            RegisterField wayField = GetField("WAY");
            if ( wayField != null )
                m_maxWay = (int)(Math.Pow( 2, wayField.ValueSizeInBits ));

            m_maxBank = 1;
            RegisterField bankField = GetField("Bank");
            if ( bankField != null )
                m_maxBank = (int)(Math.Pow( 2, bankField.ValueSizeInBits ));

            m_maxIndex = 1;
            RegisterField indexField = GetField("Index");
            if ( indexField != null )
                m_maxIndex = (int)(Math.Pow( 2, indexField.ValueSizeInBits ));

            // Width of the Data field alone, or 0 when there is none.
            m_dataSize = 0;
            RegisterField dataField = GetField("Data");
            if ( dataField != null )
                m_dataSize = GetField("Data").ValueSizeInBits;

            // IndexChange defaults to the width-derived index range. The first three listed arrays
            // replace both values with fixed numbers, while the other three replace only MaxIndex
            // and keep IndexChange as derived.
            m_indexChange = m_maxIndex;
            if ( m_id==CACHES.ICacheL1TLBArray || m_id==CACHES.DCacheL1TLBAArray 
                || m_id==CACHES.DCacheL1TLBBArray )
            {
                m_maxIndex = 40;
                m_indexChange = 32;
            }
            else if ( m_id==CACHES.DCacheL1TLBAArrayK7 || m_id==CACHES.DCacheL1TLBBArrayK7 ||m_id==CACHES.DCacheL1TLBLinearArrayK7 )
                m_maxIndex = 20;

        }
        
        /// <summary>
        /// Number of batch elements one entry access takes; BatchRead uses it to cut the combined
        /// results back into per-entry slices.
        /// </summary>
        public int BatchElementCount { get { return m_batchElements; } }

        /// <summary>
        /// Sets W to 0 and the array ID, writes the address register to select the entry, then
        /// reads the data register.
        /// </summary>
        public void Read()
        {
            this.SetFieldValue( "W", 0 );
            this.SetFieldValue( "ArrayID", m_arrayID );
            m_address.WriteTarget();
            m_data.ReadTarget();
        }
        
        /// <summary>
        /// With W set to 1, the data register goes out before the address register, the opposite
        /// order to Read.
        /// </summary>
        public void Write()
        {
            this.SetFieldValue( "W", 1 );
            this.SetFieldValue( "ArrayID", m_arrayID );
            m_data.WriteTarget();
            m_address.WriteTarget();
        }

        public ArrayList ReadBatchElements
        {
            get 
            {
                // The getter writes W and ArrayID into the fields before taking the elements, so
                // reading this property changes register state.
                SetFieldValue("W", 0);
                SetFieldValue("ArrayID", m_arrayID);
                ArrayList ret = new ArrayList();
                // Address elements come first, then data elements; the setter splits a list in
                // that same order.
                ret.AddRange(m_address.GetBatchElements(1));
                ret.AddRange(m_data.GetBatchElements(0));
                return ret;
            }
            set
            {
                // The list must hold at least the address count plus the data count, or GetRange
                // throws.
                m_address.SetBatchElements(value.GetRange(0, m_address.BatchElementCount));
                m_data.SetBatchElements(value.GetRange(m_address.BatchElementCount, m_data.BatchElementCount));
            }
        }

        /// <summary>
        /// Same field setup as Write, with data elements listed before address elements.
        /// </summary>
        public ArrayList WriteBatchElements()
        {
            this.SetFieldValue("W", 1);
            this.SetFieldValue("ArrayID", m_arrayID);
            ArrayList ret = new ArrayList();
            ret.AddRange(m_data.GetBatchElements(1));
            ret.AddRange(m_address.GetBatchElements(1));
            return ret;
        }

        public int ID { get { return m_id; } }

        public string Name { get { return m_name; } }

        /// <summary>
        /// Zeroes both registers, so any field not set afterwards goes out as 0.
        /// </summary>
        public void Reset()
        {
            m_address.Value = 0;
            m_data.Value = 0;
        }

        public void SetFieldValue( string name, ulong data )
        {
            // Names absent from both registers are ignored, which lets the batch methods set WAY
            // or Bank on arrays that lack them.
            if ( m_fields.Contains( name ) )
                ((RegisterField)m_fields[name]).Value = data;
        }

        public void SetFieldValue( string name, string data )
        {
            if ( m_fields.Contains( name ) )
                ((RegisterField)m_fields[name]).StrValue = data;
        }

        /// <summary>
        /// Returns null for a name absent from both registers; the constructor uses this to detect
        /// optional fields.
        /// </summary>
        public RegisterField GetField( string name )
        {
            RegisterField ret = null;
            if ( m_fields.Contains( name ) )
                ret = m_fields[name] as RegisterField;
            return ret;
        }

        public int MaxIndex
        {
            get 
            {
                // When a die is held, the index range is replaced once by its L2CacheSizeInKB and
                // the die is released; a failure sets the range to 0.
                if (m_die != null)
                {
                    try
                    {
                        this.m_maxIndex = m_die.L2CacheSizeInKB;
                        this.m_die = null;
                    }
                    catch (Exception)
                    {
                        this.m_maxIndex = 0;
                    }
                }
                
                return this.m_maxIndex;
            }
        }

        public int MaxWay { get { return m_maxWay; } }

        public int MaxBank { get { return m_maxBank; } }

        public int DataSize { get { return m_dataSize; } }
        
        public int IndexChange { get { return m_indexChange; } }

        /// <summary>
        /// Reset array, Set parameters and read. Return the CacheData.
        /// </summary>
        /// <param name="way"></param>
        /// <param name="startIndex"></param>
        /// <param name="indexes"></param>
        /// <param name="banks"></param>
        /// <returns>The ArrayList of CacheData</returns>
        public ArrayList BatchRead( int way, int startIndex, int indexes, int banks )
        {
            ArrayList ret = new ArrayList();
            ArrayList batch = new ArrayList();
            // Reset first, so every field not set below is 0 in each queued read.
            this.Reset();

            // The way is fixed for the whole batch; only index and bank vary.
            if ( GetField( "WAY" ) != null )
                SetFieldValue( "WAY", (ulong)way );
            // Reads are queued index-major: startIndex 8, indexes 2 and banks 2 give (8,0), (8,1),
            // (9,0), (9,1), and the CacheData list comes back in that order.
            for ( int i=startIndex; i<startIndex+indexes; i++ )
            {
                SetFieldValue( "Index", (ulong)i );
                for ( int j=0; j<banks; j++ )
                {
                    if ( GetField( "Bank" ) != null )
                        SetFieldValue( "Bank", (ulong)j );

                    batch.AddRange( this.ReadBatchElements );
                }
            }

            // One call runs every queued element; the results are then split in queue order,
            // BatchElementCount per entry.
            BatchElement[] results = JTagLib.Current.HDT_DoBatch( batch );
            batch = new ArrayList( results );
            // Each slice is loaded back into the registers through the ReadBatchElements setter,
            // so HexValue then reflects that entry.
            for ( int i=0; i<batch.Count; i+=this.BatchElementCount )
            {
                this.ReadBatchElements = batch.GetRange(i, this.BatchElementCount);
                CacheData tempData = new CacheData(this.HexValue, m_address.ValueSizeInBits + m_data.ValueSizeInBits);
                ret.Add(tempData);
            }

            return ret;
        }
        
        /// <summary>
        /// Write values in the passed CacheData array back to the array
        /// </summary>
        /// <param name="cacheData"></param>
        public void BatchWrite( ArrayList cacheData )
        {
            // Each CacheData value is loaded into the registers before its write elements are
            // taken. The batch therefore holds one write per item, sent in a single call whose
            // results are not used.
            this.Reset();
            ArrayList batch = new ArrayList();
            foreach ( CacheData data in cacheData )
            {
                HexValue = data.Data.HexValue;
                batch.AddRange(WriteBatchElements());
            }

            JTagLib.Current.HDT_DoBatch( batch );
        }
        
        public string HexValue 
        { 
            get{ return this.m_data.StrValue + this.m_address.StrValue; }
            set
            {
                // The string is split at the data width in hex digits. With 64 data bits and 32
                // address bits, a 24-digit value gives the first 16 digits to data and the last 8
                // to address, the layout the getter produces.
                this.m_data.StrValue = value.Substring( 0, (this.m_data.ValueSizeInBits/4) );
                this.m_address.StrValue = value.Substring( (this.m_data.ValueSizeInBits/4) );
            }
        }

        public int ValueSizeInBits
        {
            get{ return this.m_address.ValueSizeInBits + this.m_data.ValueSizeInBits; }
        }

        public CacheDisplayField[] DisplayFields
        {
            get
            {
                CacheDisplayField[] ret = new CacheDisplayField[ m_dispFields.Count ];
                for ( int i=0; i<m_dispFields.Count; i++ )
                {
                    int add = 0;
                    // Data fields follow all address fields, and HexValue puts the address in the
                    // low-order digits, so data field bits shift up by the address width: bit 0 of
                    // a data field beside a 40-bit address becomes bit 40.
                    if ( i>=m_addrFields )
                        add = m_address.ValueSizeInBits;
                    RegisterField field = (RegisterField)m_dispFields[i];
                    ret[i] = new CacheDisplayField( field.Name, field.Description, i,
                        field.StartBit + add, field.EndBit + add );
                }
                
                return ret;
            }
        }

        private int m_id;
        private string m_name;
        private Register m_address;
        private Register m_data;
        private Hashtable m_fields;
        private ulong m_arrayID;
        private ArrayList m_dispFields;
        private int m_batchElements;
        /// <summary>
        /// Count of address fields in m_dispFields, marking where the data fields begin.
        /// </summary>
        private int m_addrFields;
        private int m_maxIndex;
        private int m_maxWay;
        private int m_maxBank;
        private int m_dataSize;
        private int m_indexChange;
        
        private Die m_die;
    } // end class CacheArray


    /// <summary>
    /// Summary description for CacheArrayList.
    /// </summary>
    public class CacheArrayList
	{
        public CacheArrayList()
        {
            m_cacheArrayList = new ArrayList(); 
        }

        /// <summary>
        /// Private, so only Create fills the list.
        /// </summary>
        private void Add( CacheArray ca )
        {
            m_cacheArrayList.Add( ca );
        }

        /// <summary>
        /// Linear search returning the first array with the ID, or null.
        /// </summary>
        public CacheArray CacheArrayByID( int id )
        {
            foreach ( CacheArray c in m_cacheArrayList )
                if ( c.ID == id )
                    return c;
            return null;
        }

        public static CacheArrayList Create( RegisterList registers, int revisionKey, CacheArrayRec[] caRecs, Die die )
        {
            registers.RegByID( "20000000112" );
            CacheArrayList ret = new CacheArrayList();
            foreach ( CacheArrayRec rec in caRecs )
            {
                // Both revision bounds are inclusive: a key of 5 matches a record with low 3 and
                // high 5.
                if ( revisionKey >= rec.CPURev_Low && revisionKey <= rec.CPURev_High )
                    ret.Add( new CacheArray( rec.SeqId, registers.RegByID( rec.AddrRegister ),
                        registers.RegByID( rec.DataRegister ), (ulong)rec.ArrayID, rec.Name, die ) );
            }
            return ret;
        }

        private ArrayList m_cacheArrayList;
    } // end class CacheArrayList


    /// <summary>
    /// Summary description for CacheData.
    /// </summary>
    [Serializable()]
	public class CacheData : ISerializable
	{
        /// <summary>
        /// Starts with no field dirty or written.
        /// </summary>
        public CacheData( string val, int bitSize )
        {
            m_value = new HDTData( val, bitSize );
            m_dirtyFields = 0;
            m_writtenFields = 0;
        }

        /// <summary>
        /// Each field number is one bit in both masks; written takes precedence over dirty, and a
        /// field in neither is REFRESHED.
        /// </summary>
        public VALUE_STATUS GetDataState( int fieldNum )
        {
            VALUE_STATUS status = VALUE_STATUS.REFRESHED;
            if ( ((m_writtenFields >> fieldNum) & 0x1)==1 )
                status = VALUE_STATUS.WRITTEN;
            else if ( ((m_dirtyFields >> fieldNum) & 0x1)==1 )
                status = VALUE_STATUS.DIRTY;
            return status;
        }

        /// <summary>
        /// Replaces the written set with the currently dirty fields, so fields written earlier but
        /// not dirty now read as REFRESHED.
        /// </summary>
        public void WriteDirty()
        {
            m_writtenFields = m_dirtyFields;
            m_dirtyFields = 0;
        }

        /// <summary>
        /// Marks all 64 bit positions written.
        /// </summary>
        public void WriteAll()
        {
            m_writtenFields = 0xFFFFFFFFFFFFFFFF;
            m_dirtyFields = 0;
        }

        /// <summary>
        /// Marking a field dirty clears its written bit. C# masks ulong shift counts to 6 bits, so
        /// field 64 maps onto field 0.
        /// </summary>
        public void SetDirty( int fieldNum )
        {
            m_writtenFields &= ~(((ulong)0x1) << fieldNum);
            m_dirtyFields |= ((ulong)0x1) << fieldNum;
        }

        public HDTData Data { get { return m_value; } }

        public bool IsDirty { get { return m_dirtyFields != 0; } }

        #region ISerializable Members

        /// <summary>
        /// The keys must match those written in GetObjectData.
        /// </summary>
        public CacheData(SerializationInfo info, StreamingContext context)
        {
            m_value = (HDTData)info.GetValue("CacheData_value", typeof(HDTData));
            m_dirtyFields = (System.UInt64)info.GetValue("CacheData_dirtyFields", typeof(System.UInt64));
            m_writtenFields = (System.UInt64)info.GetValue("CacheData_writtenFields", typeof(System.UInt64));
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CacheData_value", m_value);
            info.AddValue("CacheData_dirtyFields", m_dirtyFields);
            info.AddValue("CacheData_writtenFields", m_writtenFields);
        }

        #endregion

        private HDTData m_value;
        /// <summary>
        /// Bit n set means field n was marked dirty and not yet written.
        /// </summary>
        private ulong m_dirtyFields;
        private ulong m_writtenFields;
    } // end class CacheData
}
