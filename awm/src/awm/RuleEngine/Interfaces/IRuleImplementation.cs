using zalnetec.awm.RuleEngine.Models;
using System.Collections.Generic;

namespace zalnetec.awm.RuleEngine.Interfaces
{
    /// <summary>
    /// Contravariant in T, so an implementation written for a base type also accepts derived
    /// container types.
    /// </summary>
    public interface IRuleImplementation<in T>
    {
        /// <summary>
        /// Indiziert, ob es sich um eine reine Datenquelle handelt
        /// </summary>
        bool IsValueSource { get; }

        /// <summary>
        /// Indiziert, ob die Regel eine ausführende Implementierungsklasse besitzt
        /// </summary>
        bool IsExecutor { get; }

        /// <summary>
        /// Methode für das Abrufen der wählbaren Regelparameter
        /// </summary>
        IEnumerable<ConditionValue> GetValues();

        /// <summary>
        /// Methode für die Ausführung der Implementierung
        /// </summary>
        /// <param name="ruleFieldNameContainer">Kombination aus Fahrzeug und Behälter</param>
        /// <param name="ruleCondition">Kondition</param>
        bool ExecuteRule(T ruleFieldNameContainer, IRuleCondition ruleCondition);
    }
}
