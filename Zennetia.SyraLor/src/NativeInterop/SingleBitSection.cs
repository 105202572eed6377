/*
 * A one-bit BitSection at the given position, used for boolean flags.
 */
namespace NativeInterop {
	internal class SingleBitSection : BitSection {
		public SingleBitSection (int shift) : base(shift, 1)
		{
		}
	}
}
