/*
 * Builds a speed-limit vector tile for one vehicle by passing the stored VehicleSpec to the
 * renderer's routed-tile call.
 */
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.IO;
using Zennetia.SyraLor.Routing;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    ///     Speed limit vector superlayer using locally stored (in memory) map data.
    /// </summary>
    public class LocalMapSpeedLimitVectorSuperTile : LocalMapVectorSuperTile
    {
        readonly VehicleSpec vehicleSpec;

        public LocalMapSpeedLimitVectorSuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings, VehicleSpec spec)
            :base(superParams, mapType, renderer, cacheSettings)
        {
            vehicleSpec = spec;
        }

        protected override void CreateImages(MapStyle style)
        {
            var map = Map.MapObject as TileMapRenderer;
            // Zoom 1 passes 0 as the second argument and any other zoom passes 50. A
            // non-TileMapRenderer MapObject makes the as-cast null, so this call throws.
            Image = map.GetRoutedTile(1024, Params.Zoom == 1 ? 0 : 50, Params.LayerIndex, this.vehicleSpec);
        }
    }
}
