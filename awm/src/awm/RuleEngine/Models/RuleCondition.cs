using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Enum;
using zalnetec.awm.RuleEngine.Interfaces;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace zalnetec.awm.RuleEngine.Models
{
    /// <summary>
    /// Definiert eine Bedingung, die für die Regelung der Abteilungs-Bildung in Abfuhrbereiche verwendet wird.
    /// </summary>
    [Serializable]
    [FriendlyName("Die", "RuleCondition", "Die", "RuleConditions")]
    public class RuleCondition : LayerObject, IRuleCondition
    {
        #region Klassenvariablen
        /// <summary>
        /// Status, ob gerade Eigenschaftswerte von der verbundenen Regel gesetzt werden.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// Mit der Bedingung verbundene <see cref="RuleEngine.Models.Rule"/>
        /// </summary>
        private Rule rule;

        /// <summary>
        /// Fundamentale Eigenschaft der Bedingung. Nur schreibbar bei der Instanzierung.
        /// </summary>
        private ConditionType conditionType;

        /// <summary>
        /// Beobachtbare Collection von Bedingungen, die für eine Regel verwendet werden können (für combobox).
        /// </summary>
        private ObservableCollection<Condition> baseValueOptions;

        /// <summary>
        /// Eigenschaft, wählbar vom Benutzer. Korrespondierender Wert für die linke Seite der Bedingung.
        /// </summary>
        private Condition baseValue;

        /// <summary>
        /// Beobachtbare Collection von Operatoren, die für eine Bedingung verwendet werden können (für combobox).
        /// </summary>
        private ObservableCollection<Operator> operatorOptions;

        /// <summary>
        /// Eigenschaft, wählbar vom Benutzer. korrespondierender Wert für den Vergleichsoperator der Bedingung.
        /// </summary>
        private Operator @operator;

        /// <summary>
        /// Beobachtbare Collection von Operanden, die für eine Bedingung verwendet werden können (für combobox/textbox).
        /// </summary>
        private ObservableCollection<ConditionValue> operandOptions;

        /// <summary>
        /// Eigenschaft, wählbar vom Benutzer, korrespondierender Wert für rechte Seite der Bedingung.
        /// Nur möglich, wenn im gewählt basis Condition eine Liste Enumerierbarer OperandOptions existiert.
        /// </summary>
        private ConditionValue operand;

        /// <summary>
        /// Eigenschaft, beschreibbar vom Benutzer, korrespondierender Wert für rechte Seite der Bedingung.
        /// Nur möglich, wenn keine Liste Enumerierbarer OperandOptions existiert
        /// </summary>
        private string operandValue;

        /// <summary>
        /// Beobachtbare Collection von Beziehungsrelationen, die für eine Regel verwendet werden können (für combobox).
        /// </summary>
        private ObservableCollection<ConditionConclusion> conclusionOptions;

        /// <summary>
        /// Eigenschaft, wählbar vom Benutzer, korrespondierender Wert für Beziehungsrelation zwischen zwei Bedingungen.
        /// </summary>
        private ConditionConclusion conclusion;

        /// <summary>
        /// Eigenschaft, korrespondierender Wert zur aktuellen Reihenfolge innerhalb der Rule-Set.
        /// </summary>
        private int insertSequence;
        #endregion Klassenvariablen

        #region Properties
        /// <summary>
        /// Ruft einen Wert ab, der bestimmt, ob gerade Eigenschaftswerte invers von der verbundenen Regel
        /// gesetzt werden oder nicht. Dadurch kann ausgeschlossen werden, dass Änderungen im Objekt cascadiert werden.
        /// </summary>
        public bool IsUpdating
        {
            // This flag suppresses recompilation in the owning Rule while the condition rebuilds
            // its dependent options.
            get
            {
                return isUpdating;
            }
            set
            {
                if (isUpdating == value)
                {
                    return;
                }

                // The flag is passed through SetDirty like the other properties, so toggling it
                // can mark the object dirty.
                SetDirty(IsUpdating, value);
                isUpdating = value;
                OnPropertyChanged(nameof(IsUpdating));
            }
        }

        /// <summary>
        /// Ruft die verbundene Regel oder legt eine Verbindung zu dieser fest.
        /// </summary>
        public Rule Rule
        {
            get
            {
                return rule;
            }
            set
            {
                SetDirty(Rule, value);
                rule = value;
                OnPropertyChanged(nameof(Rule));

                // The option lists are loaded only once both a rule and its Scenario exist.
                // Otherwise the existing BaseValue is kept.
                if (rule == null || rule.Scenario == null)
                {
                    return;
                }

                // The options are all Condition resources whose Type matches this condition's
                // ConditionType, for example only Constraint entries for a constraint.
                var conditionsOfType = Impl.Instance.Resources
                    .GetAll<Condition>()
                    .Where(c => c.Type == ConditionType);
                BaseValueOptions = new ObservableCollection<Condition>(conditionsOfType);

                // An existing BaseValue is kept if a field of the same name is still offered. This
                // comparison goes by FieldName, not by reference.
                if (BaseValue == null || BaseValueOptions.All(b => b.FieldName != BaseValue.FieldName))
                {
                    // First throws an exception if no Condition of this type exists in the
                    // resources. Assigning BaseValue cascades into the option rebuild in the
                    // property-changed handler.
                    BaseValue = BaseValueOptions.First();
                }
            }
        }

        /// <summary>
        /// Ruft den Enumerationswert des Typs der Regel ab oder legt diesen fest.
        /// Dies ist die fundamentale Eigenschaft der Bedingung und legt im weiteren Verlauf die
        /// möglichen Eigenschaftswerte fest.
        /// </summary>
        public ConditionType ConditionType
        {
            get
            {
                return conditionType;
            }
            set
            {
                if (conditionType == value)
                {
                    return;
                }

                SetDirty(ConditionType, value);
                conditionType = value;
                OnPropertyChanged(nameof(ConditionType));
            }
        }

        /// <summary>
        /// Ruft die auswählbaren Bedingungen ab.
        /// </summary>
        public ObservableCollection<Condition> BaseValueOptions
        {
            get
            {
                return baseValueOptions;
            }
            set
            {
                if (baseValueOptions == value)
                {
                    return;
                }

                // Replacing an option list marks the components as dirty, not the object itself.
                HasDirtyComponents = true;
                baseValueOptions = value;
                OnPropertyChanged(nameof(BaseValueOptions));
            }
        }

        /// <summary>
        /// Ruft die auswählbare Bedingung ab oder legt diese fest.
        /// </summary>
        public Condition BaseValue
        {
            get
            {
                return baseValue;
            }
            set
            {
                if (baseValue == value)
                {
                    return;
                }

                SetDirty(BaseValue, value);
                baseValue = value;
                OnPropertyChanged(nameof(BaseValue));
            }
        }

        /// <summary>
        /// Ruft die auswählbaren Operatoren ab, wobei dies im wesentlichen vom zuvor gewählt <see cref="BaseValue"/> abhängt.
        /// </summary>
        public ObservableCollection<Operator> OperatorOptions
        {
            get
            {
                return operatorOptions;
            }
            set
            {
                if (operatorOptions == value)
                {
                    return;
                }

                HasDirtyComponents = true;
                operatorOptions = value;
                OnPropertyChanged(nameof(OperatorOptions));
            }
        }

        /// <summary>
        /// Ruft den ausgewählen Operator ab oder legt diesen fest.
        /// </summary>
        public Operator Operator
        {
            get
            {
                return @operator;
            }
            set
            {
                if (@operator == value)
                {
                    return;
                }

                SetDirty(Operator, value);
                @operator = value;
                OnPropertyChanged(nameof(Operator));
            }
        }

        /// <summary>
        /// Ruft die auswählbare Operanden ab. Wobei die Operanden im wesentlichen vom zuvor gewählt <see cref="BaseValue"/> abhängen.
        /// </summary>
        public ObservableCollection<ConditionValue> OperandOptions
        {
            get
            {
                // The getter can replace the collection as a side effect: when a clustering is
                // available and a placeholder in braces remains, or no Operand is selected yet,
                // the values are reloaded.
                if (Rule != null && Rule.ClusteringController != null && operandOptions != null)
                {
                    // This getter reads the field; while operandOptions is not set yet, nothing is
                    // reloaded and null is returned.
                    if (operandOptions.Any(o => o.Value != null && o.Value.StartsWith("{")) || Operand == null)
                    {
                        LoadPrisatraCachedValues();
                    }
                }

                return operandOptions;
            }
            set
            {
                if (operandOptions == value)
                {
                    return;
                }

                HasDirtyComponents = true;
                operandOptions = value;
                OnPropertyChanged(nameof(OperandOptions));
            }
        }

        /// <summary>
        /// Ruft den ausgewählen Operanden ab oder legt diesen fest.
        /// </summary>
        public ConditionValue Operand
        {
            get
            {
                return operand;
            }
            set
            {
                if (operand == value)
                {
                    return;
                }

                SetDirty(Operand, value);
                operand = value;
                OnPropertyChanged(nameof(Operand));
            }
        }

        /// <summary>
        /// Ruft den beschreibbaren Operanden ab oder legt diesen fest.
        /// </summary>
        public string OperandValue
        {
            get
            {
                return operandValue;
            }
            set
            {
                if (operandValue == value)
                {
                    return;
                }

                SetDirty(OperandValue, value);
                operandValue = value;
                OnPropertyChanged(nameof(OperandValue));

                // Check Operand first if possible
                if (Operand == null || (Operand != null && Operand.Value != OperandValue))
                {
                    // Blank text never clears Operand. The getter used here can reload the options
                    // first.
                    if (OperandOptions != null && !string.IsNullOrWhiteSpace(OperandValue))
                    {
                        Operand = OperandOptions.FirstOrDefault(o => o.Value == operandValue);
                    }
                }
            }
        }

        /// <summary>
        /// Ruft die auswählbaren Beziehungsrelationen ab.
        /// </summary>
        public ObservableCollection<ConditionConclusion> ConclusionOptions
        {
            get
            {
                return conclusionOptions;
            }
            set
            {
                if (conclusionOptions == value)
                {
                    return;
                }

                HasDirtyComponents = true;
                conclusionOptions = value;
                OnPropertyChanged(nameof(ConclusionOptions));
            }
        }

        /// <summary>
        /// Ruft die ausgewählte Beziehungsrelationen ab oder legt diese fest.
        /// </summary>
        public ConditionConclusion Conclusion
        {
            get
            {
                return conclusion;
            }
            set
            {
                if (conclusion == value)
                {
                    return;
                }

                SetDirty(Conclusion, value);
                conclusion = value;
                OnPropertyChanged(nameof(Conclusion));
            }
        }

        /// <summary>
        /// Ruft die aktuelle Ausführungsreihenfolge ab oder legt diese fest.
        /// </summary>
        public int InsertSequence
        {
            get
            {
                return insertSequence;
            }
            set
            {
                if (insertSequence == value)
                {
                    return;
                }

                SetDirty(InsertSequence, value);
                insertSequence = value;
                OnPropertyChanged(nameof(InsertSequence));
            }
        }
        #endregion Properties

        /// <summary>
        /// Gibt die für die Anzeige verwendete Zeichenfolge zurück.
        /// </summary>
        /// <returns>Zeichenfolge die für die Anzeige verwendet werden kann.</returns>
        public override string ToString()
        {
            return Rule != null ? "Condition der Regel " + Rule.ToString() : "Condition einer Regel";
        }

        #region IRuleCondition
        /// <summary>
        /// Ruft den Wert IRuleConditionProperty<FieldName>.
        /// </summary>
        public string FieldName
        {
            get
            {
                // BaseValue must be set before this property is read, because a null BaseValue
                // throws an exception here.
                return BaseValue.FieldName;
            }
        }

        /// <summary>
        /// Ruft den Wert IRuleConditionProperty<Operator>.
        /// </summary>
        string IRuleCondition.Operator
        {
            get
            {
                // The enum name is passed as the operator string, so renaming an Operator member
                // changes what the parser receives.
                return @operator.ToString();
            }
        }

        /// <summary>
        /// Ruft den Wert IRuleConditionProperty<TargetValue>.
        /// </summary>
        public object TargetValue
        {
            get
            {
                // A typed OperandValue is returned only when no Operand is selected. Otherwise the
                // selected Operand's Value reaches the rule.
                if (Operand == null)
                {
                    return OperandValue;
                }
                return Operand.Value;
            }
        }

        /// <summary>
        /// Ruft den Wert IRuleConditionProperty<Implementation>
        /// </summary>
        public string Implementation
        {
            get
            {
                return BaseValue.Implementation;
            }
        }
        #endregion IRuleCondition

        #region Constructors
        /// <summary>
        /// Initialisiert eine neue Instanz von <see cref="RuleEngine.Models.RuleCondition"/>
        /// </summary>
        /// <param name="conditionType">Enumerationswert des Typs der Regel.</param>
        public RuleCondition(ConditionType conditionType)
        {
            // The constructor sets ConditionType before subscribing, so no handler runs for that
            // initial change.
            ConditionType = conditionType;
            // The object subscribes to its own PropertyChanged so that a change of BaseValue or
            // Operand updates the dependent properties.
            PropertyChanged += RuleCondition_PropertyChanged;
        }

        /// <summary>
        /// Handler der auslöst, wenn sich die Eigenschaft der Bedingung ändert.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses <see cref="PropertyChangedEventHandler"/></param>
        /// <param name="e">Ereignisargument des Ereignisses <see cref="PropertyChangedEventHandler"/></param>
        private void RuleCondition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // manual defines, because "operand" and "operandValue" are overlapping
            if (e.PropertyName == nameof(Operand) && Operand != null)
            {
                // Operand and OperandValue mirror each other. An Operand with an Id below zero has
                // its Value copied into the text field; any other Operand clears the text. That
                // assignment in turn looks up Operand again through the OperandValue setter.
                OperandValue = Operand.Id < 0 ? Operand.Value : null;
            }

            // Change other possible properties
            if (e.PropertyName == nameof(BaseValue))
            {
                try
                {
                    // IsUpdating is held for the whole rebuild, and the finally block resets it
                    // even if an option list step throws an exception.
                    IsUpdating = true;

                    // Set Operand first
                    if (!string.IsNullOrWhiteSpace(BaseValue.Implementation))
                    {
                        var rule = RulesParser.GetCustomRuleImplementation<RuleFieldNameContainer>(BaseValue.Implementation);
                        if (rule != null && rule.IsValueSource)
                        {
                            OperandOptions = new ObservableCollection<ConditionValue>(rule.GetValues());
                        }
                        else
                        {
                            OperandOptions = new ObservableCollection<ConditionValue>(this.BaseValue.Values);
                        }
                    }
                    else
                    {
                        OperandOptions = new ObservableCollection<ConditionValue>(this.BaseValue.Values);
                    }
                    // This call runs after OperandOptions is set, so brace placeholders can be
                    // resolved against the current clustering, and a missing Operand can be
                    // preselected.
                    LoadPrisatraCachedValues();

                    // Set operator
                    var operators = System.Enum.GetValues(typeof(Operator)).OfType<Operator>().Where(o => baseValue.Operators.HasFlag(o));
                    OperatorOptions = new ObservableCollection<Operator>(operators);
                    if (!OperatorOptions.Contains(this.Operator))
                    {
                        // First throws an exception if the base value allows no operator at all.
                        this.Operator = OperatorOptions.First();
                    }

                    if (BaseValue.Type == ConditionType.Constraint)
                    {
                        ConclusionOptions = new ObservableCollection<ConditionConclusion>(){
                            ConditionConclusion.Then,
                            ConditionConclusion.And,
                            ConditionConclusion.Or
                        };

                        // A Conclusion that does not fit the type is replaced by the first option.
                        // For a Constraint that is Then, which in the owning Rule cuts off all
                        // following constraints.
                        if (!ConclusionOptions.Contains(Conclusion))
                        {
                            Conclusion = ConclusionOptions.First();
                        }
                    }
                    else if (BaseValue.Type == ConditionType.Condition)
                    {
                        ConclusionOptions = new ObservableCollection<ConditionConclusion>(){
                            ConditionConclusion.Valid,
                            ConditionConclusion.And,
                            ConditionConclusion.Or
                        };

                        // For a Condition the fallback is Valid, which in the owning Rule removes
                        // all following conditions.
                        if (!ConclusionOptions.Contains(Conclusion))
                        {
                            Conclusion = ConclusionOptions.First();
                        }
                    }
                }
                finally
                {
                    IsUpdating = false;
                }
            }
        }
        #endregion Constructors

        #region Operand
        /// <summary>
        /// Updated die Operanden auf Basis der aktuell geschalteten Analsyse.
        /// </summary>
        public void LoadPrisatraCachedValues()
        {
            if (this.Rule == null || this.Rule.ClusteringController == null)
            {
                return;
            }

            // Only the first option wrapped entirely in braces is used as a path expression. Any
            // further placeholder options are ignored.
            var cachingValue = operandOptions.FirstOrDefault(o => !string.IsNullOrWhiteSpace(o.Value) && o.Value.StartsWith("{") && o.Value.EndsWith("}"));
            if (cachingValue != null)
            {
                // The segments separated by '|' are applied one after another, and each segment is
                // a property path separated by dots. For example, the path "A.B|C" reads A.B from
                // the container, flattens the result, and then reads C from each resulting
                // element.
                string[] values = cachingValue.Value.Trim('{', '}').Split('|');
                var container = new RuleValueContainer()
                {
                    ClusterSet = this.Rule.ClusteringController.Clustering
                };

                var queue = new System.Collections.Generic.List<object>() { container };
                foreach (string delimeterValue in values)
                {
                    // The parameter type is taken from the first queue element only, so every
                    // element at one level must share that type. An empty queue ends the path
                    // evaluation with no values.
                    if (queue.Count == 0)
                    {
                        break;
                    }

                    Type currentPropertyType = queue.First().GetType();
                    var calculation = (System.Linq.Expressions.MemberExpression)null;
                    var par = System.Linq.Expressions.Expression.Parameter(currentPropertyType);
                    var propertyTrailing = delimeterValue;
                    do
                    {
                        // Split leading token and rest
                        string[] split = propertyTrailing.Split(new char[] { '.' }, 2);
                        var singleProperty = split[0];
                        propertyTrailing = split.Length > 1 ? split[1] : null;
                        // Expression.Property throws an exception if a name in the path does not
                        // exist on the current type.
                        calculation = System.Linq.Expressions.Expression.Property(calculation == null ? (System.Linq.Expressions.Expression)par : (System.Linq.Expressions.Expression)calculation, singleProperty);
                    } while (!string.IsNullOrWhiteSpace(propertyTrailing));

                    var getValuesDelegate = System.Linq.Expressions.Expression.Lambda(calculation, par).Compile();
                    var subQueue = new System.Collections.Generic.List<object>();
                    foreach (var queueItem in queue)
                    {
                        var queueValue = getValuesDelegate.DynamicInvoke(queueItem);
                        // Enumerable results are flattened into the next level, while single
                        // values are added as they are. A string is itself an IEnumerable of char,
                        // not of object, so it stays a single value.
                        if (queueValue is System.Collections.Generic.IEnumerable<object>)
                        {
                            subQueue.AddRange((System.Collections.Generic.IEnumerable<object>)queueValue);
                        }
                        else
                        {
                            subQueue.Add(queueValue);
                        }
                    }
                    queue = subQueue;
                }

                // ToString throws an exception on a null element. Duplicate texts are merged into
                // one option each, with Name and Value both set to that text.
                var options = queue.Select(i => i.ToString()).Distinct();
                this.OperandOptions = new ObservableCollection<ConditionValue>(options.Select(v => new ConditionValue() { Name = v, Value = v }));
            }

            // An Operand that is missing or no longer offered is replaced, preferably by the
            // option matching the typed OperandValue, otherwise by the first option, or by null if
            // the list is empty.
            if (this.Operand == null || this.operandOptions.All(o => o.Value != this.Operand.Value))
            {
                this.Operand = this.operandOptions.FirstOrDefault(o => o.Value == this.operandValue) ?? this.operandOptions.FirstOrDefault();
            }
        }
        #endregion Operand
    }
}
