using System;

namespace zalnetec.Road_Network.Objects.Osm
{
    /// <summary>
    /// Object containing OSM street classification values set to true if this type shall be included as an arc, false if not.
    /// </summary>
    public class OsmStreetTypes
    {
        /// <summary>
        /// Every classification defaults to true, so an unchanged object includes all listed road
        /// types.
        /// </summary>
        public bool Motorway { get; set; } = true;

        public bool Trunk { get; set; } = true;

        public bool Primary { get; set; } = true;

        public bool Secondary { get; set; } = true;

        public bool Tertiary { get; set; } = true;

        public bool Residential { get; set; } = true;

        public bool Service { get; set; } = true;

        /// <summary>
        /// Pedestrian ways are included by default like motor roads.
        /// </summary>
        public bool Pedestrian { get; set; } = true;
    }
}
