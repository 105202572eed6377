using System.Runtime.InteropServices;

namespace NativeInterop
{
	/// <summary>
	/// The arrow settings as handed to native line drawing: an ARGB color and sizes in pixels.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct NativeArrowProperties
	{
		public int Color;
		public int Length;
		public int Width;
		public int Spacing;
	}
}
