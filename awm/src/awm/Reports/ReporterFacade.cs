using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace zalnetec.awm.Reports
{
    /// <summary>
    /// Creates the change reports that the resource manager writes to the log: the simple values
    /// (numbers, texts, dates, enums) of an object, compared with the values it had when its initial
    /// values were last taken.
    /// </summary>
    public class ReporterFacade
    {
        private readonly ConditionalWeakTable<object, Dictionary<string, object>> initialValues = new ConditionalWeakTable<object, Dictionary<string, object>>();

        /// <summary>
        /// weather or not a report can be created for the item
        /// </summary>
        public bool IsReportAvailable(object item)
        {
            return item != null;
        }

        /// <summary>
        /// creates the report of the item: every simple value, or only the values changed since the
        /// initial values were taken
        /// </summary>
        public string CreateReport<T>(T item, bool onlyChangedValues)
        {
            initialValues.TryGetValue(item, out var initial);
            var builder = new StringBuilder();
            builder.AppendFormat("Report {0} '{1}'", item.GetType().Name, item);
            foreach (var value in GetValues(item))
            {
                object oldValue = null;
                bool known = initial != null && initial.TryGetValue(value.Key, out oldValue);
                if (known && Equals(oldValue, value.Value))
                {
                    if (!onlyChangedValues)
                        builder.AppendFormat("{0}{1}: {2}", Environment.NewLine, value.Key, value.Value);
                }
                else if (known)
                {
                    builder.AppendFormat("{0}{1}: {2} -> {3}", Environment.NewLine, value.Key, oldValue, value.Value);
                }
                else
                {
                    builder.AppendFormat("{0}{1}: {2}", Environment.NewLine, value.Key, value.Value);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// takes the current values of the item as its initial values
        /// </summary>
        public void RefreshInitialValues(object item)
        {
            initialValues.Remove(item);
            initialValues.Add(item, GetValues(item));
        }

        private static Dictionary<string, object> GetValues(object item)
        {
            var values = new Dictionary<string, object>();
            foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead && x.GetIndexParameters().Length == 0 && IsSimple(x.PropertyType)))
            {
                try
                {
                    values[property.Name] = property.GetValue(item);
                }
                catch (TargetInvocationException)
                {
                    // a property that can't be read in the current state is left out
                }
            }
            return values;
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan);
        }
    }
}
