using System;

namespace zalnetec.awm.RuleEngine.Enum
{
    /// <summary>
    /// Arten von Bedingungen
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// Harte Bedingung, schließt den betroffenen Fahzeug/Behälter Zonenkombination aus
        /// </summary>
        Constraint = 1,
        
        /// <summary>
        /// Weiche Bedingung, definiert besonders gute Kombinationen von Fahrzeug und Behältern
        /// </summary>
        Condition = 2
    }
}
