using zalnetec.awm.Waste.Management;
using zalnetec.Library.Visuals.Controls.Rows.Tabler;

namespace zalnetec.awm.Waste.CollectionVats
{
    public enum BinConstructionMaterial
    {
        /// <summary>
        /// Unbekannt is zero, so an uninitialised material reads as unknown.
        /// </summary>
        Unbekannt = 0,
        Kunststoff = 1,
        Metall = 2
    }
}
