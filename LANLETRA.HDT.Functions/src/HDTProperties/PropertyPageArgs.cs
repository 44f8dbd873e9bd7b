using System;
namespace LANLETRA.HDT.Functions.HDTProperties
{
	/// <summary>
	/// An event args for PropertyPageChanged
	/// </summary>
	public class PropertyPageArgs : EventArgs
	{
		/// <summary>
		/// Holds the live Property, so listeners see its value at the time they read it, not a
		/// snapshot.
		/// </summary>
		private Property m_property;
		private string m_feature;

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="property"></param>
		public PropertyPageArgs( string feature, Property property )
		{
			m_feature = feature;
			m_property = property;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns a property that has been changed
		/// </summary>
		public Property Property { get { return m_property; } }

		/// <summary>
		/// To return teh feature that the property belongs
		/// </summary>
		public string Feature { get { return m_feature; } }
		  
		#endregion
	}
} // namespace LANLETRA.HDT.Functions.HDTProperties
