/*
 * Turns an exception into text by reflecting over the public properties of its runtime type.
 * GetExceptionDetails writes the type name, then one "Name = Value" line per property, and lists
 * the items of any non-string enumerable value beneath it, tab-indented. GetPropertyValue reads
 * each property. GetFullExceptionDetails repeats this down the InnerException chain, outermost
 * exception first.
 */
using System.Collections;
using System.Linq;
using System;
using System.Text;
using System.Reflection;

namespace Zalnetec.Library.Extensions
{
    public static class ExceptionExtensions
    {
        public static string GetExceptionDetails(this Exception exception)
        {
            var properties = exception.GetType().GetProperties();
            // Select is lazy, so each property is read only when the foreach below reaches it.
            var fields = properties.Select(property => new
            {
                Name = property.Name,
                Value = GetPropertyValue(property, exception)
            });

            var details = new StringBuilder();
            details.AppendLine(exception.GetType().ToString());
            foreach (var field in fields)
            {
                details.AppendFormat("{0} = {1}", field.Name, field.Value != null ? field.Value.ToString() : "NULL");
                details.AppendLine();

                // Strings are left out because a string is an IEnumerable of char and would
                // otherwise be listed one character per line.
                if (field.Value is IEnumerable && !(field.Value is string))
                {
                    foreach (var item in (IEnumerable)field.Value)
                    {
                        details.AppendFormat("\t{0}", item != null ? item.ToString() : "NULL");
                        details.AppendLine();
                    }
                }
            }

            return details.ToString();
        }

        private static object GetPropertyValue(PropertyInfo prop, object instance)
        {
            // An indexed property can't be read without an argument, so it is read at index 0.
            if (prop.GetIndexParameters().Length > 0)
            {
                return prop.GetValue(instance, new object[] { 0 });
            }
            return prop.GetValue(instance, null);
        }
             

        public static string GetFullExceptionDetails(this Exception exception)
        {
            Exception subException = exception;
            var details = new StringBuilder();
            // Each exception's block ends with a line of asterisks, and the loop stops once
            // InnerException is null.
            while (subException != null)
            {
                details.AppendLine(GetExceptionDetails(subException));
                details.AppendLine("********************************************");
                subException = subException.InnerException;
            }

            return details.ToString();
        }

    }
}
