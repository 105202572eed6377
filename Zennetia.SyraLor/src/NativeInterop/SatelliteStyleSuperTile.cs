/*
 * Renders a raster super tile by assigning the given style to the map, preparing tile mapping,
 * turning on the satellite parameter when the style declares it, then creating the images.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream;

namespace NativeInterop
{
    internal class SatelliteStyleSuperTile : Zennetia.SyraLor.GeoStream.Server.RasterSuperTile
    {
        private const string kSatParameter = "satellite";
        public SatelliteStyleSuperTile(Zennetia.SyraLor.GeoStream.Server.SuperTileParams superTileParams, Zennetia.SyraLor.GeoStream.Server.TileCacheSettings tileCacheSettings) : base(superTileParams, tileCacheSettings)
        {
        }

        protected override void DoRender(MapStyle style)
        {
            Map.Style = style;
            PrepareForTileMapping(null);
            // if we are using satelite styles
            if (Map.Style.HasParameter(kSatParameter))
            {
                // Styles that don't declare this parameter are left unchanged, and this runs
                // before CreateImages so the images use the new value.
                Map.Style.SetParameter(kSatParameter, true);
            }

            CreateImages(style);
        }
    }
}
