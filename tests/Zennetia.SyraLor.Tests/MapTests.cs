using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NativeInterop;
using Xunit;
using Zennetia.SyraLor.Clustering;
using Zennetia.SyraLor.DataSources;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.Mapping;
using Zennetia.UI;

namespace Zennetia.SyraLor.Tests
{
    public class MapTests
    {
        static readonly LatLon Stephansplatz = new LatLon(48.2085, 16.3731);
        static readonly LatLon Karlsplatz = new LatLon(48.2003, 16.3699);

        [Fact]
        public void MapImageShowsTheRouteOverTheBackground()
        {
            using (var map = new Map(new LatLon(48.2044, 16.3715), 256, 256, 1))
            {
                map.Renderer = new ArrowRenderer(Color.Red, 5, new ArrowProperties { Color = Color.Red, Length = 0 }) { LatLons = new[] { Stephansplatz, Karlsplatz } };
                Bitmap image;
                using (var png = new MemoryStream())
                {
                    using (Image drawn = map.GetMap())
                        drawn.Save(png, ImageFormat.Png);
                    png.Position = 0;
                    image = new Bitmap(png);
                }

                int x, y;
                map.LatLontoXY(out x, out y, new LatLon(48.2044, 16.3715));
                Assert.Equal(new Point(128, 128), new Point(x, y));
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(x, y).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), image.GetPixel(5, 5).ToArgb());

                // Screen and map positions convert both ways.
                LatLon back = map.XYtoLatLon(x, y);
                Assert.InRange(back.Lat, 48.2043, 48.2045);
                Assert.InRange(back.Lon, 16.3714, 16.3716);
            }
        }

        [Fact]
        public void MapImageIsDrawnForARouteOfOneCoordinate()
        {
            using (var map = new Map(new LatLon(48.2044, 16.3715), 256, 256, 1))
            {
                map.Renderer = new ArrowRenderer(Color.Red, 5, new ArrowProperties { Color = Color.Red, Length = 0 }) { LatLons = new[] { Stephansplatz } };
                using (Image drawn = map.GetMap())
                    Assert.Equal(256, drawn.Width);
            }
        }

        [Fact]
        public void StyleVersionOfTwoPartsIsCloned()
        {
            var version = new Mapping.VectorStyles.VectorStyleVersion("2.1");
            var copy = version.Clone();

            Assert.Equal(version, copy);
            Assert.NotSame(version, copy);
        }

        [Fact]
        public void ClusteringIsRefusedByTheLicenceAfterItsArgumentsAreChecked()
        {
            using (var map = new Map(Stephansplatz, 256, 256, 1))
            {
                var features = new IPointFeature[] { new SimpleFeature(Stephansplatz, "bin"), new SimpleFeature(Karlsplatz, "bin") };
                var clustering = new ColumnClustering();
                Assert.Throws<ArgumentNullException>(() => clustering.CalculateClusters(null, features, new ClusterVisualizationDot()));
                Assert.Throws<InvalidLicenseException>(() => clustering.CalculateClusters(map, features, new ClusterVisualizationDot()));
            }
        }

        [Fact]
        public void NearbyFeaturesShareAGridCell()
        {
            var grid = new FeatureGrid(100, new ClusterSettings(new Size(20, 20), new Size(8, 8)));
            grid.AddFeature(new SimpleFeature(Stephansplatz, "bin"), new Point(45, 19));
            grid.AddFeature(new SimpleFeature(Stephansplatz, "bin"), new Point(41, 2));
            grid.AddFeature(new SimpleFeature(Karlsplatz, "bin"), new Point(5, 5));

            Assert.Equal(2, grid.CellValues.Count);
            Assert.Equal(2, grid[new Point(2, 0)].NumberOfFeatures);
            Assert.Equal(1, grid[new Point(0, 0)].NumberOfFeatures);
            Assert.Equal(new Point(8, 7), new ClusterBuilder(grid, 4, new ClusterSettings(new Size(20, 20), new Size(8, 8))).SnapToGrid(new Point(9, 8)));
        }

        [Fact]
        public void MapControlInAFormIsRefusedByTheLicence()
        {
            // WinForms under Mono needs an X display (Xvfb, see .ci/run).
            using (var form = new System.Windows.Forms.Form())
            {
                var refused = Assert.Throws<InvalidLicenseException>(() => form.Controls.Add(new MapCtrl()));
                Assert.Equal("Failed to validate license", refused.Message);
                Assert.Empty(form.Controls);
            }
        }

        [Fact]
        public void LayoutXmlKeepsTheSiblingsOfAnElementWithAnEndTag()
        {
            var root = (ControlBase)XmlLoader.CreateLayout("<ControlBase xmlns='Zennetia.UI'>" +
                "<Button xmlns='System.Windows.Forms' Name='ok'></Button><Button xmlns='System.Windows.Forms' Name='cancel'/>" +
                "</ControlBase>", null);

            Assert.Equal(2, root.Controls.Count);
            Assert.NotNull(root.FindChild("cancel"));
        }

        [Fact]
        public void SplitsAreArrangedWithTheirMarginsInTheirOwnSlots()
        {
            var panel = (Zennetia.UI.Panel)XmlLoader.CreateLayout("<Panel xmlns='Zennetia.UI' Format='Columns'><Splits>" +
                "<Split ColumnPixels='100'/><Split ControlInfo.HorizontalAlignment='Right' ControlInfo.Width='50'/>" +
                "</Splits></Panel>", null);
            Split first = panel.GetSplit(0), second = panel.GetSplit(1);
            // top, left, bottom, right
            panel.SplitRoot.GetInfo(first).Margins = new[] { 0, 5, 0, 10 };

            panel.Bounds = new System.Drawing.Rectangle(0, 0, 300, 100);
            panel.ReLayout();
            panel.SplitRoot.ReLayout();

            // 100 pixels plus both margins take 115; the expander gets the remaining 185.
            Assert.Equal(new System.Drawing.Rectangle(5, 0, 100, 100), first.Bounds);
            Assert.Equal(new System.Drawing.Rectangle(250, 0, 50, 100), second.Bounds);
        }

        class TappedKeyboard : Keyboard
        {
            internal void Tap(int x, int y)
            {
                OnMouseDown(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0));
            }
        }

        [Fact]
        public void PinPadTypesItsKeysButNotItsBlankSlot()
        {
            using (var pinPad = new TappedKeyboard { Type = KeyboardType.Numeric, Size = new Size(300, 400) })
            {
                pinPad.Tap(50, 50);
                pinPad.Tap(150, 350);

                Assert.Equal("1", pinPad.Text);
            }
        }

        [Fact]
        public void GeofenceIsRefusedByTheLicence()
        {
            Assert.Throws<InvalidLicenseException>(() => new PolygonFence());
        }

        [Theory]
        [InlineData(48.20, 16.37, true)]
        [InlineData(48.25, 16.37, false)]
        [InlineData(48.20, 16.40, false)]
        public void BoundingBoxContainsWhatFencesTest(double lat, double lon, bool inside)
        {
            var box = new BoundingBox(Stephansplatz, Karlsplatz, new LatLon(48.19, 16.36));
            Assert.Equal(inside, box.Contains(new LatLon(lat, lon)));
        }

        [Fact]
        public void DeletingTheSelectedVertexTwiceDeletesItAndThenItsPredecessor()
        {
            LatLon[] p = { new LatLon(48.20, 16.36), new LatLon(48.20, 16.38), new LatLon(48.21, 16.39), new LatLon(48.22, 16.37), new LatLon(48.21, 16.35) };
            var shape = new Zennetia.SyraLor.ShapeUI.PolygonEntity(null, new Zennetia.SyraLor.Geometry.Polygon(new Zennetia.SyraLor.Geometry.LineString(p[0], p[1], p[2], p[3], p[4], p[0])));
            shape.MoveVertex(3, p[3]);

            shape.DeleteVertex();
            shape.DeleteVertex();

            Assert.Equal(new[] { p[0], p[1], p[4] }, shape.GetPoints());
        }

        [Fact]
        public void SuperTileDiscardedForMemoryIsNoLongerServedFromTheCache()
        {
            // The worker pools size themselves by this variable, which Windows sets.
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
            // A rendered map super tile with a minute to live, as TileRequest caches it.
            var settings = new GeoStream.Server.TileCacheSettings { Key = "CountryResolver_0-0-1-256", Lifetime = TimeSpan.FromMinutes(1) };
            var superTile = new CountryResolver(new GeoStream.Server.SuperTileParams(new GeoStream.Server.TileParams("0,0,1,256,1", null, null)), GeoStream.Server.MapType.LocalMap, null, settings);
            superTile.StatsRecorder = RequestStatsRecorder.CreateRecorderByTileType(GeoStream.Server.TileType.Raster);
            superTile.Render(MapStyle.TransparentStyle.Clone());
            var cache = new SuperTileCache();
            cache.Add(superTile);

            Assert.True(cache.DiscardOneSuperTile());
            GeoStream.Server.SuperTile found;
            Assert.False(cache.TryGetSuperTile(settings.Key, out found));
        }
    }
}
