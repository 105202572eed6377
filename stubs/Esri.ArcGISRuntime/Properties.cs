// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime): assembly attributes and the string resources of the converters.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Esri.ArcGISRuntime.UI")]

namespace Esri.ArcGISRuntime.Properties
{
    /// <summary>Message texts the converters of the view controls throw with.</summary>
    internal static class Resources
    {
        internal static string GetString(string name)
        {
            switch (name)
            {
                case "Converter_TypeToStringNotSupported": return "Conversion to the requested type is not supported.";
                case "StringToArrayConverter_TypeNotSupported": return "Only conversion to {0} is supported.";
                case "Generic_RequiredParameterIsNullOrEmpty": return "A required parameter is null or empty.";
                default: return name;
            }
        }
    }
}
