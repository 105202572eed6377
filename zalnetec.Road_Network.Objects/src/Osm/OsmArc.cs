namespace zalnetec.Road_Network.Objects.Osm
{
    /// <summary>
    /// Extension of the generall Arc class containing open street map specific types. For further details see https://wiki.openstreetmap.org/wiki/Key:highway.
    /// </summary>
    public class OsmArc : Arc
    {
        /// <summary>
        /// Road classification of the arc from the OSM highway key.
        /// </summary>
        public OsmStreetTypesEnum StreetType { get; set; }

        /// <summary>
        /// Whether the arc runs over a bridge or through a tunnel.
        /// </summary>
        public BridgeOrTunnel IsBridgeOrTunnel { get; set; }
    }
}
