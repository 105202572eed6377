/*
 * A parsed OSM node: its ID from OSMPrimitiveType plus latitude and longitude, filled by OSMParser
 * and read through INode.
 */
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class OSMNode : OSMPrimitiveType, INode
    {
        #region Members
        private double latitude;
        private double longitude;
        #endregion //Members

        #region Properties
        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }

        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        #endregion //Properties
    }
}
