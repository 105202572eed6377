using zalnetec.awm.Waste.Management;
using System;
using System.ComponentModel;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Tags für Protokolldetails
    /// </summary>
    public enum MetaTag
    {
        /// <summary>
        /// Nicht zugeordnet
        /// </summary>
        [Description("")]
        UNKNOWN = 0,

        /// <summary>
        /// Anzahl der Lader
        /// </summary>
        [Description("Anzahl Lader")]
        NR_OF_LOADERS = 1,

        /// <summary>
        /// Aufrüstzeit
        /// </summary>
        [Description("Aufrüstzeit")]
        SETUP_DURATION = 2,

        /// <summary>
        /// Abrüstzeit
        /// </summary>
        [Description("Abrüstzeit")]
        TEAR_DOWN_DURATION = 3,

        /// <summary>
        /// Sackanzahl
        /// </summary>
        [Description("Sackanzahl")]
        BAG_COUNT = 4,

        /// <summary>
        /// Anzahl 2-Rad-Behälter
        /// </summary>
        [Description("2-Rad-Behälter")]
        TWO_WHEEL_COUNT = 5,

        /// <summary>
        /// Anzahl 4-Rad-Behälter
        /// </summary>
        [Description("4-Rad-Behälter")]
        FOUR_WHEEL_COUNT = 6,

        /// <summary>
        /// Gewicht des Fahrzeugs vor dem Leeren
        /// </summary>
        /// <remarks>Removed in DB255 (old devices will still send it)</remarks>
        [Obsolete("Removed in DB255 (old devices will still send it)")]
        [Description("Entleergewicht 1. Fraktion")]
        DUMP_WEIGHT_FIRST_FRACTION = 7,

        /// <summary>
        /// Gewicht des Fahrzeugs vor dem Leeren
        /// </summary>
        /// <remarks>Removed in DB255 (old devices will still send it)</remarks>
        [Obsolete("Removed in DB255 (old devices will still send it)")]
        [Description("Entleergewicht 2. Fraktion")]
        DUMP_WEIGHT_SECOND_FRACTION = 8,

        /// <summary>
        /// Witterung während der Sammlung
        /// </summary>
        [Description("Witterung")]
        WEATHER_CONDITION = 11,

        /// <summary>
        /// Entleerung (bspw. am Ende der Straße oder Tour)
        /// </summary>
        [Description("Entleerung")]
        UNLOADING = 12,

        /// <summary>
        /// Anzahl der großen Container
        /// </summary>
        [Description("Großcontainer")]
        BIG_CONTAINER_COUNT = 13,

        /// <summary>
        /// Rückwärts
        /// </summary>
        [Description("Rückwärts")]
        BACKWARDS = 14,

        /// <summary>
        /// Navigation oder Trackaufzeichnung unterbrochen
        /// </summary>
        [Description("Unterbrechung")]
        TOUR_INTERRUPTION = 15,

        /// <summary>
        /// Marks the tracking origin; the TrackingOrigin enum lists the possible values.
        /// </summary>
        [Description("Herkunft")]
        ORIGIN = 16,

        /// <summary>
        /// Individuelle Zwecke
        /// </summary>
        [Description("Individuelle Zwecke")]
        INDIVIDUAL_PURPOSE = 98,

        /// <summary>
        /// Sonderereignis (bspw. Reinigungsbeginn, Verstopfung...)
        /// </summary>
        [Description("Sonderereignis")]
        SPECIAL_EVENT = 99
    };
}
