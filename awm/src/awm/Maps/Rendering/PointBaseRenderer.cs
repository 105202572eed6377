using System.Collections.Generic;
using System.Drawing;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Transport;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    /// <summary>
    /// Draws the points of a track (waypoints, point route points) on the SyraLor map, each with
    /// the render configuration of its point type; types without a configuration are skipped.
    /// </summary>
    public class PointBaseRenderer
    {
        private readonly TrackBaseConfiguration config;

        public PointBaseRenderer(TrackBaseConfiguration config)
        {
            this.config = config;
        }

        public void Render<T>(IEnumerable<T> points, Graphics graphics, RenderContext rc) where T : PointBase
        {
            if (points == null)
                return;

            foreach (var point in points)
            {
                var typeConfiguration = config[point.Type];
                if (typeConfiguration == null)
                    continue;

                Point location = SyralorHelper.Convert(rc.Map, point.Position);
                typeConfiguration.Render(location.X, location.Y, graphics);
            }
        }
    }
}
