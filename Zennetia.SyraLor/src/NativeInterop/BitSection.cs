/*
 * Describes one packed field by its lowest bit position (Shift) and its width in bits (Length).
 */
namespace NativeInterop {
	internal class BitSection {
		public readonly int Shift;
		public readonly int Length;

		public BitSection (int shift, int length)
		{
			Shift = shift;
			Length = length;
		}
	}
}
