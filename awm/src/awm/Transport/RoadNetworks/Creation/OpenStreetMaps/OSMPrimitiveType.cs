/*
 * Base for parsed OSM elements, giving nodes and ways their numeric ID.
 */
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public abstract class OSMPrimitiveType
    {
        #region Properties
        public long ID { get; set; }
        #endregion //Properties
    }
}
