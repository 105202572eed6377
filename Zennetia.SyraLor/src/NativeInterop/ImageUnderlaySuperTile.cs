using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// A super tile of the map drawn in a style meant to lie over an image underlay; it renders
	/// like any styled raster tile.
	/// </summary>
	internal class ImageUnderlaySuperTile : StyledRasterTile
	{
		public ImageUnderlaySuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
			: base(superParams, mapType, renderer, cacheSettings)
		{
		}
	}
}
