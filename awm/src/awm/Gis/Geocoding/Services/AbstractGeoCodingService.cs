using Zalnetec.Library.Controllers;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using Zennetia.SyraLor;

namespace zalnetec.awm.Gis.Geocoding.Services
{
    /// <summary>
    /// Base for geocoding backends; callers expect empty results rather than exceptions for
    /// not-found addresses.
    /// </summary>
    public abstract class AbstractGeoCodingService : Verbose
    {

        /// <summary>
        /// Liefert die Adressinformationen zu <paramref name="position"/>.
        /// Wurde keine Adresse gefunden wird eine leere <see cref="AddressInformation"/> geliefert.
        /// </summary>
        /// <param name="position">Eine Position</param>
        /// <returns> Gibt <see cref="AddressInformation"/> zurück.</returns>
        public abstract AddressInformation ReverseGeoCode(LatLon position);

        /// <summary>
        /// Liefert die Position für die übergebene Adresse.
        /// </summary>
        /// <param name="address">Die Adressinformationen</param>
        /// <returns>Wenn keine Position aufgelöst wurde, so wird eine <see cref="LatLon"/>>.<see cref="LatLon.Empty"/> zurückgegeben.</returns>
        public abstract LatLon GeoCode(AddressInformation address);

        /// <summary>
        /// Wandelt eine Adresse in eine Position um. 
        /// Die Herausforderung liegt in der Fehlerhaften Eingabe und der uneindeutigkeit der Adressen.
        /// Man muss der Berechnung vorgeben, was wichtiger ist, ob die Postleitzahl zu restiktiv ist, oder die Ortsangabe oder die Hausnummer.
        /// </summary>
        /// <param name="address">Die Adresse im Format "STRASSE NR, PLZ ORT"</param>
        /// <returns>Die <see cref="LatLon"/> Position der Adresse oder eine Leere Position, wenn die Position nicht aufgelöst werden konnte.</returns>
        public abstract LatLon GeoCode(string address);

        /// <summary>
        /// Liefert den Namen des Geocoding-Services.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gibt an, ob die Verarbeitung beim erreichen des Limits des Geodaten-Dienstanbieters schon beendet sein soll
        /// </summary>
        public bool CancelOnLimitExceeded { get; set; }

        /// <summary>
        /// Liefert/setzt ein Wert, der angibt, ob Subnummern bei der Adresssuche ignoriert werden sollen.
        /// </summary>
        /// <example>
        /// Ist der Wert true, so werden alle Suchbegriffe z.B. "1-2" nach "Straße 1" reduziert.
        /// Ist der Wert false, so wird exakt "Straße 1-2" gesucht.
        /// </example>
        public bool IgnoreSubnumbers { get; set; } = PrisatraLibraryConfiguration.Instance.Maps.IgnoreSubnumbersOnGeocoding;

        /// <summary>
        /// false is passed to the Verbose base constructor.
        /// </summary>
        protected AbstractGeoCodingService() : base(false) { }
    }
}
