/*
 * Map tool for collection points that builds on the generic point editing tool. It adds an address
 * message after selection, creates new points with a default type and a reverse-geocoded address,
 * and asks for the deletion of the nearest point. Results leave through OnCreated and
 * OnDeleteRequested; the point is not stored here.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Waste.CollectionPoints;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Waste.CollectionPoints
{
    public class EditCollectionPointsTool : EditPointObjectTool<CollectionPoint>
    {
        public EditCollectionPointsTool(ResourceManager resources) : base(resources)
        {
            RenderSelected = true;
            Name = "Sammelstellen erstellen, verschieben und löschen Syralor";
            HelpPage = "Sammelstellen erstellen, verschieben und löschen";
            StartupHint = "Klicken zum Auswählen, Shift+Klick zum Erstellen, Strg+Klick Verschieben und Alt+Klick zum Löschen, AltGr+Klick für den Bearbeiten Dialog";
        }

        /// <summary>
        /// This constructor sets no Name or HelpPage, unlike the one that takes resources.
        /// </summary>
        public EditCollectionPointsTool() : base("Sammelstellen erstellen, verschieben und löschen")
        {
            RenderSelected = true;
            StartupHint = "Klicken zum Auswählen, Shift+Klick zum Erstellen, Strg+Klick Verschieben und Alt+Klick zum Löschen, AltGr+Klick für den Bearbeiten Dialog";
        }

        protected override void SelectImplementation(LatLon c)
        {
            // The base selection runs first; the message then reflects its result, either the
            // selected address or the hint.
            base.SelectImplementation(c);
            if (SelectedObject != null)
                OnMessage(SelectedObject.Address.ToString());
            else
                OnMessage(this.StartupHint);
        }

        protected override void CreateImplementation(LatLon c)
        {
            var cp = CollectionPointHelper.Create(); 
            cp.Position = c;
            // Uses the first type in the Privat category; if there is none, FirstOrDefault leaves
            // Type null.
            cp.Type = resources.GetAll<CollectionPointType>(t => t.Category == CollectionPointTypeCategory.Privat).FirstOrDefault();
            AddressInformation address = new Gis.ZalnetecGeoCodingService(100).ReverseGeoCode(c);
            // With an invalid address, the point keeps its default address and name and is still
            // created.
            if (address.IsValid())
            {
                cp.Address = address;
                // The address is corrected in place for the configured default country before the
                // name is derived from the point.
                new AddressHelper().AutoCorrectWritingStyleForCulture(cp.Address, Configuration.PrisatraLibraryConfiguration.Instance.DefaultCountryCode);
                cp.Name = cp.ToString();
            }

            OnCreated(cp);
        }

        protected override void DeleteImplementation(LatLon c)
        {
            // Only candidates within ClickRadius are considered; a click with none in range does
            // nothing and shows no message.
            var colPoint = GisExtensions.GetNearestPoint(c, Candidates, ClickRadius);
            if (colPoint != null)
            {
                // Deletion is only requested; removing the point is left to the event's handlers.
                OnDeleteRequested(colPoint);
            }
        }

        protected override void MoveImplementation(LatLon c)
        {
            base.MoveImplementation(c);
        }
    }
}
