/*
 * Attaches display names to a class (an article plus a noun, in singular and plural) and reads
 * them back through extension methods on Type. GetFriendlyName delegates to GetPlural or
 * GetSingular. Each of those scans the type's custom attributes, including inherited ones, and
 * builds its text from the first FriendlyNameAttribute it finds. A type without the attribute
 * yields an empty string.
 */
using System;
using System.Reflection;

namespace Zalnetec.Library.Data
{
	#region Attribut

	[AttributeUsage(AttributeTargets.Class)]
	public class FriendlyNameAttribute : Attribute
	{

		public string Singular { get; set; }
		public string Plural { get; set; }
		public string SingularArticle { get; set; }
		public string PluralArticle { get; set; }

		public FriendlyNameAttribute(string singularArticle, string singular, string pluralArticle, string plural)
		{
			SingularArticle = singularArticle;
			PluralArticle = pluralArticle;
			Singular = singular;
			Plural = plural;
		}

	}
	#endregion

	#region Typ-Erweiterung
	public static class FriendlyNameExtensions
	{
		public static string GetSingular(this Type type, bool addNounMarker = false)
		{
			foreach (Attribute attr in type.GetCustomAttributes(true))
			{
				if (attr is FriendlyNameAttribute)
				{
					var fName = attr as FriendlyNameAttribute;
					var result = "";
					if (addNounMarker == true)
					{
						// Article and noun are joined by one space. With SingularArticle "a" and
						// Singular "layer", addNounMarker true gives "a layer" and false gives
						// "layer".
						result = string.Format("{0} ", fName.SingularArticle);
					}
					result += fName.Singular;
					return result;
				}
			}
			return string.Empty;
		}

		public static string GetPlural(this Type type, bool addNounMarker = false)
		{
			foreach (Attribute attr in type.GetCustomAttributes(true))
			{
				if (attr is FriendlyNameAttribute)
				{
					var fName = attr as FriendlyNameAttribute;
					var result = "";
					if (addNounMarker == true)
					{
						result = string.Format("{0} ", fName.PluralArticle);
					}
					result += fName.Plural;
					return result;
				}
			}
			return string.Empty;
		}

		public static string GetFriendlyName(this Type type, bool addNounMarker = false, bool plural = false)
		{
			if (plural == true)
			{
				return type.GetPlural(addNounMarker);
			}
			else
			{
				return type.GetSingular(addNounMarker);
			}
		}


	}
	#endregion
}
