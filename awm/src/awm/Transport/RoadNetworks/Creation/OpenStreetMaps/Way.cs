/*
 * A parsed OSM way: the nodes it references, in document order, plus its name and oneway flag.
 * Nodes starts as an empty list.
 */
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using System.Collections.Generic;
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class Way : OSMPrimitiveType
    {
        #region Constructor
        public Way()
        {
            Nodes = new List<INode>();
        }
        #endregion //Constructor

        #region Properties
        public List<INode> Nodes { get; set; }
        public string Name { get; set; }
        public bool Oneway { get; set; }
        #endregion //Properties
    }
}
