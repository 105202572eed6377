using System.Drawing;
using NativeInterop;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// How arrows are drawn along a line: their color, length and head width in pixels, and the
	/// gap between them.
	/// </summary>
	public class ArrowProperties
	{
		public Color Color { get; set; }
		public int Length { get; set; }
		public int Width { get; set; }
		public int Spacing { get; set; }

		internal static ArrowProperties FromNative(NativeArrowProperties properties)
		{
			return new ArrowProperties
			{
				Color = Color.FromArgb(properties.Color),
				Length = properties.Length,
				Width = properties.Width,
				Spacing = properties.Spacing
			};
		}
	}
}
