/*
 * Bin construction types numbered 0 to 9. Unbekannt is 0 and so the default.
 */
using System.ComponentModel;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionVats
{
    public enum BinConstructionType
    {

        [Description("Unbekannt")]
        Unbekannt = 0,

        [Description("Flachdeckel")]
        Flachdeckel = 1,

        [Description("Runddeckel")]
        Runddeckel = 2,

        [Description("Iglu")]
        Iglu = 3,

        [Description("Schüttbehälter")]
        Schüttbehälter = 4,

        [Description("Hubbehälter")]
        Hubbehälter = 5,

        [Description("Großcontainer")]
        Großcontainer = 6,

        /// <summary>
        /// Member names use underscores where the label has spaces, and the Description holds the
        /// spaced label, so Flachdeckel_mit_Einwurfsöffnung reads 'Flachdeckel mit
        /// Einwurfsöffnung'.
        /// </summary>
        [Description("Flachdeckel mit Einwurfsöffnung")]
        Flachdeckel_mit_Einwurfsöffnung = 7,

        [Description("Geschlossener Flachdeckel")]
        Geschlossener_Flachdeckel = 8,

        [Description("Altkleiderbox")]
        Altkleiderbox = 9
    }
}
