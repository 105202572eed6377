/*
 * Builds a readable type name. Generic types become the namespace, the name without its backtick
 * suffix, and comma-separated argument names in angle brackets; other types return FullName.
 */
using System;
using System.Text;

namespace Zalnetec.Library.Data {
	public class TypeHelper
	{

		///******************************************************************************************
		///  fügt nach dem Typ Komma getrennt die generischen Typen an, die durch <> gekennzeichnet sind
    ///******************************************************************************************
		public String GetGenericTypName(Type t) {
			if (t.IsGenericTypeDefinition || t.IsGenericType) {
				StringBuilder builder = new StringBuilder();
				builder.Append(t.Namespace).Append('.');
				// generische Typbezeichnung kommt nach einem Backtick `, Anzahl kann 0 - 9 sein
				int tickIndex = t.Name.IndexOf('`');
				// Example: List<int> has Name "List`1", so tickIndex is 4 and the result is
				// "System.Collections.Generic.List<System.Int32>".
				if (tickIndex > 0) {
					builder.Append(t.Name.Substring(0, tickIndex));
				}
				else {
					builder.Append(t.Name);
				}
				builder.Append('<');
				bool isFirst = true;
				foreach (Type generictype in t.GetGenericArguments()) {
					if (isFirst) {
						isFirst = false;
					}
					else {
						builder.Append(',');
					}
					// Open parameters such as T have no FullName, so the open List<> definition
					// yields "System.Collections.Generic.List<T>".
					if (generictype.FullName != null) {
						builder.Append(generictype.FullName);
					}
					else {
						builder.Append(generictype.Name);
					}
				}
				builder.Append('>');
				return builder.ToString();
			}
			return t.FullName;
		}

	}

}
