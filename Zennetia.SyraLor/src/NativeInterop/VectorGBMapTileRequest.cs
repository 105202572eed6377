/*
 * Specializes the base tile request for vector map tiles by overriding only its folder name and
 * request type; the constructor passes every argument straight to the base.
 */
namespace NativeInterop
{
    using System.Windows.Forms;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.GeoStream.Server;

    internal class VectorGBMapTileRequest : GBMapTileRequest
    {
        public VectorGBMapTileRequest(ITile tile, TileParams tileParams, Zennetia.SyraLor.Diagnostics.ILogger logger, MapStyle mapStyle) :
            base(tile, tileParams, logger, mapStyle)
        {
        }

        /// <summary>
        /// Fixed value, the same for every instance, so all vector tile requests share one folder.
        /// </summary>
        protected override string BaseFolder
        {
            get
            {
                return "VectorBaseMap";
            }
        }

        /// <summary>
        /// Constant request kind marking every instance as a vector request.
        /// </summary>
        public override TileRequestType TileRequestType
        {
            get
            {
                return TileRequestType.VectorGBMap;
            }
        }
    }
}
