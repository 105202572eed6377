/*
 * An OSM node with id, coordinates and a ref value, filled from node elements by the parser.
 */
namespace OpenStreetMaps.Model
{
    public class Node : OsmElement
    {
        public long Ref { get; set; }

        public long Uid { get; set; }



        //Lattitude
        public double Lat { get; set; }

        //Longitude
        public double Lon { get; set; }
    }
}
