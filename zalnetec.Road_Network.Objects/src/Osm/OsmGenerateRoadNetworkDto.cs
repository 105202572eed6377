using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace zalnetec.Road_Network.Objects.Osm
{
    /// <summary>
    /// Object containing informations for the road network creation from OpenStreetMap data.
    /// </summary>
    public record OsmGenerateRoadNetworkDto : PostProcessingSettings
    {
        /// <summary>
        /// Ids of the OSM areas/ boundaries which envelope the road network to be converted
        /// </summary>
        [Required]
        public List<string> OsmRelationIds { get; set; } = new List<string>();

        /// <summary>
        /// road classifications to create lanes for. For each added classification, you need to ensure the required amount of allert tokens.
        /// </summary>
        public OsmStreetTypes StreetTypesToInclude { get; set; } = new OsmStreetTypes();

    }
}
