using System.Drawing;
using System.Drawing.Drawing2D;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Syralor;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    /// <summary>
    /// Draws a region on the SyraLor map: the area filled with the region's color (its alpha
    /// included), the outline and the corner points opaque. Sizes follow the region
    /// configuration unless the region ignores the user configuration (then 4 and 2 pixels).
    /// </summary>
    public class RegionRenderer
    {
        public void Render(GeographicRegion region, Graphics graphics, RenderContext rc)
        {
            if (region == null || region.Count == 0)
                return;

            var config = PrisatraLibraryConfiguration.Instance.Regions;
            int pointSize = region.IgnoreUserConfiguration ? 4 : config.PointSize;
            int lineThickness = region.IgnoreUserConfiguration ? 2 : config.LineThickness;
            var opaque = Color.FromArgb(255, region.Color);

            Point[] points = SyralorHelper.Convert(rc.Map, region.GetCoordinates());

            // A region under construction may have fewer than three corners; then only its
            // lines and points are drawn.
            if (points.Length > 2)
            {
                using (var brush = new SolidBrush(region.Color))
                    graphics.FillPolygon(brush, points);
            }

            if (points.Length > 1 && lineThickness > 0)
            {
                using (var pen = new Pen(opaque, lineThickness) { LineJoin = LineJoin.Round })
                {
                    if (points.Length > 2)
                        graphics.DrawPolygon(pen, points);
                    else
                        graphics.DrawLines(pen, points);
                }
            }

            if (pointSize > 0)
            {
                using (var brush = new SolidBrush(opaque))
                {
                    foreach (var p in points)
                        graphics.FillEllipse(brush, p.X - pointSize / 2f, p.Y - pointSize / 2f, pointSize, pointSize);
                }
            }
        }
    }
}
