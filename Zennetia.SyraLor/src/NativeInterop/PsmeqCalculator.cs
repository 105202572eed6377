namespace NativeInterop
{
	/// <summary>
	/// The pixel size in meters at the equator (PSMEQ) of a tiled view: the view's Zoom picks the
	/// entry of Zooms that gives the number of super tiles along the world, and the view's width
	/// is one super tile.
	/// </summary>
	internal class PsmeqCalculator
	{
		const double EquatorMeters = 40075016.686;
		readonly MapViewState state;

		internal PsmeqCalculator(MapViewState state)
		{
			this.state = state;
		}

		internal double Psmeq
		{
			get
			{
				double superTilesPerSide = state.Zoom;
				int index = (int)state.Zoom;
				if (state.Zooms != null && index >= 0 && index < state.Zooms.Length)
					superTilesPerSide = state.Zooms[index];
				return EquatorMeters / (superTilesPerSide * state.Size.Width);
			}
		}
	}
}
