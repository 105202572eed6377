/*
 * Renders a raster super-tile with a given map style and reports how long the work took. DoRender
 * puts the tile and style into a small context object. Its ApplyStyle sets the style on the tile's
 * map, turns on the polygon-hiding parameter and prepares the tile with its renderer. It then
 * replaces the tile's image array with bitmap copies of the map's tile images.
 */
namespace NativeInterop
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.GeoStream.Server;
    using Zennetia.SyraLor.Util;

    internal class StyledRasterTile : Zennetia.SyraLor.GeoStream.Server.RasterSuperTile
    {
        public StyledRasterTile()
        {
        }

        public StyledRasterTile(SuperTileParams superTileParams, MapType maptype, IMapRenderer renderer, TileCacheSettings settings) : base(superTileParams, maptype, renderer, settings)
        {
        }

        protected override void DoRender(MapStyle style)
        {
            var context = new StyleRenderContext();
            context.Tile = this;
            context.Style = style;
            // ApplyStyle and RecordRenderTime are both passed to Timing.Measure, and
            // RecordRenderTime takes the elapsed TimeSpan.
            Timing.Measure(context.ApplyStyle, RecordRenderTime);
        }

        private void RecordRenderTime(TimeSpan elapsed)
        {
            StatsRecorder.RecordRenderTime(elapsed);
        }

        private sealed class StyleRenderContext
        {
            public MapStyle Style;
            public StyledRasterTile Tile;

            public StyleRenderContext()
            {
            }

            internal void ApplyStyle()
            {
                Tile.Map.Style = Style;
                // This runs after the assignment above, so the parameter is set on the style
                // object just placed on the map.
                Tile.Map.Style.SetParameter("Hide_Polygons", true);
                Tile.PrepareForTileMapping(Tile._renderer);
                // The map object must be a RasterMap. Each image is copied through a converter
                // that is built on first use and kept in a static field.
                Tile.tileImages = ArrayUtils.ConvertAll<ImageTile, ImageTile>((Tile.Map.MapObject as RasterMap).GetTileImages(), StyledRasterTile.TileCopier.Converter ?? (StyledRasterTile.TileCopier.Converter = new Zennetia.SyraLor.Util.Function<ImageTile, ImageTile>(StyledRasterTile.TileCopier.Instance.CopyTile)));
            }
        }

        [Serializable]
        private sealed class TileCopier
        {
            public static Zennetia.SyraLor.Util.Function<ImageTile, ImageTile> Converter;
            public static readonly StyledRasterTile.TileCopier Instance = new StyledRasterTile.TileCopier();

            internal ImageTile CopyTile(ImageTile tile)
            {
                // new Bitmap(Image) copies the pixels into a separate bitmap, and the tile's
                // IsBlank flag is carried over.
                return new ImageTile((Image)new Bitmap(tile.Image), tile.IsBlank);
            }
        }
    }
}
