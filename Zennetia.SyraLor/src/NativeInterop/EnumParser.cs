using System;
using System.Collections.Generic;

namespace NativeInterop
{
    /// <summary>
    /// Enum helpers; the type argument of the class is the base of the enums (System.Enum).
    /// </summary>
    internal static class EnumParser<TEnumBase>
    {
        /// <summary>
        /// Parses a member name (ignoring case) or a number; false when it names no member.
        /// </summary>
        public static bool TryParse<T>(string value, out T result) where T : struct
        {
            result = default(T);
            if (string.IsNullOrEmpty(value))
                return false;
            T parsed;
            if (!Enum.TryParse(value.Trim(), true, out parsed))
                return false;
            if (!Enum.IsDefined(typeof(T), parsed) && !IsFlags(typeof(T)))
                return false;
            result = parsed;
            return true;
        }

        /// <summary>
        /// The member with the name (ignoring case); numbers are not accepted.
        /// </summary>
        public static bool ValueForNameIgnoreCase<T>(string name, out T result) where T : struct
        {
            foreach (var member in Enum.GetNames(typeof(T)))
            {
                if (string.Equals(member, name, StringComparison.OrdinalIgnoreCase))
                {
                    result = (T)Enum.Parse(typeof(T), member);
                    return true;
                }
            }
            result = default(T);
            return false;
        }

        public static IEnumerable<T> GetValues<T>() where T : struct
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Every member of the enum, in order.
        /// </summary>
        public static IEnumerable<T> AllVals<T>() where T : struct
        {
            return GetValues<T>();
        }

        private static bool IsFlags(Type type)
        {
            return type.IsDefined(typeof(FlagsAttribute), false);
        }
    }
}
