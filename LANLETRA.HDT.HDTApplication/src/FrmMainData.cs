using System ;
using System.Collections ;

namespace LANLETRA.HDT.HDTApplication
{
	/// <summary>
	/// Summary description for FrmMainData.
	/// </summary>
	[ Serializable() ]
	public class FrmMainData
	{
		//data that needs to be stored
		public int posx         ; // Left of Main form
		public int posy         ; // Top of Main form
		public int height       ; // Height of Main form
		public int width        ; // Width of Main form

		/// <summary>
		/// featureForms starts as an empty list, never null, for a newly built instance.
		/// </summary>
		public FrmMainData()
		{
			featureForms = new ArrayList();
		}


		public ArrayList featureForms   ;
	}
}
