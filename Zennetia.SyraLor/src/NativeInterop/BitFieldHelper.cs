/*
 * Packs and unpacks integer fields at given bit positions inside a 32-bit int, and turns a packed
 * int into a big-endian byte array cut to a chosen width. The constraint structs read each field
 * from a block with ReadBits or ReadFlag. To rebuild a block they start from zero, call WriteBits
 * or WriteFlag once per field, and then pass the result to ToBigEndianBytes.
 */
namespace NativeInterop {
	using System;

	internal static class BitFieldHelper {
		public static int ReadBits (int blockValue, BitSection bitSection)
		{
			int mask = GetMask (bitSection.Length);
			// Shifts the section down to bit 0 and masks off everything above it; for example
			// shift 8, length 5 gives (v >> 8) & 31. Reading bit 31 of a negative int still yields
			// 0 or 1, because the mask drops the sign-extended bits.
			return (blockValue >> bitSection.Shift) & mask;
		}

		public static bool ReadFlag (int blockValue, BitSection bitSection)
		{
			return ToBool (ReadBits (blockValue, bitSection));
		}

		public static int WriteBits (int blockValue, int value, BitSection bitSection)
		{
			int mask = GetMask (bitSection.Length);
			int bitSectionValue = mask << bitSection.Shift;
			// Clears the section's bits in blockValue, then ORs in the shifted value; value is not
			// masked, so callers must keep it within Length bits or it lands in neighbouring
			// fields.
			return (blockValue & ~bitSectionValue) | (value << bitSection.Shift);
		}

		public static int WriteFlag (int blockValue, bool value, BitSection bitSection)
		{
			return WriteBits (blockValue, ToInt (value), bitSection);
		}

		public static byte[] ToBigEndianBytes (int blockValue, int blockByteLength)
		{
			var bytes = BitConverter.GetBytes (blockValue);
			if (BitConverter.IsLittleEndian) {
				Array.Reverse (bytes);
			}
			// Keeps the last blockByteLength bytes, which after the reversal are the least
			// significant ones; for 3, byte 0 (the top byte) is dropped.
			bytes = GetRange (bytes, sizeof (Int32) - blockByteLength, sizeof (Int32));
			return bytes;
		}
		

		private static int GetMask (int length)
		{
			// For length 5, 1 << 5 is 32, minus 1 gives 31 (binary 11111).
			return (1 << length) - 1;
		}

		private static T [] GetRange<T> (T [] array, int index, int count)
		{
			// count is treated as an exclusive end index, not a length, so the copy covers
			// array[index] up to array[count - 1].
			int range = count - index;
			T [] subArray = new T [range];
			for (int i = 0; i < range; i++) {
				subArray [i] = array [i + index];
			}

			return subArray;
		}

		private static int ToInt (bool value)
		{
			return value ? 1 : 0;
		}

		private static bool ToBool (int value)
		{
			return value != 0;
		}
	}
}
