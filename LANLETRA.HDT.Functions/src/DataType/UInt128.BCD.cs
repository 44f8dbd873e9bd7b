using System ;
namespace LANLETRA.HDT.Functions.DataType
{
	public partial struct UInt128
	{
		/// <summary>
		/// Adds two decimal numbers held one digit per int, least significant first, carrying
		/// into the next digit. The result has the length of the longer operand.
		/// </summary>
		private static int[] AddBCD(int[] a, int[] b)
		{
			int[] result = new int[Math.Max(a.Length, b.Length)] ;
			int carry = 0 ;
			for (int i=0 ; i<result.Length ; i++)
			{
				int sum = carry + (i < a.Length ? a[i] : 0) + (i < b.Length ? b[i] : 0) ;
				result[i] = sum % 10 ;
				carry = sum / 10 ;
			}
			return result ;
		}
	}
}
