/*
 * A WPF window for editing a clustering scenario's planning rules and the shared condition
 * definitions. The constructor copies the scenario's rules into a bindable collection and loads
 * every condition from the resource store. It exposes these, the prioritization enum values and a
 * remove command as dependency properties for XAML binding. Rules live in two lists, the window's
 * Rules and the scenario's own Rules, so adding and removing updates both. Saving writes the
 * conditions and then the scenario. Closing the window, or leaving the rule-definitions tab, is
 * blocked while conditions have errors or unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.RuleEngine.Enum;
using zalnetec.awm.RuleEngine.Helper;
using zalnetec.awm.RuleEngine.Models;
using Condition = zalnetec.awm.RuleEngine.Models.Condition;
using zalnetec.awm.RuleEngine.Prioritization.Enum;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using MessageBox = System.Windows.MessageBox;

namespace zalnetec.awm.RuleEngine
{
    /// <summary>
    /// Interaktionslogik für RulesFunctionsXUI.xaml
    /// </summary>
    public partial class RulesFunctionsXUI : Window
    {
        public static readonly DependencyProperty RulesProperty = DependencyProperty.Register(
            "Rules", 
            typeof(System.Collections.ObjectModel.ObservableCollection<Rule>), 
            typeof(RulesFunctionsXUI), 
            new PropertyMetadata(null));

        public static readonly DependencyProperty ConditionsProperty = DependencyProperty.Register(
            "Conditions",
            typeof(System.Collections.ObjectModel.ObservableCollection<Condition>),
            typeof(RulesFunctionsXUI),
            new PropertyMetadata(null));

        public static readonly DependencyProperty PrioritizationVariantsProperty = DependencyProperty.Register(
            "PrioritizationVariants",
            typeof(System.Collections.ObjectModel.ObservableCollection<PrioritizationVariants>),
            typeof(RulesFunctionsXUI),
            new PropertyMetadata(null));

        public static readonly DependencyProperty RemoveRuleCommandProperty = DependencyProperty.Register(
            "RemoveRuleCommand",
            typeof(ICommand),
            typeof(RulesFunctionsXUI),
            new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false. It becomes true only when at least one condition of type Constraint
        /// and one of type Condition exist. It is recomputed in the constructor, after a delete and
        /// after a successful save.
        /// </summary>
        public static readonly DependencyProperty ConstraintsAndConditionsAvailableProperty = DependencyProperty.Register(
            "ConstraintsAndConditionsAvailable",
            typeof(bool),
            typeof(RulesFunctionsXUI),
            new PropertyMetadata(false));

        /// <summary>
        /// Handed to every loaded or newly added rule through its ClusteringController property.
        /// </summary>
        private ClusteringController clusteringController;

        public System.Collections.ObjectModel.ObservableCollection<Rule> Rules
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<Rule>) GetValue(RulesProperty); }
            set { SetValue(RulesProperty, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<Condition> Conditions
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<Condition>)GetValue(ConditionsProperty); }
            set { SetValue(ConditionsProperty, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<PrioritizationVariants> PrioritizationVariants
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<PrioritizationVariants>)GetValue(PrioritizationVariantsProperty); }
            set { SetValue(PrioritizationVariantsProperty, value); }
        }

        public ICommand RemoveRuleCommand
        {
            get { return (ICommand) GetValue(RemoveRuleCommandProperty); }
            set { SetValue(RemoveRuleCommandProperty, value); }
        }

        public bool ConstraintsAndConditionsAvailable
        {
            get { return (bool) GetValue(ConstraintsAndConditionsAvailableProperty); }
            set { SetValue(ConstraintsAndConditionsAvailableProperty, value); }
        }


        private ScenarioController scenarioController;

        /// <summary>
        /// The collections are filled before InitializeComponent, so the XAML bindings find them
        /// populated when the markup loads.
        /// </summary>
        public RulesFunctionsXUI(ClusteringController clusteringController)
        {
            this.clusteringController = clusteringController;

            scenarioController = new ScenarioController(Impl.Instance.Resources, this.clusteringController.Scenario);
            // The ObservableCollection constructor copies the elements. Rules and Scenario.Rules
            // are therefore separate lists that share the same Rule objects, which is why every
            // add and remove touches both.
            this.Rules = new System.Collections.ObjectModel.ObservableCollection<Rule>(scenarioController.Scenario.Rules);

            foreach (Rule r in Rules)
            {
                r.ClusteringController = clusteringController;
            }

            Conditions = new System.Collections.ObjectModel.ObservableCollection<Condition>(Impl.Instance.Resources.GetAll<Condition>());
            // Example: if only Constraint-type conditions are stored, the second Any is false and
            // the flag stays false.
            ConstraintsAndConditionsAvailable = Conditions.Any(c => c.Type == ConditionType.Constraint) && Conditions.Any(c => c.Type == ConditionType.Condition);

            // Enum.GetValues yields each defined value of the enum, sorted by underlying value.
            PrioritizationVariants = new System.Collections.ObjectModel.ObservableCollection<PrioritizationVariants>(System.Enum.GetValues(typeof(PrioritizationVariants)).OfType<PrioritizationVariants>());
            
            InitializeComponent();

            // Set after InitializeComponent, because the named elements exist only once the XAML
            // has been loaded.
            TextBoxGeneralSpecification.DataContext = scenarioController.Scenario;
            Prioritization.DataContext = scenarioController.Scenario;

            // The bound rule is the parameter. On Yes it is removed from both lists and deleted
            // from the resource store. On No nothing changes.
            this.RemoveRuleCommand = new DelegateCommand<Rule>(r =>
            {
                var result = MessageBox.Show("Sind Sie sicher, dass Sie diese Planungsregel löschen möchten?", "Planungsregel löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    Rules.Remove(r);
                    scenarioController.Scenario.Rules.Remove(r);

                    Impl.Instance.Resources.Delete(r);
                }
            });
        }

        private void RulesFunctionsXUI_OnClosing(object sender, CancelEventArgs e)
        {
            // Errors are checked before dirtiness, so a window with both faulty and unsaved
            // definitions reports the errors.
            if (Conditions.Any(c => c.HasErrors) || Conditions.SelectMany(c => c.Values).Any(v => v.HasErrors))
            {
                MessageBox.Show("Es sind fehlerhafte Regeldefinitionen vorhanden.");
                // Setting Cancel keeps the window open.
                e.Cancel = true;
            }
            else if (Conditions.Any(c => c.IsDirty || c.HasDirtyComponents) || Conditions.SelectMany(c => c.Values).Any(v => v.IsDirty || v.HasDirtyComponents) || Rules.Any(r => r.IsDirty || r.HasDirtyComponents) || (Rules.SelectMany(r => r.RuleConstraints).Any(c => c.IsDirty || c.HasDirtyComponents) || Rules.SelectMany(r => r.RuleConditions).Any(c => c.IsDirty || c.HasDirtyComponents)))
            {
                // The dirty check covers conditions, their values, rules, and each rule's
                // constraints and conditions.
                MessageBox.Show("Regeln u. Definitionen müssen zuerst gespeichert werden.");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Leaving the rule-definitions tab is refused while conditions or their values have errors
        /// or unsaved changes. Unlike the closing check, rules themselves are not examined here.
        /// </summary>
        private void Tabs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The e.Source test limits this to the TabControl itself, since SelectionChanged
                // also bubbles up from selectors nested inside the tabs.
                if (e.Source is TabControl && !(Tabs.SelectedItem is null) && Tabs.SelectedItem != TabRuleDefinitions && (Conditions.Any(c => c.HasErrors) || Conditions.SelectMany(c => c.Values).Any(v => v.HasErrors)))
                {
                    MessageBox.Show("Es sind fehlerhafte Regeldefinitionen vorhanden.");
                    Tabs.SelectedItem = TabRuleDefinitions;
                }
                else if (e.Source is TabControl && !(Tabs.SelectedItem is null) && Tabs.SelectedItem != TabRuleDefinitions && (Conditions.Any(c => c.IsDirty || c.HasDirtyComponents) || Conditions.SelectMany(c => c.Values).Any(v => v.IsDirty || v.HasDirtyComponents)))
                {
                    MessageBox.Show("Regeldefinitionen müssen zuerst gespeichert werden.");
                    Tabs.SelectedItem = TabRuleDefinitions;
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged only and are not shown to the user.
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// The two saves sit in separate try blocks, so a failure while saving conditions does not
        /// stop the scenario from being saved.
        /// </summary>
        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SaveConditions();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Conditions", ex);
            }

            try
            {
                // The scenario save is skipped when either the controller or its scenario is null.
                if (!(scenarioController is null) && !(scenarioController.Scenario is null))
                {
                    scenarioController.Save();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Szenarios", ex);
            }
        }

        private void buttonAddRule_OnClick(object sender, RoutedEventArgs e)
        {
            var rule = new Rule
            {
                ClusteringController = this.clusteringController
            };

            // Each new rule starts with one constraint slot and one condition slot, both still
            // without a chosen definition.
            rule.RuleConstraints.Add(new RuleCondition(ConditionType.Constraint));
            rule.RuleConditions.Add(new RuleCondition(ConditionType.Condition));
            // The number comes from the scenario's current rule count. Example: with 3 rules the
            // new one is named "4. Regel".
            rule.Name = scenarioController.Scenario.Rules.Count + 1 + ". Regel";

            scenarioController.Scenario.Rules.Add(rule);
            this.Rules.Add(rule);
        }

        private void buttonAddNewCondition_OnClick(object sender, RoutedEventArgs e)
        {
            // A new definition always starts as a Constraint marked IsNewCondition. It is only
            // persisted by SaveConditions. Selecting it opens it for editing, and the availability
            // flag is not updated until a save.
            var condition = new Condition { Type = ConditionType.Constraint, Name = "Neue Regel", IsNewCondition = true };
            Conditions.Add(condition);
            ListViewConditions.SelectedItem = condition;
        }

        /// <summary>
        /// Raised by a condition editor. On Yes the condition is removed from the collection and
        /// from the resource store at once, without waiting for a save.
        /// </summary>
        private void ConditionControl_OnDeleteConditionRequest(object sender, Condition e)
        {
            var result =
                MessageBox.Show(
                    "Sind Sie sicher, dass Sie diese Definition löschen möchten?",
                    "Definition löschen",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                Conditions.Remove(e);
                Impl.Instance.Resources.Delete(e);

                // Selects the first remaining definition, or nothing if the list is now empty.
                ListViewConditions.SelectedItem = Conditions.FirstOrDefault();
                ConstraintsAndConditionsAvailable = Conditions.Any(c => c.Type == ConditionType.Constraint) && Conditions.Any(c => c.Type == ConditionType.Condition);
            }
        }

        /// <summary>
        /// Writes the whole Conditions collection in one database call and does nothing when the
        /// collection is null.
        /// </summary>
        private void SaveConditions()
        {
            if (!(this.Conditions is null))
            {
                try
                {
                    Impl.Instance.Database.SaveConditions(this.Conditions);
                    
                    // This runs only if the save succeeded, so after a failed save the flag keeps
                    // its previous value.
                    ConstraintsAndConditionsAvailable = Conditions.Any(c => c.Type == ConditionType.Constraint) && Conditions.Any(c => c.Type == ConditionType.Condition);
                }
                catch (Exception ex)
                {
                    // The exception is shown here and not rethrown, so the caller's own catch does
                    // not see it.
                    ExceptionXUI.Show("Fehler beim Speichern der Condition", ex);
                }
            }
        }
    }
}
