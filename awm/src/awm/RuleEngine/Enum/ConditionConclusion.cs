using System;
using System.ComponentModel.DataAnnotations;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.RuleEngine.Enum
{
    /// <summary>
    /// Verbindungsarten der einzelnen Bedingungen untereinander
    /// </summary>
    public enum ConditionConclusion
    {
        /// <summary>
        /// Leere Bedingung
        /// </summary>
        [Display(Name = "dann")] Then = 1,

        /// <summary>
        /// UND Bedingung
        /// </summary>
        [Display(Name = "und")] And = 2,

        /// <summary>
        /// ODER Bedingung
        /// </summary>
        [Display(Name = "oder")] Or = 4,

        /// <summary>
        /// Abschluss Bedingung
        /// </summary>
        [Display(Name = "fertig")] Valid = 8
    }
}
