/*
 * Draws dump locations and general locations, each as an optional region, marker and name label.
 * Every part is switched by a property that starts true. Both Render overloads draw the region
 * first so the marker and text lie above it, and both project the position once through rc.Map.
 * The label font follows the Locations configuration's FontSize through a PropertyChanged handler.
 */
using System;
using Zennetia.SyraLor;
using System.Drawing;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Configuration;
using System.ComponentModel;
using Rectangle = System.Drawing.Rectangle;

namespace zalnetec.awm.Maps.Rendering
{
    public class LocationRenderer
    {
        public LocationRenderer()
        {
            RenderLocation = true;
            RenderName = true;
            RenderRegion = true;

            PrisatraLibraryConfiguration.Instance.Locations.PropertyChanged += configuration_PropertyChanged;
        }

        /// <summary>
        /// Only FontSize rebuilds the font; family and bold style are kept from the current font.
        /// </summary>
        private void configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FontSize")
            {
                this.nameFont = new Font(nameFont.FontFamily, PrisatraLibraryConfiguration.Instance.Locations.FontSize, nameFont.Style);
            }
        }

        public bool RenderLocation{get;set;}
        public bool RenderName {get;set;}
        public bool RenderRegion {get;set;}

        /// <summary>
        /// Initial size comes from configuration when the renderer is constructed.
        /// </summary>
        Font nameFont = new Font(FontFamily.GenericSansSerif, PrisatraLibraryConfiguration.Instance.Locations.FontSize, FontStyle.Bold);
        RegionRenderer regionRenderer = new RegionRenderer();


        public void Render(DumpLocation location, Graphics graphics, RenderContext rc)
        {
            if (RenderRegion && location.Region != null)
            {
                regionRenderer.Render(location.Region, graphics, rc);
            }

            if (RenderLocation || RenderName)
            {
                int x = 0;
                int y = 0;
                rc.Map.LatLontoXY(out x, out y, location.Position);
                int imgWidth = 0;
                int imgHeight = 0;
                if (RenderLocation)
                {
                    if (location.Type != null && location.Type.Icon != null)
                    {
                        // Icons shrink by 1/sqrt(zoom/2) but never grow past their native size: a
                        // 32 px icon at zoom 8 becomes 16 px, and at zoom 1 the quotient 45 is
                        // capped to 32.
                        imgWidth = Math.Min(location.Type.Icon.Width, (int)(location.Type.Icon.Width / Math.Sqrt(rc.Map.Zoom / 2.0)));
                        imgHeight = Math.Min(location.Type.Icon.Height, (int)(location.Type.Icon.Height / Math.Sqrt(rc.Map.Zoom / 2.0)));
                        // Offsets by half the scaled size so the icon is centred on the position.
                        graphics.DrawImage(location.Type.Icon, x-(int)(imgWidth/2.0), y-(int)(imgHeight/2.0), imgWidth, imgHeight);
                    }
                    else
                    {
                        // Without an icon an 8 px black dot is drawn and imgWidth stays 0, so the
                        // name starts at the centre.
                        graphics.FillEllipse(Brushes.Black, new Rectangle(new Point(x - 4, y - 4), new Size(8, 8)));
                    }
                }
                if (RenderName)
                {
                    // Starts the label at the icon's right edge, with y as the top of the text.
                    graphics.DrawString(location.Name, nameFont, Brushes.Black, new PointF(x + (float)(imgWidth / 2.0), (float)y));
                }
            }
        }

        /// <summary>
        /// General locations always use the 8 px dot and place the label 10 px right of centre,
        /// whatever the dot's size.
        /// </summary>
        public void Render(Location location, Graphics graphics, RenderContext rc)
        {
            if (RenderRegion && location.Region != null)
            {
                regionRenderer.Render(location.Region, graphics, rc);
            }

            if (RenderLocation || RenderName)
            {
                int x = 0;
                int y = 0;
                rc.Map.LatLontoXY(out x, out y, location.Position);

                if (RenderLocation)
                {
                    graphics.FillEllipse(Brushes.Black, new Rectangle(new Point(x-4,y-4), new Size(8,8)));
                }
                if (RenderName)
                {
                    graphics.DrawString(location.Name, nameFont, Brushes.Black, new PointF(x+10, (int)y));
                }
            }
        }
    }
}
