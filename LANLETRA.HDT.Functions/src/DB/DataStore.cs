/*
 * Loads processor, register, cache and PCI description tables from an ODBC data source and turns
 * them into a DataStore object through XmlHelper. Create builds a CPU-ID query, adds synthesized
 * records for any requested IDs the database lacks, derives a RevKey range from all the records,
 * and uses that range to select register, compound, combination and cache rows. Each query result
 * is added to one shared DataSet, which is converted again after every step, so the final object
 * carries every table loaded so far. The PCI vendor and device tables go to the static DataSetPCI
 * instead, and all queries reuse one lazily opened static connection.
 */
#region Using Directives

using System;
using System.Resources;
using System.Xml.Serialization;
using System.Text;
using System.Data.Odbc;
using System.Collections;
using System.Data;

using LANLETRA.HDT.Functions.Registers;

#endregion

namespace LANLETRA.HDT.Functions.DB
{
    /// <summary>
    /// Create and CreateFromSQL fill DataSet tables whose names match the XmlElement names below,
    /// in a DataSet named DataStore like this class, and pass it to XmlHelper to produce an
    /// instance.
    /// </summary>
    public class DataStore
    {
        /// <summary>
        /// CPU.xml content
        /// </summary>
        [XmlElement("CpuRec")]
        public CpuRec[] m_cpuRecordArray;
        /// <summary>
        /// FamNNh.xml content
        /// </summary>
        [XmlElement("FieldRec")]
        public FieldRec[] RegField;
        [XmlElement("FieldValuesRec")]
        public FieldValuesRec[] FieldValues;
        [XmlElement("PCIRegisterFieldRec")]
        public PCIRegisterFieldRec[] PCIFieldRec;
        [XmlElement("RegisterRec")]
        public RegisterRec[] RegisterArray;
        [XmlElement("CompoundRegisterRec")]
        public CompoundRegisterRec[] CompoundRegisterArray;
        [XmlElement("CombinationRegisterRec")]
        public CombinationRegisterRec[] CombinationRegisterArray;
        [XmlElement("CacheArrayRec")]
        public CacheArrayRec[] CacheArrayRecs;
        [XmlElement("CompoundRegRec")]
        public CompoundRegRec[] CompoundReg;
        [XmlElement("CompoundFuncRec")]
        public CompoundFuncRec CompoundFunc;
        [XmlElement("LocalAPICBaseRec")]
        public LocalAPICBaseRec[] LocalAPICBase;
        [XmlElement("PCIHeader0")]
        public PCIRegisterRec[] PCIHeader0;
        [XmlElement("PCIHeader1")]
        public PCIRegisterRec[] PCIHeader1;
        [XmlElement("PCIHTRec")]
        public PCIRegisterRec[] PCIHTRec;
        /// <summary>
        /// Built from RegisterArray at the end of Create. The compound and combination lists below
        /// are built the same way from their own arrays.
        /// </summary>
        public ArrayList m_registerDataArray;
        public ArrayList m_compoundRegisterDataArray;
        public ArrayList m_combinationRegisterDataArray;
        /// <summary>
        /// These are static, so every DataStore shares them. Each successful Create replaces them
        /// with data built from its PCIHeader0 and PCIHeader1 rows.
        /// </summary>
        public static ArrayList m_PCIHeader0RegisterDataArray;
        public static ArrayList m_PCIHeader1RegisterDataArray;
        //PCI Vendor/Device information
        public static System.Data.DataSet DataSetPCI = null;
        /// <summary>
        /// Static, and reset to false by each Create. It is set to true only when synthesized CPU
        /// records had to be added, and is read back through UnknownCPU.
        /// </summary>
        private static bool m_unknownCPU = false;
        /// <summary>
        /// Opened on first use by DBConnection and reused for every later query.
        /// </summary>
        static OdbcConnection m_connection = null;

        /// <summary>
        /// Any failure is thrown as an ApplicationException wrapping the cause. This includes an
        /// empty aCpuIds, where aCpuIds[0] throws before any query runs.
        /// </summary>
        public static DataStore Create(uint[] aCpuIds)
        {
            string sqlCmd;
            DataStore dataStore = null;
            int revKey;
            int revKeyMax = 0;
            // Starts high so the first record's RevKey replaces it. By that loop, allCPEs holds at
            // least one record, because each requested ID is either found or added.
            int revKeyMin = 0xFFFFFFF;
            try
            {
                //get DataStore (aCpuIds)
                sqlCmd = String.Format("SELECT * FROM CpuRec WHERE CPUId = '{0:X4}'", aCpuIds[0]);
                // Only IDs that differ from the one just before are added, so a run such as
                // 0x20F51, 0x20F51 yields a single OR term. IDs are formatted with at least four
                // hex digits, so 0xF4A becomes '0F4A'.
                for (int I = 1; I < aCpuIds.Length; I++)
                {
                    if (aCpuIds[I] != aCpuIds[I-1])
                    {
                        sqlCmd += String.Format(" OR CPUId = '{0:X4}'", aCpuIds[I]);
                    }
                }

                OdbcDataAdapter sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                DataSet dataSet = new DataSet("DataStore");
                sqlDataAdapter.Fill(dataSet, "CpuRec");
                dataStore = (DataStore) XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n CPU ID not supported");
                }
                if (dataStore.m_cpuRecordArray == null)
                {
                    dataStore.m_cpuRecordArray = new CpuRec[0];
                }

                // Add unknown cups.
                // keep track of whether we had to add fake cpes so we add them later as well
                m_unknownCPU = false;
                // Holds the database records and is extended with a synthesized record for each
                // requested ID that is not found. Because the inner search also sees records added
                // earlier, an unknown ID that is repeated is added only once.
                ArrayList allCPEs = new ArrayList(dataStore.m_cpuRecordArray);
                bool found;
                foreach(uint uiCpuId in aCpuIds)
                {
                    found = false;
                    foreach (CpuRec record in allCPEs)
                    {
                        // CPUId is stored as hex text, so it is parsed in base 16 before the
                        // comparison.
                        if (Convert.ToInt32(record.CPUId, 16) == uiCpuId)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        allCPEs.Add(CreateTemporyRecord(uiCpuId));
                    }
                }
                // if some unknown CPUs got added include them in the search below.
                foreach (CpuRec record in allCPEs)
                {
                    // Example: RevKeys 80100 and 81701 give revKeyMin 80100 and revKeyMax 81701.
                    revKey = record.RevKey;
                    if (revKey > revKeyMax)
                        revKeyMax = revKey;
                    if (revKey < revKeyMin)
                        revKeyMin = revKey;
                }

                // Selects rows whose CPURev_Low to CPURev_High span overlaps revKeyMin to
                // revKeyMax. With the example above, a row spanning 80000 to 80199 matches because
                // 80000 <= 81701 and 80199 >= 80100.
                sqlCmd = String.Format("SELECT * FROM RegisterRec WHERE CPURev_Low <= {0} AND CPURev_High >= {1} ORDER BY RegUniID ASC", revKeyMax, revKeyMin);
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(dataSet, "RegisterRec");
                // The same DataSet still holds the CpuRec rows and earlier tables, so each new
                // object replaces the previous one without losing data loaded before.
                dataStore = (DataStore) XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore.RegisterArray == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n RegisterRec not supported");
                }

                sqlCmd = String.Format("SELECT * FROM CompoundRegisterRec WHERE CPURev_Low <= {0} AND CPURev_High >= {1} ORDER BY RegUniID ASC", revKeyMax, revKeyMin);
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(dataSet, "CompoundRegisterRec");
                dataStore = (DataStore)XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore.CompoundRegisterArray == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n CompoundRegisterRec not supported");
                }

                // build the PCI Vendor/Device DataSetPCI
                DataSetPCI = new System.Data.DataSet();
                // These two tables go into the static DataSetPCI rather than the shared dataSet,
                // so they are not part of the returned object.
                sqlCmd = String.Format("SELECT * FROM PCIVendors");
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(DataSetPCI, "PCIVendors");
                sqlCmd = String.Format("SELECT * FROM PCIDevices");
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(DataSetPCI, "PCIDevices");

                //sort by the offset
                sqlCmd = String.Format("SELECT * FROM PCIHeader0 ORDER BY Offset ASC");
                // Ordering by Offset fixes the order of the PCIHeader0 entries, and so the order
                // of the static register data built from them.
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(dataSet, "PCIHeader0");
                dataStore = (DataStore)XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore.PCIHeader0 == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n RegisterRec not supported");
                }

                sqlCmd = String.Format("SELECT * FROM PCIHeader1 ORDER BY Offset ASC");
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(dataSet, "PCIHeader1");
                dataStore = (DataStore)XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore.PCIHeader1 == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n RegisterRec not supported");
                }

                sqlCmd = String.Format("SELECT * FROM CombinationRegisterRec WHERE CPURev_Low <= {0} AND CPURev_High >= {1} ORDER BY RegUniID ASC", revKeyMax, revKeyMin);
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(dataSet, "CombinationRegisterRec");
                dataStore = (DataStore)XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore.CombinationRegisterArray == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n CombinationRegisterRec not supported");
                }

                // This query has no ORDER BY, so cache rows keep whatever order the data source
                // returns.
                sqlCmd = String.Format("SELECT * FROM CacheArrayRec WHERE CPURev_Low <= {0} AND CPURev_High >= {1}", revKeyMax, revKeyMin);
                sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                sqlDataAdapter.Fill(dataSet, "CacheArrayRec");
                dataStore = (DataStore)XmlHelper.Create(typeof(DataStore), dataSet);
                if (dataStore.CacheArrayRecs == null)
                {
                    throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n CombinationRegisterRec not supported");
                }

                // The data lists are built only after every table has loaded, from the arrays of
                // the final object.
                dataStore.m_registerDataArray = RegisterData.GetRegisterDataArray(dataStore.RegisterArray);
                dataStore.m_compoundRegisterDataArray = CompoundRegisterData.GetCompoundRegisterDataArray(dataStore.CompoundRegisterArray);

                m_PCIHeader0RegisterDataArray = PCIRegisterData.GetPCIRegisterDataArray(dataStore.PCIHeader0);
                m_PCIHeader1RegisterDataArray = PCIRegisterData.GetPCIRegisterDataArray(dataStore.PCIHeader1);
               
                dataStore.m_combinationRegisterDataArray = CombinationRegisterData.GetCombinationRegisterDataArray(dataStore.CombinationRegisterArray);

                // update the cpu records in the DataStore so unknown cpus are also available
                if ((dataStore.m_cpuRecordArray == null) || (dataStore.m_cpuRecordArray.Length != allCPEs.Count))
                {
                    // Reached when allCPEs has more entries than the converted CPU array, which
                    // means synthesized records were added. The array is then replaced so it
                    // includes every requested CPU.
                    m_unknownCPU = true;
                    dataStore.m_cpuRecordArray = (CpuRec[])allCPEs.ToArray(typeof(CpuRec));
                }
            }
            catch(Exception exception)
            {
                // Errors thrown inside the try, including the ones raised above, are written to
                // the console and wrapped. Callers therefore receive an ApplicationException for
                // any failure here.
                Console.WriteLine(exception.ToString());
                throw new System.ApplicationException("LANLETRA.HDT.Functions.DB.Create ( ):\n Fail to build DataStore", exception);
            }
            return dataStore;
        }

        /// <summary>
        /// Opens one connection on first access and returns the same cached object on later
        /// accesses.
        /// </summary>
        private static OdbcConnection DBConnection
        {
            get
            {
                if (m_connection != null)
                    return m_connection;
                
                String connectionString = "DSN=HDTDataStore;Uid=HDTUser;Pwd=<password>";

                m_connection = new OdbcConnection(connectionString);
                m_connection.Open();
                return m_connection;
            }
        }

        /// <summary>
        /// Runs the given query into a fresh DataSet under tableName and converts it, so the result
        /// holds only that table's data. Failures are rethrown as ApplicationException, with the
        /// cause's text in the message.
        /// </summary>
        public static DataStore CreateFromSQL(string sqlCmd, string tableName)
        {
            DataStore dataStore = null;
            try
            {
                StringBuilder errorMessage = new StringBuilder();

                OdbcDataAdapter sqlDataAdapter = new OdbcDataAdapter(sqlCmd, DBConnection);
                DataSet dataSet = new DataSet("DataStore");
                sqlDataAdapter.Fill(dataSet, tableName);
                dataStore = (DataStore) XmlHelper.Create(typeof(DataStore), dataSet);
            }
            catch (Exception exception)
            {
                throw new System.ApplicationException("Fail to build InfoCenter: " + exception.ToString(), exception);
            }
            return dataStore;
        }

        /// <summary>
        /// Synthesizes a CpuRec for an ID the database does not list. The stepping comes from the
        /// lowest hex digit, and family, revision and pin count come from range and bit tests on
        /// the ID.
        /// </summary>
        public static CpuRec CreateTemporyRecord(uint cpuId)
        {
            CpuRec cpuRecord = new CpuRec();
            cpuRecord.CPUId = cpuId.ToString("X");
            // Example: 0x622 gives FamilyId 7, Stepping 2, RevId 2 and NumPins 370 (because it is
            // below 0x630), and RevKey 70202.
            if (0x600 <= cpuId && 0x700 > cpuId)
            {
                cpuRecord.FamilyId = 7;
                cpuRecord.Stepping = (byte) (0xF & cpuId);
                cpuRecord.ProcName = String.Format("Unknown K7 CPUID = {0:X}", cpuId);
                cpuRecord.RevId = (byte) ((0xF0 & cpuId) >> 4);
                cpuRecord.NumPins = 462;
                if (0x630 > cpuId)
                {
                    cpuRecord.NumPins = 370;
                }
            }
            else
            {
                cpuRecord.FamilyId = 8;
                cpuRecord.Stepping = (byte) (0xF & cpuId);
                cpuRecord.ProcName = String.Format("Unknown K8 CPUID = {0:X}", cpuId);
                if (0x20 > cpuId)
                {
                    cpuRecord.RevId = 0;
                    cpuRecord.NumPins = 754;
                    // IDs below 0x20 with a nonzero second hex digit, such as 0x10, get 940. IDs
                    // from 0x00 to 0x0F keep 754.
                    if (0 < (0xF0 & cpuId))
                    {
                        cpuRecord.NumPins = 940;
                    }
                }
                else if (0x40 == cpuId || 0x41 == cpuId || 0x50 == cpuId || 0x51 == cpuId)
                {
                    // For each of the four listed IDs the 0xF0 bits are 0x40 or 0x50, both above
                    // 4, so NumPins ends as 940.
                    cpuRecord.RevId = 1;
                    cpuRecord.NumPins = 754;
                    if (4 < (0xF0 & cpuId))
                    {
                        cpuRecord.NumPins = 940;
                    }
                }
                else
                {
                    // Example: 0x20F51 gives RevId 0xF + 2 = 17. Its 0x30 bits equal 0x10, so
                    // NumPins is 940, and with Stepping 1 the RevKey is 81701.
                    cpuRecord.RevId = (byte) (((0xF00 & cpuId) >> 8) + 2);
                    // When the 0x30 bits equal 0x20, none of these branches sets NumPins.
                    if (0 == (0x30 & cpuId))
                    {
                        cpuRecord.NumPins = 754;
                    }
                    else if (0x10 == (0x30 & cpuId))
                    {
                        cpuRecord.NumPins = 940;
                    }
                    else if (0x30 == (0x30 & cpuId))
                    {
                        cpuRecord.NumPins = 939;
                    }
                }
            }
            // RevId is at most 17 and Stepping at most 15, so the parts never overlap: family sits
            // in the ten-thousands, RevId in the hundreds and Stepping in the units.
            cpuRecord.RevKey = cpuRecord.FamilyId*10000 + cpuRecord.RevId*100 + cpuRecord.Stepping;

            cpuRecord.NumCMPs = 1;

            return cpuRecord;
        }

        /// <summary>
        /// Reads the static flag, so it reports the outcome of the most recent Create, which may
        /// not be the call that built this instance.
        /// </summary>
        internal bool UnknownCPU
        {
            get { return m_unknownCPU; }
        }
    }
}
