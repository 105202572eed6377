/*
 * Renders a vector super tile from traffic data by asking the map's TileMapRenderer for a
 * 1024-pixel traffic tile for this tile's layer.
 */
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
	internal class TrafficSuperTile : LocalMapVectorSuperTile
	{
		private readonly Traffic traffic;

		public TrafficSuperTile(SuperTileParams superTileParams, MapType mapType, Zennetia.SyraLor.IMapRenderer mapRenderer, TileCacheSettings cacheSettings, Traffic traffic) : base(superTileParams, mapType, mapRenderer, cacheSettings)
		{
			this.traffic = traffic;
		}

		protected override void CreateImages(Zennetia.SyraLor.MapStyle style)
		{
			// Passes 0 at zoom 1 and 50 at every other zoom. Map.MapObject must be a
			// TileMapRenderer, or the as-cast yields null and this call throws.
			Image = (Map.MapObject as TileMapRenderer).GetTrafficTile(1024, Params.Zoom == 1 ? 0 : 50, Params.LayerIndex, traffic);
		}
	}
}
