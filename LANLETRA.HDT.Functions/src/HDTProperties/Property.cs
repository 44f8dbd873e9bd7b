using System;
using System.Collections;

namespace LANLETRA.HDT.Functions.HDTProperties
{
  /// <summary>
  /// Values are parsed by name from the "GuiType" column, so renaming a member breaks configs that
  /// use the old text.
  /// </summary>
  public enum GuiType 
  {
      TEXTBOX, 
      INTEGERTEXTBOX, 
      CHECKBOX, 
      COMBOBOX,
	  COLOREDIT,
      Text = TEXTBOX, Numeric = INTEGERTEXTBOX, CheckBox = CHECKBOX, ComboBox = COMBOBOX, Color = COLOREDIT };
  /// <summary>
  ///  A Property holds the name, value and the type of control corresponding to this property.
  /// </summary>
  public class Property
  {
    private string m_name;
    private string m_value;
    private string m_default;
    private GuiType m_guiType;
    private string m_maxValue;
    private ArrayList m_items;
    private bool m_enable;

		#region Constructors
    /// <summary>
    /// m_default is left null until the loader sets it.
    /// </summary>
    public Property()
		{
      m_name = String.Empty;
      m_value = String.Empty;
			m_guiType = GuiType.TEXTBOX;
			m_maxValue = String.Empty;
			m_items = new ArrayList();
			m_enable = true;
		} // Constructor
		#endregion


		#region Properties
    /// <summary>
    /// Return a name of property 
    /// </summary>
		public String Name
    {
      get
      {
         return m_name;
      } // get
			set
			{
				m_name = value;
			}

    } // Name

    /// <summary>
    /// Return a value of property in string
    /// </summary>
		public String Value
    {
      get
      {
         return m_value;
      } // get
			set
			{
				m_value = value;
			} // set
    } // Value

    /// <summary>
    /// Return a default value of property in string
    /// </summary>
		public String Default
    {
      get
      {
        return m_default;
      } // get
			set
			{
				m_default = value;
			} // set
    } // Default

    /// <summary>
    /// Return the property's gui type (eg., TEXTBOX/CHECK/COMBOBOX...)
    /// </summary>
		public GuiType GuiType
    {
      get
      {
         return m_guiType;
      } // get
			set
			{
				m_guiType = value;
			} // set
    } // GuiType

    /// <summary>
    /// If this property has a list of strings,
    /// this indexer will provide utilities to access it.
    /// </summary>
    public string this[ int index ]
		{

			get
			{
        // A negative index throws; indices at or past Count give an empty string.
        if (index < m_items.Count)
          return m_items[index] as string;
        return "";
        
			}

			// The index is ignored: every assignment appends, so items keep the order they were
			// written in.
			set
			{
				m_items.Add( value );
			}
		}

    /// <summary>
    /// If this property has a list of strings,
    /// this returns the number of strings.
    /// </summary>
    public int Count
		{
			get
			{
				return m_items.Count;
			}
		}

    /// <summary>
    /// This property provides a max value 
    /// 
    /// </summary>
		public string MaxValue
		{
			get
			{
				return m_maxValue;
			}
			set
			{
				m_maxValue = value;
			}
		} // MaxValue

    /// <summary>
    /// if the value is true, then the Gui will enable this property
    /// </summary>
		public bool Enable
		{
			get
			{
				return m_enable;
			}
			set
			{
				m_enable = value;
			}
		}
		#endregion

  } // Property
} // namespace LANLETRA.HDT.Functions.HDTProperties
