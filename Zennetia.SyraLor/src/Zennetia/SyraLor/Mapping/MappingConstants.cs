namespace Zennetia.SyraLor
{
	/// <summary>
	/// Zoom levels of tiled maps: at each level, the number of super tiles along each side of the
	/// world. Each level doubles the one before.
	/// </summary>
	internal static class MappingConstants
	{
		internal static readonly int[] LegacyZoomLevels = PowersOfTwo(16);

		internal static readonly int[] GeoStreamPreferredZoomLevels = PowersOfTwo(20);

		static int[] PowersOfTwo(int count)
		{
			var levels = new int[count];
			for (int i = 0; i < count; i++) levels[i] = 1 << i;
			return levels;
		}
	}
}
