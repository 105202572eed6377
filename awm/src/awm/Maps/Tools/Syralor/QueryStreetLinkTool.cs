/*
 * Map tool that reports the street link under a click. Plain and key-modified clicks both
 * reverse-geocode the coordinate and raise Selected with the result's street link, or show an
 * error naming the click radius when nothing is found.
 */
using Zalnetec.Library.Controllers;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Syralor
{
    public class QueryStreetLinkTool : MapTool
    {
        public QueryStreetLinkTool() : base("Straßeninformationen aus dem Kartenmaterial abfragen")
        {
            StartupHint = "Klicken Sie auf eine Straße in der Karte";
            HelpPage = "Straßeninformationen aus dem Kartenmaterial abfragen";
        }

        public event DataEventHandler<StreetLink> Selected;
        protected void OnSelected(StreetLink item)
        {
            if (Selected != null)
                Selected(this, item);
        }

        /// <summary>
        /// Virtual, so a subclass can change how a clicked coordinate becomes a selection; both
        /// click handlers go through it.
        /// </summary>
        protected virtual void Select(LatLon c)
        {
            GeoCodeFull result = GeoCoder.ReverseGeoCodeFull(c);
            if (result != null)
            {
                OnSelected(result.StreetLink);
            }
            else
            {
                OnError("Es wurde kein Straßenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
            }
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            Select(c);
        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            Select(c);
        }
    }
}
