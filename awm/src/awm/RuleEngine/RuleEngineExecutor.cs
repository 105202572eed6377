using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Models;

namespace zalnetec.awm.RuleEngine
{
    /// <summary>
    /// Wendet die Regeln eines Szenarios auf Kombinationen aus Behälter und Abfuhrgebiet an.
    /// </summary>
    public static class RuleEngineExecutor
    {
        /// <summary>
        /// Die harten Bedingungen (Constraints) filtern: eine Kombination bleibt nur, wenn sie die
        /// Constraints jeder Regel erfüllt. Die weichen Bedingungen (Conditions) sortieren: Kombinationen,
        /// die die Conditions von mehr Regeln erfüllen, stehen vorne. Regeln ohne gültige kompilierte
        /// Bedingungen werden übergangen.
        /// </summary>
        public static IEnumerable<RuleFieldNameContainer> Execute(IEnumerable<RuleFieldNameContainer> containers, IEnumerable<Rule> rules)
        {
            var ruleList = rules.ToList();
            var constraints = ruleList.Select(r => r.GetCompiledConstraints<RuleFieldNameContainer>()).Where(f => f != null).ToList();
            var conditions = ruleList.Select(r => r.GetCompiledConditions<RuleFieldNameContainer>()).Where(f => f != null).ToList();

            return containers
                .Where(c => constraints.All(constraint => constraint(c)))
                .OrderByDescending(c => conditions.Count(condition => condition(c)))
                .ToList();
        }
    }
}
