using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Zalnetec.Utils.Extensions
{
    /// <summary>
    /// Static extension class for enums
    /// </summary>
    public static class EnumExtensions
    {
        #region Essential methods

        /// <summary>
        /// Retrieves the description of the given enum.
        /// </summary>
        /// <param name="value">The value.</param>
        public static string GetDescription(this Enum value)
        {
            string name = value.ToString();
            // Combined flag values such as "A, B" find no field, so their ToString text is
            // returned.
            var field = value.GetType().GetField(name);
            if (field != null)
            {
                // Only the first DescriptionAttribute is used; without one, the enum member name
                // is returned.
                if (field.GetCustomAttributes(typeof(DescriptionAttribute), false) is
                    DescriptionAttribute[] { Length: > 0 } attributes)
                {
                    name = attributes[0].Description;
                }
            }

            return name;
        }

        /// <summary>
        /// Gets a list of the enums from the given enumeration type.
        /// </summary>
        /// <param name="type">the type of the enumeration</param>
        public static List<string> GetDescriptions(this Type type)
        {
            var result = new List<string>();
            foreach (var item in Enum.GetValues(type))
            {
                // Throws if the type is not an enum.
                result.Add(((Enum)item).GetDescription());
            }

            return result;
        }

        /// <summary>
        /// Gets a map from the enum values of the given type to its descriptions.
        /// </summary>
        /// <param name="type">the type of the enumeration</param>
        public static IList GetEnumValueMap(this Type type)
        {
            var items = new ArrayList();
            foreach (var item in Enum.GetValues(type))
            {
                // Gives value/description pairs in the order of Enum.GetValues, which sorts by
                // underlying value.
                items.Add(new KeyValuePair<Enum, string>((Enum)item, ((Enum)item).GetDescription()));
            }

            return items;
        }

        /// <summary>
        /// Searches for an enumeration element given by its description text and returns
        /// the element itself.
        /// </summary>
        /// <param name="type">The enumeration type.</param>
        /// <param name="description">The description of the enumeration element.</param>
        public static object GetEnumValueForDescription(this Type type, string description)
        {
            foreach (var item in Enum.GetValues(type))
            {
                // An exact, case-sensitive match; the first member with that description wins and
                // null means none was found.
                if (((Enum)item).GetDescription().Equals(description))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrive all values from an enumerated type.
        /// </summary>
        public static IList<T> GetValues<T>()
        {
            var result = new List<T>();
            var baseType = typeof(T);
            // A non-enum T yields an empty list instead of throwing.
            if (baseType.IsEnum)
            {
                foreach (var item in Enum.GetValues(baseType))
                {
                    result.Add((T)item);
                }
            }

            return result;
        }

        #endregion Essential methods

        /// <summary>
        /// Converts the list of enums to its ordinal values.
        /// </summary>
        /// <param name="list">The list.</param>
        public static List<int> GetOrdinals(IEnumerable<Enum> list)
        {
            var result = new List<int>();

            foreach (var item in list)
            {
                result.Add(Convert.ToInt32(item));
            }

            return result;
        }

        /// <summary>
        /// Converts a bit flag represented by an integer into the list of enumerations
        /// represented by this flag style
        /// </summary>
        public static List<T> ConvertToList<T>(int value)
        {
            var result = new List<T>();
            foreach (var item in GetValues<T>())
            {
                // Each member's ordinal is used as a bit position, e.g. member value 3 means bit
                // 8; this is different from [Flags] values. Ordinals of 31 and above do not fit in
                // an int.
                int p = (int)Math.Pow(2, Convert.ToInt32(item));
                if ((value & p) == p)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts an enumeration list into its integer bit flags.
        /// </summary>
        public static int ConvertToIntValue<T>(IEnumerable<T> list)
        {
            int result = 0;
            foreach (var item in list)
            {
                // The inverse of ConvertToList, e.g. ordinals {0, 2} give 1 | 4 = 5.
                int p = (int)Math.Pow(2, Convert.ToInt32(item));
                result |= p;
            }

            return result;
        }
    }
}
