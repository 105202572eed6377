/*
 * Reads attributes from XML nodes and readers as strings or numbers, treating a missing attribute
 * as an empty string. GetLong and GetDouble build on GetString and the string parsers, so a
 * missing or empty value gives 0, while text that is present but malformed throws FormatException.
 */
using System.Xml;
using OpenStreetMaps.Model;
using OpenStreetMaps.System;

namespace OpenStreetMaps.Xml
{
    public static class XmlExtensions
    {
        public static string GetAttributeValue(this XmlReader reader, string attribute)
        {
            if (reader[attribute] != null) return reader[attribute];
            else return "";
        }

        public static string GetString(this XmlNode node, string attributeName)
        {
            if (node.Attributes[attributeName] != null)
                return node.Attributes[attributeName].Value;
            else return "";
        }

        public static long GetLong(this XmlNode node, string attributeName)
        {
            var result = node.GetString(attributeName);

            // An empty value counts as missing, so ref="" gives 0 just like no ref at all.
            if (!string.IsNullOrEmpty(result))
                return result.ToLong();
            else return default(long);
        }

        public static double GetDouble(this XmlNode node, string attributeName)
        {
            var result = node.GetString(attributeName);

            if (!string.IsNullOrEmpty(result))
                return result.ToDouble();
            else return default(double);
        }
    }
}
