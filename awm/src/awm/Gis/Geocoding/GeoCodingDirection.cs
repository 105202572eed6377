using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Gis.Geocoding
{
    /// <summary>
    /// Richtung der Geocodierung
    /// </summary>
    public enum GeoCodingDirection
    {
        /// <summary>
        /// Ermittlung von einer Adresse auf die entsprechende Koordinate
        /// </summary>
        Adressberechnung = 0,
        /// <summary>
        /// Ermittlung einer Koordinate auf die entsprechende Adresse
        /// </summary>
        Positionsberechnung = 1
    }
}
