/*
 * Tour-location editing tool that sets the hint and help page and defines how a new TourLocation
 * is built. The create, delete and move tools derive from it and switch off the operations they do
 * not offer.
 */
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Gis;

namespace zalnetec.awm.Maps.Tools.Geographic.Locations
{
    /// <summary>
    /// Tool for editing of <see cref="TourLocation"/>
    /// </summary>
    public class EditTourLocationTool : EditPointObjectTool<TourLocation>
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public EditTourLocationTool(ResourceManager resources) : base(resources)
        {
            StartupHint = "Mit Shift + Klick neue Tourstandorte erstellen, mit Strg + Klick einen ausgewählte Standorte verschieben, mit Alt + Klick löschen";
            HelpPage = "Tourstandorte bearbeiten";
        }

        /// <summary>
        /// This constructor passes only a name to the base and sets neither StartupHint nor
        /// HelpPage itself; the create tool uses it.
        /// </summary>
        public EditTourLocationTool() : base("Tourstandorte bearbeiten")
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Reverse-geocodes the clicked coordinate, uses the address text as the name, sets the
        /// position and marks the location active before handing it to OnCreated.
        /// </summary>
        protected override void CreateImplementation(Zennetia.SyraLor.LatLon c)
        {
            var loc = new TourLocation();
            loc.Address = new ZalnetecGeoCodingService().ReverseGeoCode(c);
            loc.Name = loc.Address.ToString();
            loc.Position = c;
            loc.IsActive = true;
            OnCreated(loc);
        }

        #endregion
    }
}
