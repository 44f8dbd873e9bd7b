using System;
using System.Collections;
using System.Xml.XPath;
using System.Data;

namespace LANLETRA.HDT.Functions.HDTProperties
{
	//############################################################################
  /// <summary>
  /// A PropertyPage loads a config file (PropertyPage.config).
  /// It is a singleton pattern
  /// </summary>
  public class PropertyPage
	{
		/// <summary>
		/// The PropertyChangedDelegate signature
		/// </summary>
		public delegate void PropertyChangedDelegate( PropertyPageArgs e );
		/// <summary>
		/// To implement the Observer pattern
		/// The consumers will listen to this event
		/// </summary>
		public static event PropertyChangedDelegate OnPropertyChanged;
    /// <summary>
    /// ConfigFile path
    /// It is the configuration file this manager will handle.
    /// </summary>
    private String m_configFile = System.Environment.CurrentDirectory + @"\PropertyPage.config";

    /// <summary>
    /// A DataAdapter object to access ConfigFile
    /// </summary>
		private DataSet  m_reader = null;

		/// <summary>
    /// To contian pairs of FeatureName, Properties
		/// </summary>
		private Hashtable m_hash;

    /// <summary>
    /// To restrict its instantiation to only once. Singleton pattern.
    /// </summary>
    private static PropertyPage m_propertyPage;

		/// <summary>
		/// Constructor
		/// NB: this is a private constructor
		/// </summary>
    private PropertyPage()
		{
			// Open PropertyPage.config
			try
			{
				// The DataSet reads the whole config file once here; every later read and Save
				// works on this in-memory copy, so edits made to the file by hand while the tool
				// runs are overwritten on the next Save.
				m_reader = new DataSet( "HDTProperties" );
				m_reader.ReadXml( m_configFile );

				// The Hashtable will cache properties of features
				m_hash = new Hashtable();
			}
			catch (Exception e)
			{
				 // On a read failure m_hash stays null, so GetProperties returns null for every
				 // feature and all typed getters fall back to their failure values.
				 Logger.log.Error(e.Message);
			}
		}

    /// <summary>
    /// To return PropertyPage static object
    /// </summary>
    public static PropertyPage Properties
    {
      get
      {
				// Construct a PropertyPage object
        if (m_propertyPage == null)
        {
          // Lazy creation without a lock: two threads hitting this first at the same time could
          // each build an instance and read the file twice.
          m_propertyPage = new PropertyPage();
        }

        // return the corresponding object of PropertyPage class
				return m_propertyPage;
      } // get
		} // Properties

		#region Methods
		/// <summary>
		/// Return the list of features.
    /// Each one contains features (The ConfigView w/ a check box enable)
		/// </summary>
		/// <returns></returns>
		public ArrayList GetFeatures()
		{
			ArrayList list = new ArrayList();

			// Get the data table
			DataTable table = m_reader.Tables["PropertyPage"];
			if ( table == null )
				return null;

			// Fill up the list
			foreach ( DataRow row in table.Rows )
			{
				// Only rows whose "active" column is exactly the text "true" count; "True" or "1"
				// leave the feature out, and Save then skips its properties too.
				if ( row["active"].ToString() == "true" )
				{
					list.Add( row["name"].ToString() );
				}
			} // foreach DataRow

			return list;
		} // GetFeatures

		/// <summary>
		/// Retrieve a children rows of feature
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="tablename"></param>
		/// <returns></returns>
		private DataRow[] GetChildRows( string feature, string tablename )
		{
			// Returns null when no row matches, and also when the table has no child relations;
			// callers must check.
			DataRow[] rows = null;

			// Get the data table
			DataTable table = m_reader.Tables[tablename];

			// If the table has several child relations, the rows of the last relation win, since
			// each match overwrites rows.
			foreach ( DataRelation relation in table.ChildRelations )
			{
				foreach ( DataRow row in table.Rows )
				{
					// A missing table makes table null here and throws; callers only pass table
					// names that the config defines.
					if ( row["name"].ToString() == feature )
					{
						rows = row.GetChildRows( relation );
					}
				}
			}
			return rows;
		} // GetChildRows

		/// <summary>
		/// Return the properties of a feature
		/// </summary>
		/// <param name="feature"></param>
		/// <returns></returns>
		public ArrayList GetProperties( string feature )
		{
			// Cannot found the cache...
			if ( m_hash == null )
				return null;

			// If it is in the cache, just return it
			if ( m_hash.ContainsKey( feature ) )
			{
				// The cached list holds the same Property objects that setters modify, so a change
				// through Set* is seen by every caller holding that list.
				return m_hash[feature] as ArrayList;
			}

			// If it is not in the cache, read it now
			DataRow[] rows = GetChildRows( feature, "PropertyPage" );
			if ( rows == null )
				return null;

			// Add it to the temporary array list
			ArrayList list = new ArrayList();

			// Read it
			foreach ( DataRow row in rows )
			{
				// One bad row (missing column or unknown GuiType name) is logged and skipped; the
				// rest of the feature's properties still load.
				Property property = new Property();
				try
				{
          property.Name = row["name"].ToString();
          property.Value = row["value"].ToString();
          property.Default = row["default"].ToString();
          property.GuiType = (GuiType)Enum.Parse(typeof(GuiType), row["GuiType"].ToString());

          if (property.GuiType == GuiType.COMBOBOX)
          {
            // Combo items hang under the Property row, looked up by the property name in the
            // "Property" table.
            DataRow[] items = GetChildRows(property.Name, "Property");

            if (items != null)
            {
              // Items are written through the indexer, which ignores the index and appends, so the
              // first item lands at position 0 despite i starting at 1.
              int i = 1;
              foreach ( DataRow item in items)
              {
                property[i++] = item["value"] as string;
              }
            }
            
          } // If the property is GuiType.COMBOBOX
          if (property.GuiType == GuiType.INTEGERTEXTBOX)
          {
            property.MaxValue  = row["MaxValue"].ToString();
          } // If the property is GuiType.INTEGERTEXTBOX
          // "Enable" must parse as a boolean; any other text drops the whole property through the
          // catch.
          property.Enable = Boolean.Parse(row["Enable"].ToString());
          
        }
				catch ( Exception e )
        {
				  property = null;
					Logger.log.Error(e.Message,e);
					continue;
        }

				// Add to the array list
				list.Add( property );
			} // foreach DataRow

			// Cache it
			m_hash.Add( feature, list );

			return list;
		} // GetProperties

		/// <summary>
		/// Save the memory state into the ConfigFile
		/// </summary>
    /// <returns>true if succeed</returns>
    public bool Save()
		{
			// Features that were never read through GetProperties are not in m_hash and keep their
			// file values untouched.
			ArrayList featurelist = GetFeatures();
			if ( featurelist == null )
				return false;

			// Set values of properties
			foreach ( string feature in featurelist )
			{
				if ( m_hash[feature] != null )
				{
					ArrayList list = m_hash[feature] as ArrayList;

					foreach ( Property property in list )
					{
						DataRow[] rows = GetChildRows( feature, "PropertyPage" );

						foreach ( DataRow row in rows )
						{
							// Columns 0 and 1 are assumed to be name and value; the event fires
							// only when the stored text actually differs.
							if ( (string)row[ 0 ] == property.Name && ( (string)row[ 1 ] ) != property.Value )
							{
								// Listeners are called before WriteXml, so a listener that throws
								// leaves the file unsaved.
								row[ 1 ] = property.Value;
								// Raise PropertyChanged event
								if (OnPropertyChanged != null)
								OnPropertyChanged( new PropertyPageArgs( feature, property ) );
							} // if
						} // Find out the property page to modify
					} // foreach Property
				} // if
			} // foreach feature

			// save
			m_reader.WriteXml( m_configFile );

			return true;
		} // Save

		/// <summary>
		/// Get a specified property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public Property GetProperty( string feature, string propertyName )
		{
			// Goes through the singleton rather than this, which is the same object once
			// constructed.
			ArrayList list = Properties.GetProperties( feature );
			if ( list == null )
				return null;

			foreach ( Property p in list )
			{
				if ( p.Name == propertyName )
					return p;
			}

			return null;
		} // GetProperty

		/// <summary>
		/// Get string of specified property
		/// </summary>
		/// <param name="feature">(eg., Register)</param>
		/// <param name="propertyName">(eg., AutoRefresh)</param>
		/// <returns>string value, return empty string (if failed)</returns>
    public static String GetString( String feature, String propertyName )
		{
			return Properties.GetStringValue( feature, propertyName );
		}

		/// <summary>
		/// Set String of specified property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool SetString( string feature, string propertyName, string value )
		{
			return Properties.SetStringValue( feature, propertyName, value );
		}

		/// <summary>
		/// Get int of specified property
		/// </summary>
		/// <param name="feature">(eg., Register)</param>
		/// <param name="propertyName">(eg., AutoRefresh)</param>
		/// <returns>int value, return Int32.MaxValue (if failed)</returns>
    public static int GetInt( String feature, String propertyName )
		{
			return Properties.GetIntValue( feature, propertyName );
		} // GetInt

		/// <summary>
		/// Set int of specified property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
    /// <returns>true if succeed</returns>
		public static bool SetInt( string feature, string propertyName, int value )
		{
			return Properties.SetIntValue( feature, propertyName, value );
		} 

		/// <summary>
		/// Get boolean of specified property
		/// </summary>
		/// <param name="feature">(eg., Register)</param>
		/// <param name="propertyName">(eg., AutoRefresh)</param>
		/// <returns>bool value, return false (if failed)</returns>
    public static bool GetBool( String feature, String propertyName )
		{
			return Properties.GetBoolValue( feature, propertyName );
		} 

    /// <summary>
    /// Set bool of specified property
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="propertyName"></param>
    /// <param name="value"></param>
    /// <returns>true if succeeded</returns>
    public static bool SetBool(String feature,String propertyName,bool value)
		{
			return Properties.SetBoolValue( feature, propertyName, value );
		} // SetBool

    /// <summary>
    /// Get color of specifid property
    /// </summary>
    /// <param name="feature">(eg., HilightWordMap)</param>
    /// <param name="propertyName">(eg., HilightColor)</param>
    /// <returns></returns>
    public static System.Drawing.Color GetColor(String feature, String propertyName)
    {
      return Properties.GetColorValue(feature, propertyName);
    } // GetColor

    /// <summary>
    /// Set color of specified property
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="propertyName"></param>
    /// <param name="c"></param>
    /// <returns></returns>
    public static bool SetColor(String feature, String propertyName, System.Drawing.Color c)
    {
      return Properties.SetColorValue(feature, propertyName, c);
    } // SetColor

    /**
     * These methods are maintained for debug convenience
     */
    public static int GetNode(String feature, String propertyName)
    {
      int node = Properties.GetIntValue(feature, propertyName);
      // A stored node number past the current platform's node count falls back to node 0; the
      // failure value Int32.MaxValue also ends up as 0 here.
      if (node >= PCB.Platform.Current.Count)
      {
        node = 0;
      }
      return node;
    } // GetNode
    public static bool SetNode(String feature, String propertyName, int node)
    {
      return Properties.SetIntValue(feature, propertyName, node);
    } // SetNode
    public static int GetCore(String feature, String propertyName)
    {
      int core = Properties.GetIntValue(feature, propertyName);
      // Core count is taken from node 0 only, so all nodes are assumed to have the same number of
      // cores.
      if ( core >= PCB.Platform.Current[0].Count)
      {
        core = 0;
      }
      return core;
    } // GetCore
    public static bool SetCore(String feature, String propertyName,int core)
    {
      return Properties.SetIntValue(feature, propertyName, core);
    } // SetCore

		/// <summary>
		/// Get a string value of property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		private string GetStringValue( string feature, string propertyName )
		{
			// Only the empty string is rejected here; a null name is passed on to the lookup.
			if ( feature == string.Empty || propertyName == string.Empty )
				return string.Empty;

			Property property = GetProperty( feature, propertyName );
			if ( property == null )
				return string.Empty;

			return property.Value;

		} // GetStringValue

		/// <summary>
		/// Set a string value to a property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
    /// <returns>true if succeeded</returns>
		private bool SetStringValue( string feature, string propertyName, string value )
		{
			// An empty value is refused, so a string property can never be cleared through this
			// path.
			if ( value == string.Empty || feature == string.Empty || propertyName == string.Empty )
				return false;

			Property property = GetProperty( feature, propertyName );
			if ( property == null )
				return false;

			property.Value = value;
			// Every successful set writes the whole file and may fire change events for other
			// pending edits too.
			Properties.Save();
			return true;
		} // SetStringValue

		/// <summary>
		/// Get an interger value of property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		private int GetIntValue( string feature, string propertyName )
		{
			if ( feature == string.Empty || propertyName == string.Empty )
				return Int32.MaxValue;

			Property property = GetProperty( feature, propertyName );
			if ( property == null )
				return Int32.MaxValue;

			try
			{
				return Int32.Parse( property.Value );
			}
			catch ( Exception e )
			{
				Logger.log.Error( e.Message);
				return Int32.MaxValue;
			}
		} // GetIntValue

		/// <summary>
		/// Set a integer value to a property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
    /// <returns>true if succeeded</returns>
		private bool SetIntValue( string feature, string propertyName, int value )
		{
			// Int32.MaxValue is reserved as the read-failure marker, so it cannot be stored.
			if ( feature == string.Empty || propertyName == string.Empty || value == Int32.MaxValue )
				return false;

			Property property = GetProperty( feature, propertyName );
			if ( property == null )
				return false;

			property.Value = value.ToString();
			Properties.Save();
			return true;
		} // SetIntValue

		/// <summary>
		/// Get a boolean value of property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		private bool GetBoolValue( string feature, string propertyName )
		{
			if ( feature == string.Empty || propertyName == string.Empty )
				return false;

			Property property = GetProperty( feature, propertyName );
			if ( property == null )
				return false;

			try
			{
				return Boolean.Parse( property.Value );
			}
			catch ( Exception e )
			{
				Logger.log.Error( e.Message);
				return false;
			}
		} // GetBoolValue

		/// <summary>
		/// Set a boolen value to a property
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
    /// <returns>true if succeeded</returns>
		private bool SetBoolValue( string feature, string propertyName, bool value )
		{
			if ( feature == string.Empty || propertyName == string.Empty )
				return false;

			Property property = GetProperty( feature, propertyName );
			if ( property == null )
				return false;

			// bool.ToString gives "True"/"False", which Boolean.Parse reads back.
			property.Value = value.ToString();
			Properties.Save();
			return true;
		} // SetBoolValue

    /// <summary>
    /// Get color value
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private System.Drawing.Color GetColorValue(String feature, String propertyName)
    {
      if (feature == String.Empty || propertyName == String.Empty)
        return System.Drawing.Color.Empty;

      Property property = GetProperty(feature, propertyName);
      if (property == null)
        return System.Drawing.Color.Empty;

      System.Drawing.Color c = System.Drawing.Color.Empty;
      try
      {
        // A comma means an "R, G, B" style string that needs the type converter; otherwise the
        // text is treated as a known color name.
        if (property.Value.IndexOf(",") != -1)
        {
          c = (System.Drawing.Color)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString(property.Value);
        }
        else
        {
          // An unknown name gives a color that is not Color.Empty, but with all-zero components,
          // so no error is logged.
          c = System.Drawing.Color.FromName(property.Value);
          // A hex ARGB string, as Color.Name gives for colors without a known name, is parsed as such.
          int argb;
          if (!c.IsKnownColor && Int32.TryParse(property.Value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out argb))
          {
            c = System.Drawing.Color.FromArgb(argb);
          }
        }
        return c;
      } // try
      catch (Exception e)
      {
        Logger.log.Error(e.Message);
        return System.Drawing.Color.Empty;
      } // Catch
    } // GetColorValue
    
    /// <summary>
    /// Set color value
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="propertyName"></param>
    /// <param name="c"></param>
    /// <returns></returns>
    private bool SetColorValue(String feature, String propertyName, System.Drawing.Color c)
    {
      // Color.Empty is the read-failure marker and cannot be stored.
      if (feature == String.Empty || propertyName == String.Empty || c == System.Drawing.Color.Empty)
        return false;

      Property property = GetProperty(feature, propertyName);
      if (property == null)
        return false;

      // Color.Name gives a hex ARGB string for colors without a known name, which has no comma and
      // is then read back as a hex ARGB value.
      property.Value = c.Name;
      Properties.Save();
      return true;
    } // SetColorValue
    #endregion
	} // PropertyPage
} // LANLETRA.HDT.Functions.HDTProperties
