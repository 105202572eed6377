using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Gibt die Seite(n) an, an der gesammelt wird
    /// </summary>
    public enum CollectionSide
    {
        /// <summary>
        /// Linksseitig is 3 and comes after Beidseitig, so the values do not follow the order left,
        /// right, both.
        /// </summary>
        Unbekannt = 0,

        Rechtsseitig = 1,

        Beidseitig = 2,

        Linksseitig = 3
    }
}
