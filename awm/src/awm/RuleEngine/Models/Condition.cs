using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Zalnetec.Library.Data;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Enum;
using zalnetec.awm.RuleEngine.Interfaces;
using zalnetec.awm.RuleEngine.Controls.Validations;


namespace zalnetec.awm.RuleEngine.Models
{
    /// <summary>
    /// A Condition can be used to filter or order collection points.
    /// </summary>
    [FriendlyName("Die", "Condition", "Die", "Conditions")]
    [Serializable]
    public class Condition : DataErrorInfoLayerObject
    {
        #region Fields

        private string _fieldName;
        private Operator _operators;
        private ConditionType _type;
        private string _implementation;
        private ObservableCollection<ConditionValue> _values;
        private bool _isNewCondition;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The path to a field of the waste to filter or order for.
        /// </summary>
        [CustomValidation(typeof(Condition), nameof(CheckFieldNameValidation))]
        public string FieldName
        {
            get => _fieldName;
            set
            {
                if (_fieldName == value) return;
                // SetDirty is given the old value (read through the getter) before the field is
                // overwritten.
                SetDirty(FieldName, value);
                _fieldName = value;

                OnPropertyChanged(nameof(FieldName));
                // Implementation is re-raised because the validation of FieldName and
                // Implementation depends on each other.
                OnPropertyChanged(nameof(Implementation));
            }
        }

        /// <summary>
        /// The logical operator to compare the value or Values.
        /// </summary>
        [CustomValidation(typeof(Condition), nameof(CheckOperatorsValidation))]
        public Operator Operators
        {
            get => _operators;
            set
            {
                if (_operators == value) return;
                SetDirty(Operators, value);
                _operators = value;

                OnPropertyChanged(nameof(Operators));
                // Implementation is re-raised so its combined validation with Operators is
                // refreshed.
                OnPropertyChanged(nameof(Implementation));
            }
        }

        /// <summary>
        /// Describes which part of rule logic the condition belongs to.
        /// </summary>
        [Range(1, 2, ErrorMessage = "Es muss ein Typ ausgewählt werden.")]
        public ConditionType Type
        {
            get => _type;
            set
            {
                if (_type == value) return;
                SetDirty(Type, value);
                _type = value;

                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// The class name of a custom rule implementation.
        /// </summary>
        public string Implementation
        {
            get => _implementation;
            set
            {
                if (_implementation == value) return;
                SetDirty(Implementation, value);
                // Blank or whitespace input is stored as null, so later checks only need
                // IsNullOrWhiteSpace or a null test.
                _implementation = string.IsNullOrWhiteSpace(value) ? null : value;

                OnPropertyChanged(nameof(Implementation));
                OnPropertyChanged(nameof(FieldName));
                OnPropertyChanged(nameof(Operators));
                // FieldName, Operators and Values are re-raised because each of their validations
                // accepts an executor implementation in place of its own value.
                OnPropertyChanged(nameof(Values));
            }
        }

        /// <summary>
        /// Values the waste property which is defined by FieldName should be compared with.
        /// </summary>
        [CustomValidation(typeof(Condition), nameof(CheckValuesValidation))]
        public ObservableCollection<ConditionValue> Values => _values;

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="Condition"/> class.
        /// </summary>
        public Condition()
        {
            _values = new ObservableCollection<ConditionValue>();
            // The handler is attached once here, so every value added later gets its Condition
            // back-reference set.
            _values.CollectionChanged += Values_CollectionChanged;
            // Subscribing to its own event lets relevant edits be forwarded to rule conditions
            // that reference this condition.
            PropertyChanged += Condition_PropertyChanged;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is new condition.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is new condition; otherwise, <c>false</c>.
        /// </value>
        public bool IsNewCondition
        {
            get => _isNewCondition;
            set
            {
                if (_isNewCondition == value) return;
                _isNewCondition = value;
                OnPropertyChanged(nameof(IsNewCondition));
            }
        }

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
                IEnumerable<Scenario> scenarios = Impl.Instance.Resources.GetAll<Scenario>();
                IEnumerable<Rule>     rules     = scenarios.SelectMany(s => s.Rules);
                // Constraints and conditions of all rules in all scenarios are searched; Union
                // also drops duplicate references.
                IEnumerable<RuleCondition> conditions = rules
                                                       .SelectMany(r => r.RuleConstraints)
                                                       .Union(rules.SelectMany(r => r.RuleConditions));
                foreach (RuleCondition ruleCondition in conditions)
                {
                    if (ruleCondition.BaseValue == null) continue;
                    // A condition still used as BaseValue anywhere must not be deleted.
                    if (ruleCondition.BaseValue.Id == Id) return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Determines whether the specified custom rule implementation is value source.
        /// </summary>
        /// <param name="implementation">The implementation.</param>
        /// <returns>
        ///   <c>true</c> if the specified custom rule implementation is value source; otherwise, <c>false</c>.
        /// </returns>
        public static bool ImplementationIsValueSource(string implementation) => RulesParser.GetCustomRuleImplementation<RuleFieldNameContainer>(implementation).IsValueSource;

        /// <summary>
        /// Determines whether the specified custom rule implementation is a executor.
        /// </summary>
        /// <param name="implementation">The implementation.</param>
        /// <returns>
        ///   <c>true</c> if the specified custom rule implementation is executor; otherwise, <c>false</c>.
        /// </returns>
        public static bool ImplementationIsExecutor(string implementation) => RulesParser.GetCustomRuleImplementation<RuleFieldNameContainer>(implementation).IsExecutor;

        /// <summary>
        /// Checks whether the FieldName is present for this instance and returns a ValidationResult.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="context">The context.</param>
        /// <returns>
        /// A ValidationResult array containing possible property names.
        /// </returns>
        public static ValidationResult CheckFieldNameValidation(object value, ValidationContext context)
        {
            Condition condition = (Condition)context.ObjectInstance;
            // The && binds tighter than ||: the check fails on a null instance, or on an empty
            // FieldName with no implementation that is an executor.
            if (condition == null || string.IsNullOrWhiteSpace(condition.FieldName)
                                  && (string.IsNullOrWhiteSpace(condition.Implementation) ||
                                      !ImplementationIsExecutor(condition.Implementation)))
            {
                return new ValidationResult("Ein Objektpfad oder eine kundenspezifische Implementierung als Executor muss angegeben werden.",
                                            new List<string> { nameof(FieldName), nameof(Implementation) });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Checks whether the Operators are present for this instance and returns a ValidationResult.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="context">The context.</param>
        /// <returns>
        /// A ValidationResult array containing possible property names.
        /// </returns>
        public static ValidationResult CheckOperatorsValidation(object value, ValidationContext context)
        {
            Condition condition = (Condition)context.ObjectInstance;
            // Zero or negative operator values count as "none chosen" unless an executor
            // implementation replaces the operator.
            if (condition == null || (condition.Operators <= 0 && (string.IsNullOrWhiteSpace(condition.Implementation) || !ImplementationIsExecutor(condition.Implementation))))
            {
                return new ValidationResult("Ein Operator oder eine kundenspezifische Implementierung als Executor muss angegeben werden.",
                                            new List<string> { nameof(Operators), nameof(Implementation) });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Checks whether the Values are not null for this instance and returns a ValidationResult.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="context">The context.</param>
        /// <returns>
        /// A ValidationResult array containing possible property names.
        /// </returns>
        public static ValidationResult CheckValuesValidation(object value, ValidationContext context)
        {
            Condition condition = (Condition)context.ObjectInstance;
            // Values may be empty only when the implementation is both executor and value source,
            // since then the implementation supplies the values itself.
            if (condition == null || (string.IsNullOrWhiteSpace(condition._implementation) || !ImplementationIsExecutor(condition.Implementation) || !ImplementationIsValueSource(condition.Implementation)) && (condition.Values == null || condition.Values.Count <= 0))
            {
                return new ValidationResult("Werte oder eine kundenspezifische Implementierung als ValueSource und Executor muss angegeben werden.",
                                            new List<string> { nameof(Values), nameof(Implementation) });
            }

            // A braced value such as "{x}" must be the only value; mixing it with other values is
            // rejected.
            if (condition.Values.Count > 1)
            {
                if (condition.Values.Any(v => v.Value != null && v.Value.StartsWith("{") && v.Value.EndsWith("}")))
                {
                    return new ValidationResult("Bei dieser Implementierungsart darf nur ein Vergelichswert angegeben werden.",
                                                new List<string> { nameof(Values), nameof(Implementation) });
                }
            }

            return ValidationResult.Success;
        }

        protected override ValidationAttribute NameValidationAttribute => new CustomValidationAttribute(typeof(Condition), nameof(CheckNameValidation));

        /// <summary>
        /// Checks whether the name of the instance is not empty and if a definition with the same name already exists.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static ValidationResult CheckNameValidation(object value, ValidationContext context)
        {
            Condition condition = (Condition)context.ObjectInstance;
            // The default name "Neue Regel" counts as no name.
            if (condition == null || string.IsNullOrWhiteSpace(condition.Name) || condition.Name.Equals("Neue Regel"))
            {
                return new ValidationResult("Ein gültiger Name muss angegeben werden.",
                                            new List<string> { nameof(Name) });
            }

            // Names are compared trimmed, so "A" and "A " clash; the condition's own Id is
            // excluded so it never clashes with itself.
            if (new List<Condition>(Impl.Instance.Resources.GetAll<Condition>()).Any(c => c.Id != condition.Id && c.Name.Trim() == condition.Name.Trim()))
            {
                return new ValidationResult("Eine Definition mit dem selben Namen existiert bereits.",
                                            new List<string> { nameof(Name) });
            }

            return ValidationResult.Success;
        }

        private void Condition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Operators) ||
                e.PropertyName == nameof(FieldName) ||
                e.PropertyName == nameof(Values) ||
                e.PropertyName == nameof(Implementation))
            {
                IEnumerable<Scenario> scenarios = Impl.Instance.Resources.GetAll<Scenario>();
                // Only the collection matching this condition's Type is searched: constraints for
                // Constraint, otherwise rule conditions.
                foreach (RuleCondition ruleCondition in scenarios.SelectMany(s => s.Rules).SelectMany(r => Type == ConditionType.Constraint ? r.RuleConstraints : r.RuleConditions))
                {
                    if (ruleCondition.BaseValue == null) continue;
                    if (ruleCondition.BaseValue.Id == Id)
                    {
                        // Re-raising BaseValue on the referencing rule condition makes it refresh
                        // anything derived from this condition.
                        ruleCondition.OnPropertyChanged(nameof(ruleCondition.BaseValue));
                    }
                }
            }
        }

        private void Values_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any collection change re-raises Values and Implementation so their combined
            // validation reruns.
            OnPropertyChanged(nameof(Values));
            OnPropertyChanged(nameof(Implementation));

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (ConditionValue conditionValue in e.NewItems.OfType<ConditionValue>())
                    {
                        // Only Add sets the back-reference; removed values keep theirs.
                        conditionValue.Condition = this;
                    }
                    break;
            }
        }
    }
}
