using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalnetec.Overpass
{
    /// <summary>The JSON model of the query results returned by the Overpass API.</summary>
    /// <remarks>More information at https://wiki.openstreetmap.org/wiki/Overpass_API/Overpass_QL#Output_format_.28out.29. </remarks>
    public sealed class OverpassApiQueryResult
    {
        /// <summary>
        /// Null if the answer has no "elements" property.
        /// </summary>
        [JsonProperty("elements")]
        public List<Element> Elements { get; set; }

        /// <summary>The model for an OSM element.</summary>
        /// <remarks>More information at https://wiki.openstreetmap.org/wiki/Elements. </remarks>  
        public sealed class Element
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("id")]
            public ulong Id { get; set; }

            /// <summary>
            /// Filled only for ways; nodes and relations leave it null.
            /// </summary>
            [JsonProperty("nodes")]
            public List<ulong> NodeIds { get; set; }

            /// <summary>
            /// Filled only when the query asks for geometry output; it is expected to pair by index
            /// with NodeIds.
            /// </summary>
            [JsonProperty("geometry")]
            public List<ElementCoordinates> NodeCoordinates { get; set; }

            /// <summary>
            /// Null when the element carries no tags.
            /// </summary>
            [JsonProperty("tags")]
            public Dictionary<string, string> Tags { get; set; }

        }

        /// <summary>The model for the geographic coordinates of an OSM element.</summary>
        /// <remarks>More information at https://wiki.openstreetmap.org/wiki/Elements. </remarks>  
        public sealed class ElementCoordinates
        {
            /// <summary>
            /// Decimal keeps the exact digits sent in the JSON.
            /// </summary>
            [JsonProperty("lat")]
            public decimal Latitude { get; set; }

            [JsonProperty("lon")]
            public decimal Longitude { get; set; }
        }
    }
}
