/*
 * Comparison operators with Display labels.
 */
using System;
using System.ComponentModel.DataAnnotations;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.RuleEngine.Enum
{
    /// <summary>
    /// Values combine bitwise: Greater | Equal is 12, which is not the single GreaterOrEquals value
    /// 8. The value 0 names no member.
    /// </summary>
    [Flags]
    public enum Operator
    {
        [Display(Name = "=")] Equal = 1,
        [Display(Name = "!=")] NotEqual = 2,
        [Display(Name = ">")] Greater = 4,
        [Display(Name = ">=")] GreaterOrEquals = 8,
        [Display(Name = "<")] Smaller = 16,
        [Display(Name = "<=")] SmallerOrEquals = 32,
        [Display(Name = "beinhaltet")] Contains = 64
    }
}
