/*
 * Declares one fixed GUID-format string per tool feature, grouped into the cache arrays of two
 * compositions, an HT group, and a long run of register, memory, trace and analysis views. Only
 * const string fields are declared, so the class has no state or behavior. A feature is told apart
 * from every other one only by the exact text of its constant. That text mixes upper and lower
 * case hex digits, and a case-sensitive comparison sees that difference.
 */
namespace LANLETRA.HDT.Functions
{
    /// <summary>
    /// These are const fields, so C# copies each value into every assembly that uses it at compile
    /// time; a changed value reaches another assembly only after that assembly is rebuilt.
    /// </summary>
    public class FeatureIds
    {
		//FEATURE ID
		// Don't change these ID otherwise save state will be wrong

		//shared by CompositionA and B
		public const string Disassembly				= "F0B880F5-9784-402c-8EBA-195C7CC4F87A";

		//CompositionA
		public const string PCIConfigRegisters		= "98AF39AB-FAED-4c0f-B9DD-5AD3274A096E";
		/// <summary>
		/// The detailed form on the next line has its own id, so the plain and detailed data array
		/// views are two separate features.
		/// </summary>
		public const string DCacheDataArray			= "3C8E56E6-2DD0-46f7-BBDF-327C8758BCCD";
		public const string DCacehDataArrayDetailed = "AB8A380C-C0CD-4c64-A03C-2878B2DF6C22";
		/// <summary>
		/// Tag arrays A, B and C of the data cache each get a distinct id; the instruction cache
		/// group below declares only A and C.
		/// </summary>
		public const string DCacheTagAArray		= "679E0587-6C0C-4791-A703-FC6B6E66B47B";
		public const string DCacheTagBArray		= "5CEFB823-426F-4abf-AF57-F82E391E982D";
		public const string DCacheTagCArray		= "5870FF0F-B214-4a60-B8E3-AB44BA47D54E";
		public const string DCacheEMAArray		= "CEFE6610-B95D-41c6-B1FF-01D4DF2EFBA0";
		/// <summary>
		/// The L1 TLB ids come in pairs for sides A and B, a plain id and a Physical id, plus one
		/// Linear id for the whole L1 TLB.
		/// </summary>
		public const string DCacheL1TLBAArray		= "F31E7576-9885-498e-B3E4-765FF3E64F3C";
		public const string DCacheL1TLBPhysicalAArray = "295F7754-6A03-4a1d-A2F7-3F31E22D18FA";
		public const string DCacheL1TLBBArray		= "07DA1C51-14C2-4183-82C3-6886E4D87A00";
		public const string DCacheL1TLBPhysicalBArray = "D011504F-093B-4cde-A9B3-19E7BF91F353";
		public const string DCacheL1TLBLinearArray	= "7A091117-7BCB-479d-BBBC-655D8A93144D";
		/// <summary>
		/// The L2 TLB has a plain, a physical and a linear id, following the same split as the L1
		/// entries above.
		/// </summary>
		public const string DCacheL2TLBArray		= "340F7560-0017-460f-BEAF-8A362F99EEAF";
		public const string DCacheL2TLBPhysicalArray= "86488437-B3FF-4469-9D75-CCCCB59C37FE";
		public const string DCacheL2TLBLinearArray	= "FA0701C0-2085-458d-9386-11290D00B15C";
		public const string DCacheLRUArray			= "8A41DC5F-FFA4-4b93-89E3-3E7B4ABD0C3B";

		//CompositionB
		public const string ICacheDataArray			= "C820CB71-9742-4ce6-B276-5DB0544469E5";
		/// <summary>
		/// As in the data cache group, the detailed data array has an id separate from
		/// ICacheDataArray.
		/// </summary>
		public const string ICacheDataArrayDetailed = "78FF996B-D1D1-4c44-89F1-FACF4408D055";
		public const string ICacheTagAArray			= "4A81281A-D796-436d-A666-2AC2071CC4E3";
		public const string ICacheTagCArray			= "7E9C0281-598C-4a2a-982C-1160E2662083";
		public const string ICachePredecodeArray	= "A9FCEBF0-E047-4322-80EA-46600E24EE2A";
		public const string ICacheL1TLBArray		= "B1164FF8-E888-4249-9500-724D54E82327";
		public const string ICacheL1TLBLinearArray	= "1D0CD3EF-3AA6-44c6-ABF7-569204672549";
		public const string ICacheL1TLBPhysicalArray= "58FC9E0C-4914-4d9b-B16B-605CDBB19B81";
		public const string ICacheL2TLBArray		= "8CAF8723-8FD8-4d57-B1DA-6841AD021715";
		public const string ICacheL2TLBLinearArray	= "D27721D8-FA9C-4010-9713-931D03680EC9";
		public const string ICacheL2TLBPhysicalArray= "FC208632-8046-4c8c-B5B3-18755CE32FC5";
		public const string ICacheLRUArray			= "3DD0C299-11B2-4615-A3B9-A23C5E8026F9";
		/// <summary>
		/// The branch selector, bimodal counter and both branch target arrays appear only in the
		/// instruction cache group.
		/// </summary>
		public const string ICacheBranchSelectorArray = "38E6030D-FFC6-4337-AFB7-F31617D6D75A";
		public const string ICacheBimodalCounterArray = "4ABE0940-EDA9-4bc0-BDF2-66BC0D73AC5E";
		public const string ICacheBranchTargetArray = "0058C456-D657-4f80-9D06-639E0BE9AA00";
		public const string ICacheBranchTarget2Array = "9884F893-F6D7-429c-9D5F-4F7C7FDB7AB3";

		//HT
		public const string	L2CacheTagArray			= "BF503F45-20DD-455d-9041-A261E3C62882";
		/// <summary>
		/// The L2 cache data array also has a plain and a detailed id, matching the pattern of both
		/// L1 caches.
		/// </summary>
		public const string	L2CacheDataArray		= "D2B48CEA-5E69-422b-AA6C-E262A7268B50";
		public const string	L2CacheDataArrayDetailed = "BAE5DF18-3058-4231-81F2-EDA0E3D9D934";
		public const string L2CacheECCScrubRegister = "B9C2886A-CAA5-426e-A1C8-F7F1772A22DF";
		public const string BTHBTraceEntry			= "74CE10E9-33EF-42cd-A828-5DD73888444F"; // new id
		public const string HyperTransportMemoryMap = "CEF149FF-238D-4afb-9CAB-51E52CA4AEE5"; // new id
		public const string HTTraceDefinition		= "68C9AAA2-3BF1-42b4-97CF-0C33C34079FD"; // new id
 
		/// <summary>
		/// From here on the ids belong to general tool features rather than to a single cache
		/// group.
		/// </summary>
		public const string BinaryFileDownload		= "90CADAC7-1E5C-41cf-A7E9-E6AB9EDF7AD1";
		public const string PCIDeviceSearch			= "1C4C08F9-C2DA-4e35-833A-451E4E4F43EB";
		public const string Breakpoints				= "A72C4091-1A96-476b-8224-EC2259B47E5D";
		public const string SingleMSR				= "AC0F5E32-94C4-44a6-93F2-89E3385DBCAA";
		public const string MemoryDump				= "C3DC5065-8F4B-4ddf-8F06-5DEB382872C3";
		public const string BTHBControl				= "B3AB5E29-DBD9-4258-9945-801C20D2CD02";  // new id
		public const string EventAnalyzer			= "336768CC-A30A-40d0-B87F-002FE108BD8B"; 
		public const string SaveTextReports			= "EED4E5A5-97AC-4a22-962D-3F7A757F467F"; 
		public const string ScriptConsole		    = "D47C8988-D409-4078-B89D-C303F5AB6EC7";
		/// <summary>
		/// Each register view, from CPU registers to IO APIC registers, has an id of its own, so
		/// saved data for one view is kept apart from the others.
		/// </summary>
		public const string CPURegisters			= "F5C3AC8A-8ADF-4a7b-80D7-161ECD7EE80B";
		public const string PerformanceRegisters	= "39CA30CD-2C41-425c-A41B-9863300D1D21";
		public const string SSERegisters			= "FD7E9096-611F-436e-B088-A45404B9401D";
		public const string ModelSpecificRegisters	= "AF7DCAF3-DB20-4c8b-887A-E133D10058B0";
		public const string SegmentRegisters		= "70255443-7EC3-432d-BE89-1C8560E9A461";
		public const string LastBranchRegisters		= "82D5FF71-685B-45ae-A0DD-2A8272997B36";
		public const string TRSMMRegisters			= "BA8C556E-0D07-432a-A968-71D608F95A6D";
		public const string SEMRegisters			= "49ABCEEB-DF07-4cfe-9E87-77949E5044CE";
		public const string MTRRRegisters			= "CF73A70E-09ED-411b-AD83-6FD5BCDC6AAE";
		public const string DebugRegisters			= "85F7CFA1-488C-4c52-8A85-602DCCFC4971";
		public const string MCARegisters			= "D6B0F482-CB5F-44e7-B8F5-3FD866492FCE";
		public const string EmulationMemoryRegisters = "AC63EA7D-75C0-49e1-B5E8-38305A426CBE";
		public const string FPURegisters			= "F69DB08E-5E71-49b4-8078-CAE05AAED660";
		public const string LocalAPICRegisters		= "81BF557E-F7FB-4a32-884F-CBBBF6F7D028";
		public const string IOAPICRegisters			= "0E824AEE-A0EE-4130-940B-24AFCCCA8616"; 
		public const string DRAMAddressTranslator	= "7336AB07-F66D-4ec2-AC08-534BF6EE8706";
		/// <summary>
		/// PCIConfigurationSpace and the PCIConfigRegisters id in the first composition group are
		/// different values, so they name two features.
		/// </summary>
		public const string PCIConfigurationSpace	= "3A2BB05F-A116-4f57-A368-A095B6714557";
		public const string GenericJTAGInstructions	= "BCB583A4-AF83-4f95-9BA7-6DD7876393C7";
		public const string IOAccess				= "52D3BF4C-7164-4d01-958C-21EFAA5A575C"; 
		public const string IOAPICLocator			= "B2ECE1FF-C43B-495d-AABA-B18FD11638D8"; 
		/// <summary>
		/// TargetMemorySearch and ICacheDisassembly differ only in their final character, so a
		/// comparison has to use the full string.
		/// </summary>
		public const string TargetMemorySearch		= "E4905C4A-6378-4a47-AB73-FFE995564F8E";
		public const string ICacheDisassembly		= "E4905C4A-6378-4a47-AB73-FFE995564F8F";
		public const string CacheDiagnosticLoader   = "2D0388A3-5796-4281-AF07-E9D99793E6CD";
		public const string HTTraceRegisters       	= "93A38FE5-0040-44ec-96D9-53CC92CD644E"; // new id
		public const string HTTraceAnalyzer      	= "273E6DD9-0C14-4dc3-B051-BB86DAA3F04E"; // new id
		public const string ProgramRegisters	    = "5021DA36-B010-47c6-B77A-8EFAC88F83BC";
		/// <summary>
		/// The four line translator ids share every group but the last, and within it differ only
		/// in the leading letters; match them on the whole string.
		/// </summary>
		public const string DCacheLineTranslator	= "E4905C4A-6378-4a47-AB73-DDE995564F9F";
		public const string ICacheLineTranslator	= "E4905C4A-6378-4a47-AB73-FFE995564F9F";
		public const string L2CacheLineTranslator	= "E4905C4A-6378-4a47-AB73-LLE995564F9F";
		public const string AllCacheLineTranslator  = "E4905C4A-6378-4a47-AB73-AAE995564F9F";
		/// <summary>
		/// PerfMonEvents closes the list; a new feature needs a value distinct from every constant
		/// above.
		/// </summary>
		public const string PerfMonEvents = "C52E6E38-8619-4dc2-A552-8E0F64591678";
    }
}
