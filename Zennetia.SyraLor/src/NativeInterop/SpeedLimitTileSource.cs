/*
 * Request for speed-limit vector tiles, built on VectorGBMapTileRequest: it lets responses be
 * cached for ten minutes and reports its type as SpeedLimits.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
  internal class SpeedLimitTileSource : VectorGBMapTileRequest
  {
    public SpeedLimitTileSource(ITile tile, TileParams tileParams, ILogger logger, MapStyle style, Zennetia.SyraLor.Routing.VehicleSpec vehicleSpec) :
      base(tile, tileParams, logger, style)
    {
      ResponseMaxAge = TimeSpan.FromMinutes(10);

      // The path holds the style, dataset hash, vehicle spec hash and request parameters, so tiles
      // that differ in any of them get different paths.
      _basePath = string.Format("{0}/{1}/{2}/{3}/SpeedLimitVectorTiles",
        _style.ShortId,
        DatasetHash,
        vehicleSpec.GetHashCode(),
        GetParameterString(requestParameters));
    }

    public override TileRequestType TileRequestType
    {
      get { return TileRequestType.SpeedLimits; }
    }
  }
}
