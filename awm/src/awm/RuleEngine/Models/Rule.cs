using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Enum;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace zalnetec.awm.RuleEngine.Models
{
    /// <summary>
    /// Definiert ein mit einem Scenario verbundenes Regelset insich.
    /// </summary>
    [Serializable]
    [FriendlyName("Die", "Rule", "Die", "Rules")]
    public class Rule : LayerObject
    {
        #region Klassenvariablen
        /// <summary>
        /// Observable Collection mit die mit der Regel verbundenen Bedingungen für das Cluster-Bilden.
        /// </summary>
        private readonly ObservableCollection<RuleCondition> ruleConstraints = new ObservableCollection<RuleCondition>();

        /// <summary>
        /// Observable Collection die auxiliare Methodenparameter für das Cluster-Bilden.
        /// </summary>
        private readonly ObservableCollection<RuleCondition> ruleConditions = new ObservableCollection<RuleCondition>();

        /// <summary>
        /// Letzter aktuell verwendeter Sequenz-Wert zum Einfügen neuer <see cref="RuleEngine.Models.RuleCondition"/>-Bedingungen ins Constraint-Set
        /// </summary>
        private int constraintInsertSequence;

        /// <summary>
        /// Letzter aktuell verwendeter Sequenz-Wert zum Einfügen neuer <see cref="RuleEngine.Models.RuleCondition"/>-Bedingungen ins
        /// Auxiliare-Methoden-Parameter-Set
        /// </summary>
        private int conditionInsertSequence;

        /// <summary>
        /// Klassenvariable der Eigenschaft <see cref="Scenario"/>
        /// </summary>
        private Scenario scenario;

        /// <summary>
        /// Klassenvariable der Eigenschaft <see cref="CompiledConstraints"/>
        /// </summary>
        private Func<RuleFieldNameContainer, bool> compiledConstraints;

        /// <summary>
        /// Klassenvariable der Eigenschaft <see cref="CompiledConditions"/>
        /// </summary>
        private Func<RuleFieldNameContainer, bool> compiledConditions;
        #endregion Klassenvariablen

        #region Properties
        /// <summary>
        /// Ruft das mit dem <see cref="RuleEngine.Models.Rule"/> verbundene Scenario ab oder legt eine besondere Verknüpfung fest.
        /// </summary>
        public Scenario Scenario
        {
            get
            {
                return scenario;
            }
            set
            {
                SetDirty(Scenario, value);
                scenario = value;
                OnPropertyChanged(nameof(Scenario));

                // Conditions and constraints both get the rule back-reference here, because
                // AddConstraint and AddCondition only set it while a Scenario exists. Items added
                // before the Scenario was assigned get wired up at this point.
                foreach (RuleCondition condition in this.RuleConditions)
                {
                    // Setting Rule on a condition reloads its BaseValueOptions and may replace its
                    // BaseValue, which can trigger recompilation through the property-changed
                    // handlers.
                    condition.Rule = this;
                }
                foreach (RuleCondition constraint in this.RuleConstraints)
                {
                    constraint.Rule = this;
                }
            }
        }

        /// <summary>
        /// Ruft den Controller für die Clusterbildung ab oder legt diesen fest.
        /// </summary>
        public ClusteringController ClusteringController { get; set; }

        /// <summary>
        /// Ruft die mit dem <see cref="RuleEngine.Models.Rule"/> verbundenen Bedingungen für das Cluster-Bilden ab.
        /// </summary>
        public ObservableCollection<RuleCondition> RuleConstraints
        {
            get
            {
                return ruleConstraints;
            }
        }

        /// <summary>
        /// Ruft die Listenbasierten Argumente für Methodenaufrufe mit dem <see cref="RuleEngine.Models.Rule"/> ab.
        /// </summary>
        public ObservableCollection<RuleCondition> RuleConditions
        {
            get
            {
                return ruleConditions;
            }
        }
        #endregion Properties

        /// <summary>
        /// Initialisiert eine neue Instanz von <see cref="RuleEngine.Models.Rule"/>.
        /// </summary>
        public Rule()
        {
            // Subscribing in the constructor means every later Add goes through AddConstraint or
            // AddCondition. Items cleared through a reset keep their PropertyChanged
            // subscription.
            RuleConstraints.CollectionChanged += RuleConstraints_CollectionChanged;
            RuleConditions.CollectionChanged += RuleConditions_CollectionChanged;
        }

        /// <summary>
        /// Gibt die für die Anzeige verwendete Zeichenfolge zurück.
        /// </summary>
        /// <returns>Zeichenfolge die für die Anzeige verwendet werden kann.</returns>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                if (Scenario != null)
                {
                    return "Regel vom Scenario " + Scenario.Name;
                }
                else
                {
                    return "Regel";
                }
            }

            return "Regel " + Name;
        }

        #region Compiled rules
        /// <summary>
        /// Gibt die zu den mit der Regel verbundenen Bedingungen, den Constraints, äquivalente kompilierte Methode, falls
        /// der angeforderte Typparameter korrekt ist an. Falls die Konditionen der Regel bereits im Cache geführt werden,
        /// wird der Cache-Eintrag verwendet.
        /// </summary>
        /// <typeparam name="T">Typ des zurückgegeben Deligaten mit welchem Parameter.</typeparam>
        /// <returns>Zurückgegebene kompilierte Methode, falls der angeforderte Typparameter korrekt ist.</returns>
        public Func<T, bool> GetCompiledConstraints<T>()
        {
            // Only RuleFieldNameContainer is accepted, because the cached delegate is always
            // compiled for that type. Any other T throws an exception rather than returning null
            // from the cast.
            if (typeof(T) != typeof(RuleFieldNameContainer))
            {
                throw new ArgumentException("T");
            }

            // The result is null until CompileConstraints has succeeded at least once. When the
            // current constraints are invalid, the last successful compilation is returned
            // instead.
            return compiledConstraints as Func<T, bool>;
        }

        /// <summary>
        /// Gibt die zu den mit der Regel verbundenen Bedingungen, den Conditions, äquivalente kompilierte Methode, falls
        /// der angeforderte Typparameter korrekt ist an. Falls die Konditionen der Regel bereits im Cache geführt werden,
        /// wird der Cache-Eintrag verwendet.
        /// </summary>
        /// <typeparam name="T">Typ des zurückgegeben Deligaten mit welchem Parameter.</typeparam>
        /// <returns>Zurückgegebene kompilierte Methode, falls der angeforderte Typparameter korrekt ist.</returns>
        public Func<T, bool> GetCompiledConditions<T>()
        {
            if (typeof(T) != typeof(RuleFieldNameContainer))
            {
                throw new ArgumentException("T");
            }

            return compiledConditions as Func<T, bool>;
        }

        /// <summary>
        /// Cached die entsprechende kompilierte Methode zu den Bedingungen.
        /// </summary>
        public void CompileConstraints()
        {
            // A condition is compilable only with a base value, an Operator greater than zero and
            // either a chosen Operand or a typed OperandValue. An empty collection passes All and
            // compiles to an empty rule set.
            bool allValid = ruleConstraints.All(c =>
                c.BaseValue != null &&
                c.Operator > 0 &&
                (c.Operand != null || c.OperandValue != null)
            );

            // If any condition is incomplete, the previous compiled delegate stays cached instead
            // of being cleared.
            if (allValid)
            {
                compiledConstraints = RulesParser.CompileRules<RuleFieldNameContainer>(ruleConstraints);
            }
        }

        /// <summary>
        /// Cached die entsprechende kompilierte Methode zu den auxiliaren Methodenargumenten.
        /// </summary>
        public void CompileConditions()
        {
            // The same completeness rule as for constraints applies here. An empty collection
            // counts as valid.
            bool allValid = ruleConditions.All(c =>
                c.BaseValue != null &&
                c.Operator > 0 &&
                (c.Operand != null || c.OperandValue != null)
            );

            // An invalid condition leaves the previously compiled delegate untouched.
            if (allValid)
            {
                compiledConditions = RulesParser.CompileRules<RuleFieldNameContainer>(ruleConditions);
            }
        }
        #endregion Compiled rules

        #region Rule constraints
        /// <summary>
        /// Handler der auslöst, wenn sich die mit der Regel verbundenen Bedingungen für das Cluster-Bilden verändern.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses <see cref="NotifyCollectionChangedEventHandler"/>.</param>
        /// <param name="e">Ereignisargument des Ereignisses <see cref="NotifyCollectionChangedEventHandler"/>.</param>
        private void RuleConstraints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Filter for add action of collection changed
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                // Removed or replaced items are unsubscribed and the constraints are recompiled.
                // Resets do not unsubscribe items.
                if (e.Action != NotifyCollectionChangedAction.Move && e.OldItems != null)
                {
                    foreach (var oldConstraint in e.OldItems.OfType<RuleCondition>())
                    {
                        oldConstraint.PropertyChanged -= RuleConstraint_PropertyChanged;
                    }
                }
                CompileConstraints();
                return;
            }

            // Set own rule for all changed rule conditions
            foreach (var constraint in e.NewItems.OfType<RuleCondition>())
            {
                AddConstraint(constraint);
            }
        }

        /// <summary>
        /// Fügt eine mit der Regel verbundene Bedingung für das Cluster-Bilden ein.
        /// </summary>
        /// <param name="ruleConstraint">Mit der Regel verbundene Bedingung, welche eingefügt werden soll.</param>
        private void AddConstraint(RuleCondition ruleConstraint)
        {
            // This subscription drives the Then/And/Or chaining and recompilation for the added
            // constraint.
            ruleConstraint.PropertyChanged += RuleConstraint_PropertyChanged;

            if (Scenario != null)
            {
                ruleConstraint.Rule = this;
            }

            // The sequence increases by one per addition and is never reused or reset. After
            // removals, the numbers therefore have gaps; for example, adding three constraints and
            // removing one leaves 1 and 2, and the next constraint gets 4.
            ruleConstraint.InsertSequence = ++constraintInsertSequence;

            // An incomplete new constraint makes validation fail, so the previous compiled
            // delegate is kept until the constraint is filled in.
            CompileConstraints();
        }

        /// <summary>
        /// Handler der auslöst, wenn sich die Eigenschaft einer mit der Regel verbundenen Bedingung für das Cluster-Bilden ändert.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses <see cref="PropertyChangedEventHandler"/>.</param>
        /// <param name="e">Ereignisargument des Ereignisses <see cref="PropertyChangedEventHandler"/>.</param>
        private void RuleConstraint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Conclusion decides the shape of the chain. Then ends it, while And/Or require a
            // following constraint.
            if (e.PropertyName == nameof(RuleCondition.Conclusion))
            {
                RuleCondition changedCondition = (RuleCondition)sender;
                int changedIndex = RuleConstraints.IndexOf(changedCondition);

                switch (changedCondition.Conclusion)
                {
                    case ConditionConclusion.Then:
                        // Alle nachfolgenden Regeln sind damit überflüssig -> Löschen.
                        while (RuleConstraints.Count > changedIndex + 1)
                        {
                            RuleCondition removeCondition = RuleConstraints[RuleConstraints.Count - 1];
                            // The handler is unsubscribed before Remove so that a removed
                            // constraint no longer feeds back into this rule.
                            removeCondition.PropertyChanged -= RuleConstraint_PropertyChanged;
                            RuleConstraints.Remove(removeCondition);
                            // This line is skipped without a Scenario. It operates on a temporary list
                            // produced by ToList, so it does not alter any rule's collection.
                            this.Scenario?.Rules.SelectMany(r => r.ruleConstraints).ToList().Remove(removeCondition);
                            // Each cut-off constraint is also deleted from the resource store, not
                            // just detached from this rule.
                            Impl.Instance.Resources.Delete(removeCondition);
                        }
                        break;
                    case ConditionConclusion.And:
                    case ConditionConclusion.Or:
                        // A follow-up constraint is appended only when the last element changed.
                        // Switching a middle element to And/Or leaves the chain unchanged. The Add
                        // call re-enters through CollectionChanged and AddConstraint.
                        if (RuleConstraints.Count == changedIndex + 1)
                        {
                            // Es wurde die letzte Regel geändert, die Sollte eine Bedingung sein, bereits vorgegeben im Regel-Select.
                            RuleConstraints.Add(new RuleCondition(ConditionType.Constraint));
                        }
                        break;
                }

                // This compile runs even when the collection was already recompiled by
                // AddConstraint, so the cached delegate reflects the final chain.
                CompileConstraints();
            }
            else
            {
                if (sender is RuleCondition condition)
                {
                    // While IsUpdating is set, the condition is rebuilding its option lists after
                    // a BaseValue change. Intermediate states are not compiled. A Conclusion
                    // change, however, is handled above even during updating.
                    if (!condition.IsUpdating)
                    {
                        CompileConstraints();
                    }
                }
            }
        }

        /// <summary>
        /// Handler der auslöst, wenn sich die auxiliaren Methodenargumente für das Cluster-Bilden verändern.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses <see cref="NotifyCollectionChangedEventHandler"/>.</param>
        /// <param name="e">Ereignisargument des Ereignisses <see cref="NotifyCollectionChangedEventHandler"/>.</param>
        private void RuleConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Filter for add action of collection changed
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                // Removals are handled here, matching the constraint handler.
                if (e.Action != NotifyCollectionChangedAction.Move && e.OldItems != null)
                {
                    foreach (var oldCondition in e.OldItems.OfType<RuleCondition>())
                    {
                        oldCondition.PropertyChanged -= RuleCondition_PropertyChanged;
                    }
                }
                CompileConditions();
                return;
            }

            // Set own rule for all changed rule conditions
            foreach (var condition in e.NewItems.OfType<RuleCondition>())
            {
                AddCondition(condition);
            }
        }

        /// <summary>
        /// Fügt eine auxiliare Methodenparameter für das Cluster-Bilden ein.
        /// </summary>
        /// <param name="ruleCondition">Auxiliare Methodenparameter, welche eingefügt werden sollen.</param>
        private void AddCondition(RuleCondition ruleCondition)
        {
            // This subscription drives the Valid/And/Or chaining and recompilation for the added
            // condition.
            ruleCondition.PropertyChanged += RuleCondition_PropertyChanged;

            if (Scenario != null)
            {
                ruleCondition.Rule = this;
            }

            // Each addition takes the next number from a counter separate from the constraints
            // counter. Numbers are never reused.
            ruleCondition.InsertSequence = ++conditionInsertSequence;

            CompileConditions();
        }

        /// <summary>
        /// Handler der auslöst, wenn sich die Eigenschaft eines auxiliaren Methodenparameters für das Cluster-Bilden ändert.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses <see cref="PropertyChangedEventHandler"/>.</param>
        /// <param name="e">Ereignisargument des Ereignisses <see cref="PropertyChangedEventHandler"/>.</param>
        private void RuleCondition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RuleCondition changedCondition = (RuleCondition)sender;

            if (e.PropertyName != nameof(RuleCondition.Conclusion))
            {
                // Property changes made while the condition is rebuilding its options after a
                // BaseValue change do not trigger compilation.
                if (!changedCondition.IsUpdating)
                {
                    CompileConditions();
                }
            }
            else
            {
                // The condition chain follows the same pattern as constraints, with Valid in place
                // of Then as the terminating link.
                int changedIndex = RuleConditions.IndexOf(changedCondition);
                switch (changedCondition.Conclusion)
                {
                    case ConditionConclusion.Valid:
                        // Alle nachfolgenden Regeln sind damit überflüssig -> Löschen.
                        while (RuleConditions.Count > changedIndex + 1)
                        {
                            RuleCondition removeCondition = RuleConditions[RuleConditions.Count - 1];
                            // The handler is detached first so that the removed condition cannot
                            // change this rule any more.
                            removeCondition.PropertyChanged -= RuleCondition_PropertyChanged;
                            RuleConditions.Remove(removeCondition);
                            // Without a Scenario this call is skipped. The call only removes from a
                            // temporary list.
                            this.Scenario?.Rules.SelectMany(r => r.ruleConditions).ToList().Remove(removeCondition);
                            // Each removed condition is also deleted from the resource store.
                            Impl.Instance.Resources.Delete(removeCondition);
                        }
                        break;
                    case ConditionConclusion.And:
                    case ConditionConclusion.Or:
                        // Only a change on the last element appends an empty follow-up condition,
                        // which re-enters via CollectionChanged.
                        if (RuleConditions.Count == changedIndex + 1)
                        {
                            // Es wurde die letzte Regel geändert, die Sollte eine Bedingung sein, bereits vorgegeben im Regel-Select.
                            RuleConditions.Add(new RuleCondition(ConditionType.Condition));
                        }
                        break;
                }

                CompileConditions();
            }
        }
        #endregion Rule constraints

        #region LayerObject
        /// <summary>
        /// Ruft einen Wert zur Bestimmung ab, ob die zugehörige Instanz schmutzige Unterkomponenten besitzt.
        /// </summary>
        public override bool HasDirtyComponents
        {
            get
            {
                // The check stops at the first dirty part: the base object, then the constraints,
                // then the conditions.
                if (base.HasDirtyComponents)
                {
                    return true;
                }

                // Check Contraints rule conditions
                foreach (var ruleConstraint in ruleConstraints)
                {
                    // Each child is checked for its own dirty flag and for dirty option lists or
                    // other components.
                    if (ruleConstraint.IsDirty || ruleConstraint.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                // Check Conditions rule conditions
                foreach (var ruleCondition in ruleConditions)
                {
                    if (ruleCondition.IsDirty || ruleCondition.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                return false;
            }

            protected set => base.HasDirtyComponents = value;
        }
        #endregion LayerObject
    }
}
