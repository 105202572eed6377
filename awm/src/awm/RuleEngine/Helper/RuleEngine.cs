/*
 * WPF binding helpers for the rule editor: value converters that double as markup extensions, plus
 * a command that wraps delegates. Each converter's ProvideValue hands back the instance itself, so
 * XAML can use it inline without declaring it as a resource first. The converters check whether a
 * condition list holds both kinds of entry, split a flags Operator value into a list and rebuild
 * it, size a bottom margin from a list's height, and map enum members to display names and back.
 * DelegateCommand routes ICommand calls to the supplied delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using zalnetec.awm.RuleEngine.Enum;
using zalnetec.awm.RuleEngine.Models;
using Condition = zalnetec.awm.RuleEngine.Models.Condition;

namespace zalnetec.awm.RuleEngine.Helper
{
    /// <summary>
    /// Yields true only when the bound value is an ObservableCollection&lt;Condition&gt; holding at
    /// least one entry of type Constraint and at least one of type Condition. Anything else yields
    /// false, including null, another collection type or an empty list.
    /// </summary>
    public class ConditionsAvailableForRulesConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning the converter itself lets XAML write it as {local:Converter} directly; the
        /// other converters here follow the same pattern.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ObservableCollection<Condition> conditions && conditions.Any(c => c.Type == ConditionType.Constraint) && conditions.Any(c => c.Type == ConditionType.Condition))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Turns a combined flags Operator value into the list of individual enum members it contains,
    /// for a list-style ComboBox, and adds a selection back into one value.
    /// </summary>
    public class OperatorsToComboBoxConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-Operator input, including null, gives null, so the target gets no item list.
            if (!(value is Operator op))
                return null;
        
            List<Operator> result = new List<Operator>();
            foreach(Operator enumOperator in System.Enum.GetValues(typeof(Operator)).OfType<Operator>())
            {
                // HasFlag is true when every bit of enumOperator is set in op, so a member whose
                // value is zero, if the enum has one, is always added.
                if (op.HasFlag(enumOperator))
                    result.Add(enumOperator);
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Combobox wrong
            if (!(value is System.Collections.IList list))
                return 0;

            // Adds up the integer values of the selected operators, e.g. members 1 and 4 give 5. A
            // value that is not a list gives 0.
            return list.OfType<Operator>().Sum(o => (int)o);
        }
    }

    /// <summary>
    /// Builds a Thickness whose bottom margin equals the height of all list rows but one, treating
    /// every row as equally tall.
    /// </summary>
    public class ConditionListMarginConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Passed through unchanged as the top of the returned Thickness; it can be set from XAML
        /// or through the constructor.
        /// </summary>
        public double TopMargin { get; set; }

        public ConditionListMarginConverter() : this(0.0) { }
        public ConditionListMarginConverter(double topMargin) { TopMargin = topMargin; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] = Conditions list
            // values[1] = Height of the list
            if (values.Length < 2 || !(values[0] is ObservableCollection<RuleCondition>) || !(values[1] is double))
                return null;

            var conditions = (ObservableCollection<RuleCondition>)values[0];
            var height = (double)values[1];
            var itemHeight = height / conditions.Count;
            // Example: height 120 with 3 conditions gives itemHeight 40 and a bottom margin of 80.
            // With one condition the margin is 0.
            var itemMargin = itemHeight * (conditions.Count - 1);
            return new Thickness(0, TopMargin, 0, itemMargin);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Non-generic form that fixes T to object, so any parameter reaches the delegates unchanged.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> commandAction) : base(commandAction, null) { }
        public DelegateCommand(Action<object> commandAction, Predicate<object> canExecute) : base(commandAction, canExecute) { }
    }

    /// <summary>
    /// The object overloads of CanExecute and Execute cast with "as T", so a parameter of another
    /// type reaches the delegates as null. The class constraint is what allows that cast.
    /// </summary>
    public class DelegateCommand<T> : ICommand where T : class
    {
        private readonly Action<T> commandAction;
        private readonly Predicate<T> canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> commandAction)
            : this(commandAction, null)
        {
        }

        public DelegateCommand(Action<T> commandAction, Predicate<T> canExecute)
        {
            this.commandAction = commandAction;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            // Without a predicate the command can always run.
            if (this.canExecute == null)
            {
                return true;
            }

            return this.canExecute(parameter);
        }

        public bool CanExecute(object parameter)
        {
            return this.CanExecute(parameter as T);
        }

        public void Execute(T parameter)
        {
            this.commandAction(parameter);
        }

        public void Execute(object parameter)
        {
            this.Execute(parameter as T);
        }

        /// <summary>
        /// Controls bound to this command query CanExecute again only when this is called, so
        /// callers must raise it whenever the predicate's inputs change.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Shows an enum member by the Name of its DisplayAttribute, falling back to the member name,
    /// and maps either string back to the member.
    /// </summary>
    [ValueConversion(typeof(System.Enum), typeof(String))]
    public class EnumToStringConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;        
        }

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            CheckSourceType(typeof(System.Enum), value);
            // Covariant check: string itself, object or any other type string can be assigned to
            // is accepted as the target.
            CheckTargetType(typeof(string), targetType, true);

            // A combined flags value or an undefined number has a ToString such as "5" that
            // matches no field, so the raw string is returned.
            FieldInfo fi = value.GetType().GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public);
            if (fi == null)
                return value.ToString();
            DisplayAttribute descAttr = fi.GetCustomAttribute<DisplayAttribute>(false);
            if (descAttr == null)
                return fi.Name;
           return descAttr.GetName();
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            CheckSourceType(typeof(string), value);
            CheckTargetType(typeof(System.Enum), targetType, false);

            var stringValue = (string)value;

            // The first public static field whose name or display name equals the string wins.
            // Unmatched text throws, so it never silently becomes a default member.
            foreach (var fi in targetType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (fi.Name == stringValue)
                    return fi.GetValue(null);

                var displayAttr = fi.GetCustomAttribute<DisplayAttribute>(false);
                if (displayAttr != null && displayAttr.GetName() == stringValue)
                    return fi.GetValue(null);
            }

            throw new ArgumentException("Enum value not found: " + stringValue, nameof(value));
        }

        private static void CheckSourceType(Type supportedSourceType, Object value)
        {
            if (!(supportedSourceType.IsInstanceOfType(value)))
            {
                throw new ArgumentException("Value not of Type: " + supportedSourceType.Name, nameof(value));
            }
        }

        private static void CheckTargetType(Type supportedType, Type requestedType, Boolean covariance)
        {
            // Example: with covariance, a requested object passes because string is assignable to
            // object. Without covariance, the target must derive from Enum, such as a concrete
            // enum type.
            if ((covariance && requestedType.IsAssignableFrom(supportedType)) || supportedType.IsAssignableFrom(requestedType))
            {
                return;
            }
            throw new ArgumentException("Target not extending Type", nameof(requestedType));
        }
    }
}
