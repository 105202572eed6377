using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Zalnetec.Library.Data;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.RuleEngine.Controls.Validations;

namespace zalnetec.awm.RuleEngine.Models
{
    /// <summary>
    /// A ConditionValue can be used as operand in <see cref="Condition"/>.
    /// </summary>
    [FriendlyName("Der", "ConditionValue", "Die", "ConditionValues")]
    [Serializable]
    public class ConditionValue : DataErrorInfoLayerObject
    {
        #region Fields

        private Condition _condition;
        private string    _value;

        #endregion Fields

        #region Properties

        /// <summary>
        /// A link to condition which uses the ConditionValue.
        /// </summary>
        [Required]
        public Condition Condition
        {
            get => _condition;
            set
            {
                // Reference comparison: assigning the same condition again does nothing.
                if (_condition == value) return;
                SetDirty(Condition, value);
                _condition = value;

                OnPropertyChanged(nameof(Condition));
            }
        }

        /// <summary>
        /// String representation of a value.
        /// </summary>
        [Required]
        public string Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                SetDirty(Value, value);
                _value = value;

                OnPropertyChanged(nameof(Value));
                // Name is re-raised with Value because name validation depends on the value.
                OnPropertyChanged(nameof(Name));
            }
        }

        #endregion Properties

        /// <summary>
        /// Gets a value indicating whether this instance can be deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be deleted; otherwise, <c>false</c>.
        /// </value>
        public bool CanBeDeleted
        {
            get
            {
                // Scenarios are fetched twice, once for constraints and once for conditions, and
                // Union merges them without duplicates.
                foreach (RuleCondition ruleCondition in Impl.Instance.Resources.GetAll<Scenario>()
                                                            .SelectMany(s => s.Rules)
                                                            .SelectMany(r => r.RuleConstraints)
                                                            .Union(Impl.Instance.Resources.GetAll<Scenario>()
                                                                       .SelectMany(s => s.Rules)
                                                                       .SelectMany(r => r.RuleConditions)))
                {
                    if (ruleCondition.Operand == null) continue;
                    // A value still used as Operand by any rule condition must not be deleted.
                    if (ruleCondition.Operand.Id == Id) return false;
                }

                return true;
            }
        }

        protected override ValidationAttribute NameValidationAttribute => new CustomValidationAttribute(typeof(ConditionValue), nameof(CheckNameValidation));

        /// <summary>
        /// Checks whether the name of the instance is not empty
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static ValidationResult CheckNameValidation(object value, ValidationContext context)
        {
            ConditionValue conditionValue = (ConditionValue)context.ObjectInstance;
            // A name may be empty only when Value is wrapped in braces, as in "{x}"; any other
            // value needs a name.
            if (conditionValue == null || (string.IsNullOrWhiteSpace(conditionValue.Name) && (string.IsNullOrWhiteSpace(conditionValue.Value) || !conditionValue.Value.StartsWith("{") || !conditionValue.Value.EndsWith("}"))))
            {
                return new ValidationResult("Ein Name muss angegeben werden.",
                                            new System.Collections.Generic.List<string> { nameof(Name) });
            }

            return ValidationResult.Success;
        }
    }
}
