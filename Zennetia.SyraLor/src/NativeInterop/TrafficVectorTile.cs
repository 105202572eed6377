/*
 * Vector traffic tile request whose cache path includes the update time in ticks, so tiles built
 * for different traffic updates never share a path. The cached super-tile expires at maxUpdateTime
 * plus the client max age.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class TrafficVectorTile : VectorGBMapTileRequest
    {
        private readonly TimeSpan responseMaxAge;
        private readonly DateTime maxUpdateTime;

        public override TileRequestType TileRequestType
        {
            get { return TileRequestType.VectorTraffic; }
        }

        public TrafficVectorTile(ITile router, TileParams tileParams, ILogger logger, MapStyle style, DateTime maxUpdateTime, String outputFormat, TimeSpan clientMaxAge)

            : base(router, tileParams, logger, style)
        {
            this.responseMaxAge = clientMaxAge;
            ResponseMaxAge = responseMaxAge;
            this.maxUpdateTime = maxUpdateTime;
            // The base path is built after the base constructor has run, because it uses the
            // style, the dataset hash and the request parameters that the base class holds.
            _basePath = string.Format("{0}/{1}/{2}/{3}/{4}/TrafficVectorTiles", _style.ShortId, DatasetHash, outputFormat, GetParameterString(requestParameters), maxUpdateTime.Ticks);
        }

        protected override SuperTile GetSuperTile()
        {
            TileCacheSettings settings = new TileCacheSettings
            {
                Key = RequestKey,
                Expiry = maxUpdateTime + responseMaxAge,
                TileRequestType = TileRequestType,
                IsSeeding = IsSeedingRequest
            };

            return GetSuperTile(requestParameters, String.Empty, null, settings);
        }

    }

}
