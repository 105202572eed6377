/*
 * Code-behind of an editor for one Condition, taken from DataContext. The constructor fills three
 * bindable lists: every ConditionType value, every Operator value, and the full names of types in
 * this assembly that implement IRuleImplementation<RuleFieldNameContainer>, with an empty entry
 * first. The handlers change the condition directly: they toggle Operator flags as items are
 * selected, set all or no operators, and add, insert or delete ConditionValue entries.
 * DeleteConditionRequest is raised so that a parent can remove the condition itself, and the
 * expander handlers show or hide the grid's last row.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Enum;
using zalnetec.awm.RuleEngine.Interfaces;
using zalnetec.awm.RuleEngine.Models;
using Condition = zalnetec.awm.RuleEngine.Models.Condition;
using Xceed.Wpf.Toolkit.Primitives;

namespace zalnetec.awm.RuleEngine.Controls
{
    /// <summary>
    /// Interaktionslogik für ConditionControl.xaml
    /// </summary>
    public partial class ConditionControl : UserControl
    {
        /// <summary>
        /// Registered as dependency properties so the XAML can bind item sources to them; each
        /// stays null until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty ConditionTypesProperty = DependencyProperty.Register(
            "ConditionTypes", typeof(ObservableCollection<ConditionType>), typeof(ConditionControl),
            new PropertyMetadata(default(ObservableCollection<ConditionType>)));

        public ObservableCollection<ConditionType> ConditionTypes
        {
            get { return (ObservableCollection<ConditionType>) GetValue(ConditionTypesProperty); }
            set { SetValue(ConditionTypesProperty, value); }
        }

        public static readonly DependencyProperty OperatorOptionsProperty = DependencyProperty.Register(
            "OperatorOptions", typeof(ObservableCollection<Operator>), typeof(ConditionControl),
            new PropertyMetadata(default(ObservableCollection<Operator>)));

        public ObservableCollection<Operator> OperatorOptions
        {
            get { return (ObservableCollection<Operator>) GetValue(OperatorOptionsProperty); }
            set { SetValue(OperatorOptionsProperty, value); }
        }

        public static readonly DependencyProperty CustomImplementationClassNamesProperty = DependencyProperty.Register(
            "CustomImplementationClassNames", typeof(ObservableCollection<string>), typeof(ConditionControl),
            new PropertyMetadata(default(ObservableCollection<string>)));

        public ObservableCollection<string> CustomImplementationClassNames
        {
            get { return (ObservableCollection<string>) GetValue(CustomImplementationClassNamesProperty); }
            set { SetValue(CustomImplementationClassNamesProperty, value); }
        }

        /// <summary>
        /// Raised with the bound Condition, or with null if DataContext is not a Condition; the
        /// control does not remove the condition on its own.
        /// </summary>
        public event EventHandler<Condition> DeleteConditionRequest; 

        public ConditionControl()
        {
            InitializeComponent();
            ConditionTypes =
                new ObservableCollection<ConditionType>(System.Enum.GetValues(typeof(ConditionType)).OfType<ConditionType>());
            OperatorOptions =
                new ObservableCollection<Operator>(System.Enum.GetValues(typeof(Operator)).OfType<Operator>());
            // Scans every type in this assembly in parallel, so any interface or abstract class
            // that is assignable to this type is listed as well. Without AsOrdered, the order of
            // the names is not guaranteed.
            var customRulesType = typeof(IRuleImplementation<RuleFieldNameContainer>);
            var customRules =
                from t in typeof(ConditionControl).Assembly.GetTypes().AsParallel()
                where customRulesType.IsAssignableFrom(t)
                select t;
            CustomImplementationClassNames = new ObservableCollection<string>(customRules.Select(c => c.FullName));
            // An empty string at index 0 gives the list a blank choice ahead of the class names.
            CustomImplementationClassNames.Insert(0, string.Empty);
        }

        /// <summary>
        /// Keeps the flag set Condition.Operators in step with the checked items: selecting an item
        /// ORs in its bit, and deselecting clears the bit with &amp;= ~bit. Items that are not
        /// Operator values are ignored.
        /// </summary>
        private void Operators_OnItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            var condition = DataContext as Condition;
            if (condition == null)
            {
                return;
            }
            if (e.IsSelected)
            {
                var op = e.Item as Operator?;
                if (op.HasValue && !condition.Operators.HasFlag(op.Value))
                {
                    condition.Operators |= op.Value;
                }
            }
            else
            {
                var op = e.Item as Operator?;
                if (op.HasValue && condition.Operators.HasFlag(op.Value))
                {
                    condition.Operators &= ~op.Value;
                }
            }
        }

        private void AllOperators_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var condition = DataContext as Condition;
            if (condition != null)
            {
                // Summing the integer values of every Operator member builds the all-flags mask;
                // for example, members 1, 2 and 4 sum to 7. This matches a bitwise OR only when
                // each member is a distinct single bit.
                condition.Operators = (Operator) System.Enum.GetValues(typeof(Operator)).OfType<Operator>().Sum((o => (int) o));
            }
        }

        private void NoOperators_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var condition = DataContext as Condition;
            if (condition != null)
            {
                condition.Operators = 0;
            }
        }

        private void AddFirstValue_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var condition = DataContext as Condition;
            if (condition == null)
            {
                return;
            }
            // Each new value gets a back-reference to the condition that owns it.
            condition.Values.Add(new ConditionValue() { Condition = condition});
        }

        private void AddValue_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }
            var value = button.DataContext as ConditionValue;
            var condition = DataContext as Condition;
            if (condition == null || value == null)
            {
                return;
            }
            // The clicked element's DataContext is the value the new one follows. With values [a,
            // b] and a click on a, IndexOf gives 0 and the new value goes in at index 1, between a
            // and b. If the value is not in the list, IndexOf gives -1 and the new value goes in
            // at the front.
            condition.Values.Insert(condition.Values.IndexOf(value) + 1, new ConditionValue() { Condition = condition });
        }

        private void DeleteValue_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Nothing is removed unless the user answers yes to the confirmation prompt.
            if (MessageBox.Show("Sind Sie sicher, dass Sie diesen Wert löschen möchten?", "Wert löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var button = sender as FrameworkElement;
                if (button == null)
                {
                    return;
                }
                var value = button.DataContext as ConditionValue;
                var condition = DataContext as Condition;
                if (condition == null || value == null)
                {
                    return;
                }
                condition.Values.Remove(value);
                Impl.Instance.Resources.Delete(value);
            }
        }

        private void DeleteDefinition_OnClick(object sender, RoutedEventArgs e)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // subscriber list.
            var handler = DeleteConditionRequest;
            handler?.Invoke(this, DataContext as Condition);
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Auto lets the grid's last row size to its content; Expander_Collapsed sets its
            // height to 0 to hide it again.
            layout.RowDefinitions.Last().Height = GridLength.Auto;
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            layout.RowDefinitions.Last().Height = new GridLength(0);
        }
    }
}
