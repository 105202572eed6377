/*
 * Tour kinds with German Description labels. CollectionTour is 0 and so the default.
 */
using System.ComponentModel;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Planning.Tours
{
    /// <summary>
    /// Arten von Touren
    /// </summary>
    public enum TourType
    {
        [Description("Sammeltour")]
        CollectionTour = 0,

        [Description("Reinigungstour")]
        CleaningTour = 1
    }
}
