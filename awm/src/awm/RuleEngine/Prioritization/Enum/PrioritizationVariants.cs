/*
 * Prioritization variants with German Display names. Values start at 1, so an unset field's value
 * of 0 matches no member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.RuleEngine.Prioritization.Enum
{
    public enum PrioritizationVariants
    {
        [Display(Name = "Nachbarschaft")] Neighborhood = 1, 
        [Display(Name = "Volumen")] Volume = 2,
        [Display(Name = "Gewicht")] Weight = 3,
        [Display(Name = "Zeitaufwand")] Time = 4, 
        [Display(Name = "Behälteranzahl")] VatCount = 5
    }
}
