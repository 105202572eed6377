using Zalnetec.Library.Extensions;
using System.ComponentModel;

namespace zalnetec.awm.Data
{
    /// <summary>
    /// Beschreibung des Types eines Optimierungszeitfensters, 
    /// das Arten der Zeitfenster um festzulegen, wann bestimmte
    /// Modifikatoren gültig sind.
    /// </summary>
    public enum TimeWindowType
    {
        /// <summary>
        /// Erlaubt
        /// </summary>
        [Description("Erlaubt")]
        Allowed = 0,
        /// <summary>
        /// Verboten
        /// </summary>
        //Forbidden take precedence over allowed hours
        [Description("Verboten")]
        Forbidden = 1,
        /// <summary>
        /// Bevorzugt
        /// </summary>
        [Description("Bevorzugt")]
        Preferred = 2
    }
}
