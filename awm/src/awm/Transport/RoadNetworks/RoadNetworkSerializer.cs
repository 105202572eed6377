/*
 * Reads and writes a road network as XML through XmlService.
 */
using System.Xml.Serialization;
using Zalnetec.Library.Xml;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class RoadNetworkSerializer
    {
        public void Write( string filename, RoadNetwork roadNetwork )
        {
            XmlService.Write( roadNetwork, filename );
        }

        public RoadNetwork Read( string filename )
        {
            // The as cast yields null when the deserialized object is not a RoadNetwork.
            return XmlService.Read( filename, typeof( RoadNetwork ) ) as RoadNetwork;
        }
    }
}
