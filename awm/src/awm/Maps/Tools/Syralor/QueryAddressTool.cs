/*
 * Map tool that looks up the address at a clicked point. A key-modified click reverse-geocodes the
 * coordinate and shows street, number, postal code, city and country as a message. It then
 * forward-geocodes that address to get a location, which Render marks with a red ring and dot. A
 * plain click only shows the hint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Syralor;
using Zennetia.SyraLor;
using Zalnetec.Library.Visuals.Extensions;
using System.Linq;

namespace zalnetec.awm.Maps.Tools.Syralor
{
    public class QueryAddressTool : MapTool
    {
        private Pen pen = new Pen(new SolidBrush("#FFCF1B1B".ToColor()), 3);

        private LatLon resolvedAddress;

        public QueryAddressTool():base("Adresse ermitteln")
        {
            StartupHint = "Verwenden Sie Strg + Klick um eine Adresse abzufragen";
            HelpPage = "Adresse_ermitteln";
        }

        public override void LeftMouseClick(Point p, LatLon c)
        {
            OnError(StartupHint);
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            // No modifier is checked, so a click with any key reaches the lookup.
            ResovleAddress(c);
        }

        private void ResovleAddress(LatLon c)
        {
            GeoCodeFull foundAddress = GeoCoder.ReverseGeoCodeFull(c);
            if (foundAddress != null)
            {
                // The street name and number are joined into one string and sent with city,
                // region, postal code and country to find the address's own location.
                GeocodeAddress[] result = GeoCoder.GeoCode(string.Format("{0} {1}", foundAddress.Address.PrimaryName, foundAddress.Address.Number), foundAddress.Address.City, foundAddress.Address.Region, foundAddress.Address.PostalCode, foundAddress.Address.Country);

                // When the forward geocode finds nothing, the earlier marker stays; when it finds
                // several results, only the first is used.
                if (result.Length > 0)
                    resolvedAddress = result.First().Location;

                OnMessage( "{0} {1}, {2} {3}, {4}", foundAddress.Address.PrimaryName, foundAddress.Address.Number, foundAddress.Address.PostalCode, foundAddress.Address.City, CountryNames.ToString(foundAddress.Address.Country));
                

            }
            else
            {
                OnError("Es konnte keine Adresse gefunden werden!");
            }
        }

        public override void Render(Graphics graphics, Zennetia.SyraLor.RenderContext rc)
        {
            if (resolvedAddress.IsValid)
            {    
                // The outer ring is 20 pixels across and the filled dot 8, both centred on the
                // converted screen point.
                Point p = SyralorHelper.Convert(rc.Map, resolvedAddress);
                graphics.DrawEllipse(pen, p.X - 10, p.Y - 10, 20, 20);
                graphics.FillEllipse(pen.Brush, p.X - 4, p.Y - 4, 8, 8);
            }
        }



    }
}
