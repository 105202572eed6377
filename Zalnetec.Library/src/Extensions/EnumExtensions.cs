using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Zalnetec.Library.Extensions
{
    /// <summary>
    /// Maps enum values to their DescriptionAttribute texts, and converts lists of enum values to
    /// and from int bit masks in which a member with value n stands for bit 2^n.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Liefert die Beschreibung des Aufzählungswertes, die mit einem Attribut DescriptionAttribute angegeben wurde.
        /// Ist kein Attribut vorhanden wird der Wert als String (Enumeratorname) geliefert.
        /// </summary>
        /// <example>
        /// Aufzählung: 
        ///         public enum BuchungszeitartType
        ///         {
        ///             [Description("Kundenarbeitszeit")] KundenArbeitszeit,
        ///             [Description("Interne Arbeitszeit")] InterneArbeit,
        ///             [Description("Urlaub")] Urlaub,
        ///             [Description("Krankheit")] Krankheit,
        ///             [Description("Feiertag")] Feiertag,
        ///             [Description("Sonstige (bitte angeben)")] Sonstige
        ///         }
        ///         
        /// GetDescription(BuchungszeitartType.Krankheit) liefert "Krankheit".
        /// </example>
        /// <param name="value">Aufzählungswert.</param>
        /// <returns>Erste Attribut-Beschreibung als String</returns>
        public static string GetDescription(this Enum value)
        {
            // For a value that is not a declared member, ToString gives a number or a combined
            // text. GetField then finds nothing and that text is returned.
            var result = value.ToString();

            FieldInfo fieldInfo = value.GetType().GetField(result);
            if (fieldInfo != null)
            {
                // Inherited attributes are not searched, and only the first DescriptionAttribute
                // counts.
                var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0)
                    result = attributes[0].Description;
            }

            return result;
        }

        /// <summary>
        /// Erstellt eine Liste der im Enumerator vorhandenen Beschreibungen
        /// </summary>
        /// <example>
        /// List&lt;string&gt; list = typeof(BuchungszeitartType).GetDescriptions();
        /// </example>
        /// <param name="type">EnumType</param>
        /// <returns>Liste mit Beschreibungen aller Aufzählungselemente</returns>
        public static List<string> GetDescriptions(this Type type)
        {
            var values = new List<string>();
            // The order follows Enum.GetValues, which is sorted by underlying value, not by
            // declaration order.
            foreach (Enum enumValue in Enum.GetValues(type))
            {
                values.Add(GetDescription(enumValue));
            }
            return values;
        }

        /// <summary>
        /// Erstellt eine Liste der Aufzählungs-Werte und deren Beschreibung (in DescriptionAttribute).
        /// </summary>
        /// <param name="type">Aufzählungstype</param>
        /// <returns>Liste der Werte (Elemente sind KeyValuePairs aus Enum-Wert und Beschreibung)</returns>
        /// <example>
        /// EintragsartType type = EintragsartType.Bemerkung;
        /// IList enumList = type.GetType().GetEnumValueMap();
        /// 
        ///  comboBox1.DataSource = enumList;
        ///  comboBox1.DisplayMember = "Value";
        ///  comboBox1.ValueMember = "Key";
        /// </example>
        public static IList GetEnumValueMap(this Type type)
        {
            // Each KeyValuePair exposes "Key" and "Value", which data binding can use as member
            // names.
            ArrayList list = new ArrayList();

            foreach (Enum enumValue in Enum.GetValues(type))
            {
                list.Add(new KeyValuePair<Enum, string>(enumValue, enumValue.GetDescription()));
            }

            return list;
        }

        /// <summary>
        /// Liefert das Enum-Element zurück, das der angegebene Text beschreibt. Dabei wird jeweils via Text verglichen, wobei Groß- und Kleinschreibung beachtet wird.
        /// </summary>
        /// <param name="type">Typ des Enums</param>
        /// <param name="description">Text der Enum-Beschreibung</param>
        /// <returns>Enum oder null wenn nicht gefunden</returns>
        public static object GetEnumValueForDescription(this Type type, string description)
        {
            foreach (Enum enumValue in Enum.GetValues(type))
            {
                // Ordinal, case-sensitive comparison. If two members share a description, the one
                // with the lower value wins. A null description never matches, so the result is
                // null.
                if (enumValue.GetDescription().Equals(description))
                {
                    return enumValue;
                }
            }
            return null;
        }
                
        /// <summary>
        /// Liefert die definierten Werte im Enum als Liste der gewünschten Elemente.
        /// </summary>
        /// <example>
        /// IList list = EnumExtensions.GetValues&lt;MyEnum&gt;();
        /// </example>
        /// <typeparam name="T">T muss einen Enumerator-Typ haben</typeparam>
        /// <returns>Liste der Elemente (leer, wenn T kein Enum ist)</returns>
        public static IList<T> GetValues<T>()
        {
            List<T> list = new List<T>();

            Type type = typeof(T);
            // A type parameter that is not an enum yields an empty list rather than an exception.
            if (type.IsEnum)
            {
                foreach (T value in Enum.GetValues(type))
                {
                    list.Add(value);
                }
            }

            return list;
        }
        
        /// <summary>
        /// Liefert die Ordinalwerte der Enum-Eintraege.
        /// </summary>
        /// <remarks>Der Algorithmus setzt logisch voraus, dass jeder Eintrag einen Ordinalwert hat, so wie es bei Enums üblich ist.</remarks>
        /// <param name="list">Eine EnumList</param>
        /// <returns>Eine Liste von Ordinalwerten.</returns>
        public static List<int> GetOrdinals(IEnumerable<Enum> list)
        {
            List<int> ordinals = new List<int>();
            foreach (var item in list)
            {
                // Convert.ToInt32 throws OverflowException for underlying values outside the int
                // range.
                ordinals.Add(Convert.ToInt32(item));
            }
            return ordinals;
        }

        /// <summary>
        /// Erzeugt aus einen Integer-Wert (intValue) eine Liste mit Enums aus dem angeforderten Enum-Typ.
        /// </summary>
        /// <example>
        /// var zielliste = EnumExtensions.ConvertToList&lt;MyEnum&gt;(intValue);
        /// </example>
        /// <typeparam name="T">Typ des Enums</typeparam>
        /// <param name="value">Wert, der die Enum-Werte enthält über bitweisen Operator</param>
        /// <returns>Liste mit allen bitweise berücksichtigten Enum-Werten</returns>
        public static List<T> ConvertToList<T>(int value)
        {
            // A member with value n is tested against bit 2^n, not against its own value. With
            // members 0, 1 and 3, value 11 (binary 1011) selects all three. Only values 0 to 30
            // give a bit that fits in an int.
            var myZielList = new List<T>();
            foreach (T day in GetValues<T>())
            {
                int val = (int)Math.Pow(2, Convert.ToInt32(day));
                if ((value & val) == val)
                {
                    myZielList.Add(day);
                }
            }
            return myZielList;
        }

        /// <summary>
        /// Erzeugt aus einer Liste von EnumElementen einen Integer-Wert (IntValue) (Addiert die Werte der Enums).
        /// </summary>
        /// <typeparam name="T">Typ des Enums</typeparam>
        /// <param name="list">Liste mit Enums</param>
        /// <returns>Wert, der die Enum-Werte enthält über bitweisen Operator</returns>
        public static int ConvertToIntValue<T>(IEnumerable<T> list)
        {
            // Inverse of ConvertToList. Members 1 and 3 give 2 | 8 = 10. OR makes duplicates count
            // once, and an empty list gives 0.
            int theValue = 0;

            foreach (T day in list)
            {
                int val = (int)Math.Pow(2, Convert.ToInt32(day));
                theValue |= val;
            }

            return theValue;
        }
    }
}
