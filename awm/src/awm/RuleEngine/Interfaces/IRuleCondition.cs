/*
 * Read-only rule condition. Its Operator is a string, not the Operator enum, and TargetValue is
 * typed as object.
 */
using zalnetec.awm.RuleEngine.Enum;

namespace zalnetec.awm.RuleEngine.Interfaces
{
    public interface IRuleCondition
    {
        string FieldName { get; }

        string Operator { get; }

        object TargetValue { get; }

        ConditionConclusion Conclusion { get; }

        string Implementation { get; }
    }
}
