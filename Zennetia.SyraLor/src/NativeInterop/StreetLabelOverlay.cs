using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// A super tile holding only the street labels, drawn as an overlay for imagery.
	/// </summary>
	internal class StreetLabelOverlay : StyledRasterTile
	{
		public StreetLabelOverlay(SuperTileParams superParams, TileCacheSettings cacheSettings)
			: base(superParams, MapType.MapOverlay, null, cacheSettings)
		{
		}
	}
}
