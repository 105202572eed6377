namespace zalnetec.Road_Network.Objects.Geo
{
    /// <summary>
    /// Represents latitude and longitude coordinates.
    /// </summary>
    public interface ILatLon
    {
        /// <summary>
        /// Latitude in Degrees
        /// </summary>
        double Latitude { get; set; }

        /// <summary>
        /// Longitude in Degrees
        /// </summary>
        double Longitude { get; set; }
	}
}
