/*
 * Draws intersections as filled dots. Colour and size are kept in fields, and configuration
 * PropertyChanged events refresh those fields, so Render needs no configuration lookups.
 */
using System;
using Zennetia.SyraLor;
using System.Drawing;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Configuration;
using System.ComponentModel;

namespace zalnetec.awm.Maps.Rendering
{
    public class IntersectionRenderer
    {
        private IntersectionConfiguration config;
        private int pointSize;
        private SolidBrush brush;

        public IntersectionRenderer(IntersectionConfiguration config)
        {
            this.config = config;
            this.config.PropertyChanged += new PropertyChangedEventHandler(config_PropertyChanged);
            this.pointSize = this.config.IntersectionPointSize;
            this.brush = new SolidBrush(config.IntersectionPointColor);
        }

        /// <summary>
        /// Only the two named properties update fields; a colour change replaces the brush with a
        /// new one.
        /// </summary>
        private void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IntersectionPointColor"))
            {
                this.brush = new SolidBrush(config.IntersectionPointColor);
            }
            else if (e.PropertyName.Equals("IntersectionPointSize"))
            {
                this.pointSize = config.IntersectionPointSize;
            }
        }

        public void Render(Intersection intersection, Graphics graphics, RenderContext rc)
        {
            int posX;
            int posY = 0;
            rc.Map.LatLontoXY(out posX, out posY, intersection.Position);
            // Centres the dot on the projected position; size 6 at posX 100 starts at 97.
            graphics.FillEllipse(brush, (int)(posX - (pointSize / 2.0)), (int)(posY - (pointSize / 2.0)), pointSize, pointSize);
        }
    }
}
