using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Simulations.CollectionVats
{
    /// <summary>
    /// Strategie für die Behälterbefüllung
    /// </summary>
    public enum VatFillStrategy
    {
        /// <summary>
        /// Unbekannt is zero, so an uninitialised value means the strategy is unknown.
        /// </summary>
        Unbekannt = 0,
        Gleichverteilt = 1,
        Sequentiell = 2,
    }
}
