namespace Zennetia.SyraLor.GeoStream.Server.Facade {
    /// <summary>
    /// The address of a reverse geocoding answer of the facade, in the form the facade's clients
    /// read it.
    /// </summary>
    public class FacadeAddress {
        public ResultType ResultType { get; set; }
        public string FormattedAddress { get; set; }
        public string StreetNumber { get; set; }
        public string Street { get; set; }
        public RegionInfo[] Subregions { get; set; }
        public string PostalCode { get; set; }
        public RegionInfo[] Regions { get; set; }
        public IsoCountry Country { get; set; }
        public LocationPrecision LocationPrecision { get; set; }
        public FacadeLatLon Location { get; set; }
        public FacadeLatLon Intersection { get; set; }
    }
}
