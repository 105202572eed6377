/*
 * Holds one colored pie section and its count, rejecting negative counts; the constructor leaves
 * Proportion unset.
 */
using System;
using System.Drawing;

namespace NativeInterop
{
	internal class PieSlice
	{
		internal Color SectionColor;
		internal int Count;
		internal double Proportion;

		public PieSlice(Color sectionColor, int count)
		{
			if (count < 0)
			{
				throw new ArgumentException("Count should be >= 0");
			}
			SectionColor = sectionColor;
			Count = count;
		}
	}
}
