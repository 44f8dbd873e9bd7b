/*
 * Checks helper rules that need no target: the record estimated for an unknown CPU id, 128-bit
 * number formatting, bit-field get and set, and byte conversions with the first byte lowest. Each
 * case gives its input and the exact result expected.
 */
using System;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.DataType;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Rules of 012 Functions that need no target.
	/// </summary>
	public class FunctionsRulesTests
	{
		[Theory]
		[InlineData(0x642u, 7, 4, 2, 462, 70402)]   // K7: RevId from bits 4-7
		[InlineData(0x622u, 7, 2, 2, 370, 70202)]   // K7 below 0x630: 370 pins
		[InlineData(0x15u, 8, 0, 5, 940, 80005)]    // K8 below 0x20
		[InlineData(0x41u, 8, 1, 1, 940, 80101)]    // K8 listed revision 1 ids
		[InlineData(0x1F5u, 8, 3, 5, 939, 80305)]   // K8 RevId from bits 8-11 plus 2
		public void UnknownCpuGetsEstimatedRecord(uint cpuId, int family, int revId, int stepping, int pins, int revKey)
		{
			// In every row, stepping is the low four bits of the id. RevKey joins family, RevId
			// and stepping as two digits each: 0x642 gives 7, 04, 02, so 70402.
			CpuRec rec = DataStore.CreateTemporyRecord(cpuId);
			Assert.Equal(family, (int)rec.FamilyId);
			Assert.Equal(revId, (int)rec.RevId);
			Assert.Equal(stepping, (int)rec.Stepping);
			Assert.Equal(pins, (int)rec.NumPins);
			Assert.Equal(revKey, (int)rec.RevKey);
			// CPUId keeps the id as uppercase hex without leading zeros.
			Assert.Equal(cpuId.ToString("X"), rec.CPUId);
		}

		[Fact]
		public void UInt128FormatsDecimalAndHex()
		{
			// Both halves all ones is 2^128 - 1 in decimal.
			UInt128 max = new UInt128(ulong.MaxValue, ulong.MaxValue);
			Assert.Equal("340282366920938463463374607431768211455", max.ToString());
			// The first argument is the high half: (1, 0) is 2^64, and hex output is padded to 32
			// digits.
			UInt128 v = new UInt128(1, 0);
			Assert.Equal("18446744073709551616", v.ToString(FormatStyle.DECIMAL));
			Assert.Equal("00000000000000010000000000000000", v.ToString(FormatStyle.HEX));
		}

		[Fact]
		public void UInt128ZeroIsShownAsZero()
		{
			// Zero prints as a single 0, not as an empty string.
			Assert.Equal("0", new UInt128(0, 0).ToString());
		}

		[Fact]
		public void BitFieldsAreSetAndRead()
		{
			ulong value = 0xFFFF;
			// Setting bits 4-7 of 0xFFFF to 5 gives 0xFF5F. Reading bits 4-11 then gives 0xF5,
			// shifted down to bit 0.
			Assert.True(HDTUtilities.SetBitsValue(ref value, 4, 7, 0x5));
			Assert.Equal(0xFF5Ful, value);
			Assert.Equal(0xF5ul, HDTUtilities.GetBitsValue(value, 4, 11));
			// a single bit is masked, not shifted down
			Assert.Equal(0x20ul, HDTUtilities.GetBitsValue(0x20, 5, 5));
			// A start bit above the end bit is refused: the getter returns all ones and the setter
			// false.
			Assert.Equal(ulong.MaxValue, HDTUtilities.GetBitsValue(value, 8, 4));
			Assert.False(HDTUtilities.SetBitsValue(ref value, 8, 4, 1));

			byte b = 0xFF;
			// Clearing bits 2-4 of a byte 0xFF gives 0xE3; end bit 8 lies past the byte and is
			// refused.
			Assert.True(HDTUtilities.SetBitsValue(ref b, 2, 4, 0));
			Assert.Equal(0xE3, b);
			Assert.False(HDTUtilities.SetBitsValue(ref b, 3, 8, 0));
		}

		[Fact]
		public void BitFieldsTakeOnlyTheirOwnBits()
		{
			byte b = 0;
			Assert.True(HDTUtilities.SetBitsValue(ref b, 0, 3, 0xFF));
			Assert.Equal(0x0F, b);	// bits 4-7 stay clear
			ulong dest = 0;
			// With every bit set in the second argument, both the lowest and the highest bit of
			// the value reach dest.
			HDTUtilities.SetBitsValue(ref dest, ulong.MaxValue, 0x8000000000000001);
			Assert.Equal(0x8000000000000001ul, dest);	// the run at bit 63 is copied too
		}

		[Fact]
		public void BytesConvertLittleEndian()
		{
			// {1, 2} reads as 0x0201 with the first byte lowest, and the string form prints that
			// value as hex.
			Assert.Equal(0x0201ul, HDTUtilities.ConvertByteArrayToUlong(new byte[] { 1, 2 }));
			Assert.Equal("0201", HDTUtilities.ConvertByteArrayToString(new byte[] { 1, 2 }));
			// The odd-length ABC is taken as 0xABC and stored low byte first: BC, then 0A.
			Assert.Equal(new byte[] { 0xBC, 0x0A }, HDTUtilities.ConvertStringToByteArray("ABC"));
			byte[] bytes = HDTUtilities.ConvertUlongToByteArray(0x1122334455667788);
			Assert.Equal(0x88, bytes[0]);
			Assert.Equal(0x1122334455667788ul, HDTUtilities.ConvertByteArrayToUlong(bytes));
			// A null array gives ulong.MaxValue.
			Assert.Equal(ulong.MaxValue, HDTUtilities.ConvertByteArrayToUlong(null));
		}
	}
}
