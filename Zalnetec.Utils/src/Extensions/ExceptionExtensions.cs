/*
 * Turns an exception into readable text by reflection. GetExceptionDetails writes the type name
 * and then one "Name = value" line for every public property, reading each value through
 * GetPropertyValue. Items of enumerable values other than strings follow on tab-indented lines.
 * GetFullExceptionDetails repeats this down the InnerException chain and separates each level with
 * a line of asterisks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Zalnetec.Utils.Extensions
{
    public static class ExceptionExtensions
    {
        public static string GetExceptionDetails(this Exception exception)
        {
            var sb = new StringBuilder();

            sb.AppendLine(exception.GetType().ToString());
            PropertyInfo[] properties = exception.GetType().GetProperties();
            var values = properties.Select(property => new
            {
                property.Name,
                Value = GetPropertyValue(property, exception)
            });
            foreach (var item in values)
            {
                sb.AppendFormat("{0} = {1}", item.Name, item.Value != null ? item.Value.ToString() : "NULL");
                sb.AppendLine();

                // Strings are enumerables of char, so they are excluded here; otherwise they would
                // print one line per character. Collections such as Data, or an aggregate's
                // InnerExceptions, get their items listed.
                if (item.Value is IEnumerable && item.Value is not string)
                {
                    var items = (IEnumerable)item.Value;
                    foreach (var item1 in items)
                    {
                        sb.AppendFormat("\t{0}", item1 != null ? item1.ToString() : "NULL");
                        sb.AppendLine();
                    }
                }
            }
            return sb.ToString();
        }

        private static object GetPropertyValue(PropertyInfo prop, object instance)
        {
            // An indexed property cannot be read without arguments, so the element at index 0 is
            // read instead.
            if (prop.GetIndexParameters().Length > 0)
            {
                return prop.GetValue(instance, new object[] { 0 });
            }
            else
            {
                return prop.GetValue(instance, null);
            }
        }
        public static string GetFullExceptionDetails(this Exception exception)
        {
            var nextException = exception;
            var sb = new StringBuilder();

            // Only the single InnerException link is followed at each level.
            while (nextException != null)
            {
                sb.AppendLine(nextException.GetExceptionDetails());
                sb.AppendLine("********************************************");
                nextException = nextException.InnerException;
            }

            return sb.ToString();
        }
    }
}
