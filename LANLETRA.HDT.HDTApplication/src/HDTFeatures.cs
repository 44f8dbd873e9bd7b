/*
 * Builds, once per process, a static table of the features the current platform supports, from the
 * "FeatureList" section of the application config. The static constructor reads that section as a
 * SelectionFeatureListConfigSection whose list holds SelectionFeatureListConfigMembers entries. It
 * loads each entry's assembly and keeps only entries whose key-revision range contains the RevKey
 * of platform node 0. Each kept entry becomes a FeatureInfo in featureList, keyed by feature name,
 * and its GUID goes to UpdateFeatureNames, which copies the name into a matching FeatureNames
 * field. ConfigHelper reads required string attributes from XML nodes, and most errors are logged
 * and skipped rather than thrown.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Configuration;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.HDTApplication
{
	public class HDTFeatures
	{

    /// <summary>
    /// Filled only by the static constructor, with FeatureName strings as keys and FeatureInfo
    /// values. Hashtable.Add rejects a repeated key, so the first config entry with a given name is
    /// kept and each later one is logged as an error.
    /// </summary>
    public static System.Collections.Hashtable featureList = new Hashtable();

    /// <summary>
    /// Runs once, before the first use of any static member of HDTFeatures, so featureList is
    /// complete by the time callers read it.
    /// </summary>
    static HDTFeatures()
    {
      System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.ExecutablePath);               
      string s = string.Format("{0}", versionInfo.FileVersion);

      // These calls sit outside the try blocks, so an exception from them escapes the static
      // constructor and reaches callers as a TypeInitializationException instead of being logged.
      Platform platform = Platform.Current;
      Node Root = platform[0];


      try
      {
        // read the Feature list configuration section in the HDTApplication.exe.config
        SelectionFeatureListConfigSection featureListInfoSection = (SelectionFeatureListConfigSection)ConfigurationSettings.GetConfig("FeatureList");

        // go thru the feature list and add/update feature list Hashtable
        SelectionFeatureListConfigMembers featureListInfoMebers;
        // If GetConfig returned null, or the section holds a null list, reading Count throws and
        // the outer catch logs it, leaving featureList empty.
        for (int i = 0; i < featureListInfoSection.featuresAL.Count; i++)
        {
          // A failure in one entry is logged here and the loop moves on to the next entry. Such
          // failures include a bad cast, an assembly that cannot be loaded or a duplicate feature
          // name.
          try
          {
            featureListInfoMebers = (SelectionFeatureListConfigMembers)featureListInfoSection.featuresAL[i];
            // The assembly is loaded before the revision check, so a load failure is logged even
            // for an entry the range would have excluded.
            Assembly assembly = Assembly.Load(featureListInfoMebers.Assembly);

            // Both bounds are inclusive: with LowKeyRevision 2 and HighKeyRevision 4, RevKey
            // values 2, 3 and 4 pass, while 5 skips the entry without any log.
            if ((Root.RevKey >= featureListInfoMebers.LowKeyRevision) && (Root.RevKey <= featureListInfoMebers.HighKeyRevision))
            {
              // Assembly.GetType returns null for a name it cannot find, so featureType or
              // controllerType may be null with nothing logged. UpdateFeatureNames runs only after
              // Add succeeds, so a duplicate name never reaches it.
              featureList.Add(featureListInfoMebers.FeatureName, new FeatureInfo(featureListInfoMebers.GroupName,
                assembly.GetType(featureListInfoMebers.FormName), assembly.GetType(featureListInfoMebers.ControllerName), featureListInfoMebers.ImageIndex, featureListInfoMebers.Selector, featureListInfoMebers.Guid));
              //update Featurenames
              UpdateFeatureNames(featureListInfoMebers.Guid, featureListInfoMebers.FeatureName);
            }

          }

          catch (Exception ex)
          {                        
            Logger.log.Error(ex.Message.ToString()); 
          }

        }


      }

      catch (Exception ex)
      {
        Logger.log.Error(ex.Message.ToString());
      }

    }

    /// <summary>
    /// Maps a feature's GUID string to a fixed index, then writes the feature name into the
    /// FeatureNames field that index selects. The lookup table is rebuilt on every call.
    /// </summary>
    private static void UpdateFeatureNames(string guid, string name)
    {
      // The table is created with capacity 162 and load factor 0.5. Lookups are exact,
      // case-sensitive string matches, so a Guid from config must match a key character for
      // character, including the lower-case group.
      Hashtable hash = new Hashtable(162,(float).5);
      hash.Add("F0B880F5-9784-402c-8EBA-195C7CC4F87A", 0);
      hash.Add("98AF39AB-FAED-4c0f-B9DD-5AD3274A096E", 1);
      hash.Add("3C8E56E6-2DD0-46f7-BBDF-327C8758BCCD", 2);
      hash.Add("AB8A380C-C0CD-4c64-A03C-2878B2DF6C22", 3);
      hash.Add("679E0587-6C0C-4791-A703-FC6B6E66B47B", 4);
      hash.Add("5CEFB823-426F-4abf-AF57-F82E391E982D", 5);
      hash.Add("5870FF0F-B214-4a60-B8E3-AB44BA47D54E", 6);
      hash.Add("CEFE6610-B95D-41c6-B1FF-01D4DF2EFBA0", 7);
      hash.Add("F31E7576-9885-498e-B3E4-765FF3E64F3C", 8);
      hash.Add("295F7754-6A03-4a1d-A2F7-3F31E22D18FA", 9);
      hash.Add("07DA1C51-14C2-4183-82C3-6886E4D87A00", 10);
      hash.Add("D011504F-093B-4cde-A9B3-19E7BF91F353", 11);
      hash.Add("7A091117-7BCB-479d-BBBC-655D8A93144D", 12);
      hash.Add("340F7560-0017-460f-BEAF-8A362F99EEAF", 13);
      hash.Add("86488437-B3FF-4469-9D75-CCCCB59C37FE", 14);
      hash.Add("FA0701C0-2085-458d-9386-11290D00B15C", 15);
      hash.Add("8A41DC5F-FFA4-4b93-89E3-3E7B4ABD0C3B", 16);
      hash.Add("C820CB71-9742-4ce6-B276-5DB0544469E5", 17);
      hash.Add("78FF996B-D1D1-4c44-89F1-FACF4408D055", 18);
      hash.Add("4A81281A-D796-436d-A666-2AC2071CC4E3", 19);
      hash.Add("7E9C0281-598C-4a2a-982C-1160E2662083", 20);
      hash.Add("A9FCEBF0-E047-4322-80EA-46600E24EE2A", 21);
      hash.Add("B1164FF8-E888-4249-9500-724D54E82327", 22);
      hash.Add("1D0CD3EF-3AA6-44c6-ABF7-569204672549", 23);
      hash.Add("58FC9E0C-4914-4d9b-B16B-605CDBB19B81", 24);
      hash.Add("8CAF8723-8FD8-4d57-B1DA-6841AD021715", 25);
      hash.Add("D27721D8-FA9C-4010-9713-931D03680EC9", 26);
      hash.Add("FC208632-8046-4c8c-B5B3-18755CE32FC5", 27);
      hash.Add("3DD0C299-11B2-4615-A3B9-A23C5E8026F9", 28);
      hash.Add("38E6030D-FFC6-4337-AFB7-F31617D6D75A", 29);
      hash.Add("4ABE0940-EDA9-4bc0-BDF2-66BC0D73AC5E", 30);
      hash.Add("0058C456-D657-4f80-9D06-639E0BE9AA00", 31);
      hash.Add("9884F893-F6D7-429c-9D5F-4F7C7FDB7AB3", 32);
      hash.Add("BF503F45-20DD-455d-9041-A261E3C62882", 33);
      hash.Add("D2B48CEA-5E69-422b-AA6C-E262A7268B50", 34);
      hash.Add("BAE5DF18-3058-4231-81F2-EDA0E3D9D934", 35);
      hash.Add("B9C2886A-CAA5-426e-A1C8-F7F1772A22DF", 36);
      hash.Add("74CE10E9-33EF-42cd-A828-5DD73888444F", 37);
      hash.Add("CEF149FF-238D-4afb-9CAB-51E52CA4AEE5", 38);
      hash.Add("68C9AAA2-3BF1-42b4-97CF-0C33C34079FD", 39);
      hash.Add("90CADAC7-1E5C-41cf-A7E9-E6AB9EDF7AD1", 40);
      hash.Add("1C4C08F9-C2DA-4e35-833A-451E4E4F43EB", 41);
      hash.Add("A72C4091-1A96-476b-8224-EC2259B47E5D", 42);
      hash.Add("AC0F5E32-94C4-44a6-93F2-89E3385DBCAA", 43);
      hash.Add("C3DC5065-8F4B-4ddf-8F06-5DEB382872C3", 44);
      hash.Add("B3AB5E29-DBD9-4258-9945-801C20D2CD02", 45);
      hash.Add("336768CC-A30A-40d0-B87F-002FE108BD8B", 46);
      hash.Add("EED4E5A5-97AC-4a22-962D-3F7A757F467F", 47);
      hash.Add("D47C8988-D409-4078-B89D-C303F5AB6EC7", 48);
      hash.Add("F5C3AC8A-8ADF-4a7b-80D7-161ECD7EE80B", 49);
      hash.Add("39CA30CD-2C41-425c-A41B-9863300D1D21", 50);
      hash.Add("FD7E9096-611F-436e-B088-A45404B9401D", 51);
      hash.Add("AF7DCAF3-DB20-4c8b-887A-E133D10058B0", 52);
      hash.Add("70255443-7EC3-432d-BE89-1C8560E9A461", 53);
      hash.Add("82D5FF71-685B-45ae-A0DD-2A8272997B36", 54);
      hash.Add("BA8C556E-0D07-432a-A968-71D608F95A6D", 55);
      hash.Add("49ABCEEB-DF07-4cfe-9E87-77949E5044CE", 56);
      hash.Add("CF73A70E-09ED-411b-AD83-6FD5BCDC6AAE", 57);
      hash.Add("85F7CFA1-488C-4c52-8A85-602DCCFC4971", 58);
      hash.Add("D6B0F482-CB5F-44e7-B8F5-3FD866492FCE", 59);
      hash.Add("AC63EA7D-75C0-49e1-B5E8-38305A426CBE", 60);
      hash.Add("F69DB08E-5E71-49b4-8078-CAE05AAED660", 61);
      hash.Add("81BF557E-F7FB-4a32-884F-CBBBF6F7D028", 62);
      hash.Add("0E824AEE-A0EE-4130-940B-24AFCCCA8616", 63);
      hash.Add("7336AB07-F66D-4ec2-AC08-534BF6EE8706", 64);
      hash.Add("3A2BB05F-A116-4f57-A368-A095B6714557", 65);
      hash.Add("BCB583A4-AF83-4f95-9BA7-6DD7876393C7", 66);
      hash.Add("52D3BF4C-7164-4d01-958C-21EFAA5A575C", 67);
      hash.Add("B2ECE1FF-C43B-495d-AABA-B18FD11638D8", 68);
      hash.Add("E4905C4A-6378-4a47-AB73-FFE995564F8E", 69);
      hash.Add("E4905C4A-6378-4a47-AB73-FFE995564F8F", 70);
      hash.Add("2D0388A3-5796-4281-AF07-E9D99793E6CD", 71);
      hash.Add("93A38FE5-0040-44ec-96D9-53CC92CD644E", 72);
      hash.Add("273E6DD9-0C14-4dc3-B051-BB86DAA3F04E", 73);
      hash.Add("5021DA36-B010-47c6-B77A-8EFAC88F83BC", 74);
      hash.Add("E4905C4A-6378-4a47-AB73-DDE995564F9F", 75);
      hash.Add("E4905C4A-6378-4a47-AB73-FFE995564F9F", 76);
      hash.Add("E4905C4A-6378-4a47-AB73-LLE995564F9F", 77);
      hash.Add("E4905C4A-6378-4a47-AB73-AAE995564F9F", 78);
      hash.Add("C52E6E38-8619-4dc2-A552-8E0F64591678", 79);
      // A null guid, or one that is not a key in the table, yields null, and the method logs it
      // and returns.
      object id = (guid != null) ? hash[guid] : null;
      if (id == null)
      {
        Logger.log.Error("Invalid Feature ID for: " + name);
        return;
      }
      // Example: an entry whose Guid is the key mapped to 44 sets FeatureNames.MemoryDumpForm to
      // that entry's FeatureName. A later entry with the same index overwrites that name.
      switch((int)id)
      {
        case 0:
          FeatureNames.DisassemblyForm = name;
          break;
        case 1:
          FeatureNames.PCIRegistersForm = name;
          break;
        // Indexes that fall through to a bare break are recognised: they log nothing and change no
        // FeatureNames field.
        case 2:
        case 3:
        case 4:
        case 5:
        case 6:
        case 7:
        case 8:
        case 9:
        case 10:
        case 11:
        case 12:
        case 13:
        case 14:
        case 15:
        case 16:
        case 17:
        case 18:
        case 19:
        case 20:
        case 21:
        case 22:
        case 23:
        case 24:
        case 25:
        case 26:
        case 27:
        case 28:
        case 29:
        case 30:
        case 31:
        case 32:
        case 33:
        case 34:
        case 35:
        case 36:
        case 37:
        case 38:
          break;
        case 39:
          FeatureNames.HTTDefinitionForm = name;
          break;        
        case 40:
          break;
        case 41:
          FeatureNames.PCIDeviceSearchForm = name;
          break;
        case 42:
          FeatureNames.BreakpointsForm = name;
          break;        
        case 43:
          FeatureNames.SingleMSR = name;
          break;        
        case 44:
          FeatureNames.MemoryDumpForm = name;
          break;  
        case 45:
          FeatureNames.BTHBControlForm = name;
          break;        
        case 46:
          FeatureNames.EventTriggerForm = name;
          break;        
        case 47:
          FeatureNames.SaveTextReportsForm = name;
          break;        
        case 48:
          FeatureNames.ScriptConsoleForm = name;
          break;        
        case 49:
          FeatureNames.CPURegistersForm = name;
          break;        
        case 50:
          FeatureNames.PerfRegistersForm = name;
          break;        
        case 51:
          FeatureNames.SSERegistersForm = name;
          break;        
        case 52:
          FeatureNames.MSRRegistersForm = name;
          break;        
        case 53:
          FeatureNames.SegmentRegistersForm = name;
          break;        
        case 54:
          FeatureNames.LastBranchRegistersForm = name;
          break;        
        case 55:
          FeatureNames.TRSMMRegistersForm = name;
          break;        
        case 56:
          FeatureNames.SEMRegistersForm = name;
          break;        
        case 57:
          FeatureNames.MTRRRegistersForm = name;
          break;        
        case 58:
          FeatureNames.DebugRegistersForm = name;
          break;        
        case 59:
          FeatureNames.MCARegistersForm = name;
          break;        
        case 60:
          FeatureNames.EmemRegistersForm = name;
          break;        
        case 61:
          FeatureNames.FPURegistersForm = name;
          break;        
        case 62:
          FeatureNames.LocalAPICRegistersForm = name;
          break;        
        case 63:
          FeatureNames.IOAPICRegistersForm = name;
          break;   
        case 64:
          break;        
        case 65:
          FeatureNames.PCIConfigSpaceForm = name;
          break;        
        case 66:
        case 67:
        case 68:
          break;        
        case 69:
          FeatureNames.TargetMemorySearchForm = name;
          break;        
        case 70:
        case 71:
          break;        
        case 72:
          FeatureNames.HTTraceRegistersForm = name;
          break;        
        case 73:
          FeatureNames.HTTraceAnalyzerForm = name;
          break;        
        case 74:
          FeatureNames.ProgramRegistersForm = name;
          break;        
        case 75:
          FeatureNames.DCacheLineTransForm = name;
          break;        
        case 76:
          FeatureNames.ICacheLineTransForm = name;
          break;        
        case 77:
          FeatureNames.L2CacheLineTransForm = name;
          break;        
        case 78:
        case 79:
          break;

        default:
          Logger.log.Error("Invalid Feature ID for: " + name);
          break;

      }
      return;
    }

}

	/// <summary>
	/// Per-feature record stored in featureList. It holds the group name, the form and controller
	/// types resolved from the loaded assembly, the image index, the selector and the GUID, copied
	/// as given.
	/// </summary>
	public class FeatureInfo
	{
		public string featureGroup;
		public System.Type featureType;
		public System.Type controllerType;
		public int imageIndex;
    public SelectorType BaseSelector;
    public string m_guid;


    public FeatureInfo(string group, System.Type t, System.Type c, int i, SelectorType Selector, string guid)
    {
      featureGroup = group;
      featureType = t;
      controllerType = c;
      imageIndex = i;
      BaseSelector = Selector;
      m_guid = guid;
    }

	}

  /// <summary>
  /// Holds the parsed FeatureList entries. The static constructor casts each element to
  /// SelectionFeatureListConfigMembers, so an element of any other type fails only that entry.
  /// </summary>
  public class SelectionFeatureListConfigSection
  {

    public ArrayList featuresAL = new ArrayList();


    public SelectionFeatureListConfigSection(ArrayList _featureAL)
    {
      try
      {
        // Replaces the initial empty list with the caller's, so passing null leaves featuresAL
        // null.
        featuresAL = _featureAL;
      }
      catch (System.Exception ex)
      {
        Logger.log.Error(ex.Message.ToString());
      }
    }
  }

  /// <summary>
  /// One FeatureList entry as plain properties. With the defaults of empty strings and zero
  /// revisions, an entry that never sets its range matches only when RevKey equals 0.
  /// </summary>
  public class SelectionFeatureListConfigMembers
  {
    private string m_featureName = "";
    private string m_groupName = "";
    private string m_form = "";
    private string m_controller = "";
    private int m_lowKeyRev = 0;
    private int m_highKeyRev = 0;
    private string m_assembly = "";
    private int m_imageIndex = 0;
    private SelectorType m_selector = SelectorType.NONE_BASE;
    private string m_guid = "";

    /// <summary>
    /// Copied into FeatureInfo.BaseSelector, and stays SelectorType.NONE_BASE when the entry does
    /// not set it.
    /// </summary>
    public SelectorType Selector
    {
      get { return m_selector; }
      set { m_selector = value; }
    }

    public string FeatureName
    {
      get { return m_featureName; }
      set { m_featureName = value; }
    }
       

    public string GroupName
    {
      get { return m_groupName; }
      set { m_groupName = value; }
    }
    
    
    

    public string FormName
    {
      get { return m_form; }
      set { m_form = value; }
    }

    public string ControllerName
    {
      get { return m_controller; }
      set { m_controller = value; }
    }

    /// <summary>
    /// Inclusive lower bound, checked against RevKey, with HighKeyRevision as the inclusive upper
    /// bound. If the low bound is greater than the high one, no RevKey satisfies both.
    /// </summary>
    public int LowKeyRevision
    {
      get { return m_lowKeyRev; }
      set { m_lowKeyRev = value; }
    }

    public int HighKeyRevision
    {
      get { return m_highKeyRev; }
      set { m_highKeyRev = value; }
    }

    /// <summary>
    /// Passed unchanged to Assembly.Load, so it must be an assembly name and not a file path.
    /// </summary>
    public string Assembly
    {
      get { return m_assembly; }
      set { m_assembly = value; }
    }

    /// <summary>
    /// Copied into FeatureInfo.imageIndex with no range check.
    /// </summary>
    public int ImageIndex
    {
      get { return m_imageIndex; }
      set { m_imageIndex = value; }
    }

    /// <summary>
    /// Key into the UpdateFeatureNames table. An entry whose GUID is not in that table is still
    /// added to featureList; only the name update is skipped and logged.
    /// </summary>
    public string Guid
    {
      get { return m_guid; }
      set { m_guid = value; }
    }
  }



  internal class ConfigHelper
  {
    #region Parsing

    /// <summary>
    /// Reads a required attribute into _val and returns the attribute node. The attribute is
    /// removed from _node, so a second call for the same name on the same node finds nothing. A
    /// missing attribute throws a ConfigurationException that is caught at once: it is logged, null
    /// is returned and _val keeps its old value. A node whose Attributes is null ends the same way.
    /// </summary>
    public static XmlNode GetStringValue(XmlNode _node, string _attribute, ref string _val)
    {
      try
      {
        XmlNode att = _node.Attributes.RemoveNamedItem(_attribute);
        if (att == null)
          throw new ConfigurationException("Attribute required: " + _attribute);
        _val = att.Value;
        return att;
      }
      catch(Exception ex)
      {
        Logger.log.Error(ex.Message.ToString());
        return null;
      }
    }

    #endregion
  }
}
