/*
 * Renders a super tile through an ExternalImageryRenderer and reports a timestamp taken from the
 * fetched imagery's issue time and update interval, not the base timestamp. DoRender runs inside
 * Timing.Measure. For a LocalMap renderer it enables the satellite style parameter if the style
 * has one, then builds images through the tile-mapping path. Otherwise it wraps the fetched image
 * in a single ImageTile. Both branches then replace expiryTime with the clamped expiry, and the
 * timing callback records generate statistics chosen by the style flag and the renderer's map
 * type.
 */
using System;
using System.Web;
using System.Drawing.Imaging;

using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	///     A raster superlayer based on a global satellite image renderer.
	/// </summary>
	internal class SatelliteSuperTile : RasterSuperTile
	{
        private const string SatelliteStyleParameter = "satellite";

	    private readonly bool _renderHybridMap;
	    private TimeSpan _lifetime;
	    /// <summary>
	    /// Holds the base timestamp captured at construction until DoRender replaces it with
	    /// ClampExpiry's result; the Timestamp override returns this value.
	    /// </summary>
	    private DateTime expiryTime;

	    /// <summary>
	    /// Set only when a LocalMap render finds the satellite parameter in the style; the timing
	    /// callback reads it to decide whether an overlay generate is recorded.
	    /// </summary>
	    internal bool HasSatelliteStyle;

		public SatelliteSuperTile(SuperTileParams superParams, IMapRenderer renderer, MapType mapType, TileCacheSettings cacheSettings, bool renderHybridMap)
			: base(superParams, mapType, renderer, cacheSettings)
		{
		    _renderHybridMap = renderHybridMap;
            expiryTime = base.Timestamp;
		    _lifetime = cacheSettings.Lifetime;
        }

	    internal override DateTime Timestamp
	    {
	        get { return expiryTime; }
	    }

		#region Method interceptor overrides

		protected override void DoRender(MapStyle style)
		{
	        Timing.Measure(() =>
	        {
                // A direct cast, so a renderer of any other type throws InvalidCastException here.
                var renderer = (ExternalImageryRenderer)_renderer;

                DateTime issuedTimestamp;
                TimeSpan updateInterval;
                bool imageFlag;
                // In the LocalMap branch, this call's out values are the ones passed to
                // ClampExpiry; its returned image is discarded.
                renderer.FetchImage(_renderHybridMap, out imageFlag, out issuedTimestamp, out updateInterval);

                Map.Style = style;

                if (renderer.RendererMapType == MapType.LocalMap)
                {
                    if (Map.Style.HasParameter(SatelliteStyleParameter))
                    {
                        Map.Style.SetParameter(SatelliteStyleParameter, true);
                        HasSatelliteStyle = true;
                    }

                    PrepareForTileMapping(renderer);
                    CreateImages(style);
                }
                else
                {
                    if (Map.Style.HasParameter("tileserver"))
                    {
                        Map.Style.SetParameter("tileserver", true);
                    }

                    var map = renderer.FetchImage(_renderHybridMap, out imageFlag, out issuedTimestamp, out updateInterval);
                    tileImages =  new[]{ new ImageTile(map) };
                }

	            expiryTime = ExternalTileRequest.ClampExpiry(_lifetime, issuedTimestamp, updateInterval);
	        },
                timeTaken =>
                {
                    StatsRecorder.RecordSatelliteGenerate(timeTaken);

                    if (HasSatelliteStyle)
                    {
                        StatsRecorder.RecordOverlayGenerate();
                    }

                    if (((ExternalImageryRenderer)_renderer).RendererMapType != MapType.LocalMap)
                    {
                        StatsRecorder.RecordBaseMapGenerate();
                    }
                });
		}

		#endregion
	}
}
