using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Bereich, den der Type zugeordnet ist
    /// </summary>
    public enum CollectionPointTypeCategory
    {
        /// <summary>
        /// Privat
        /// </summary>
        Privat = 0,

        /// <summary>
        /// Öffentlich
        /// </summary>
        Öffentlich = 1,

        /// <summary>
        /// Gewerbe
        /// </summary>
        Gewerbe = 2
    }
}
