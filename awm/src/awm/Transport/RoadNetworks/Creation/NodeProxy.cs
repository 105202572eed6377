using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    /// <summary>
    /// This class is required to debridge road-nnetwork-impl <see cref="Node"/> class
    /// from neutral interfaces and add them to arc generation
    /// </summary>
    public class NodeProxy : INode
    {
        /// <summary>
        /// Positions are read from and written to the wrapped node, so edits reach the road network
        /// object.
        /// </summary>
        private Node node;

        public NodeProxy(Node node)
        {
            this.node = node;
        }

        public Node Node
        {
            get { return node; }
        }

        public double Latitude
        {
            get
            {
                return this.node.Position.Lat;
            }
            set
            {
                // LatLon is replaced as a whole, keeping the other coordinate unchanged.
                this.node.Position = new LatLon(value, this.node.Position.Lon);
            }
        }

        public double Longitude
        {
            get
            {
                return this.node.Position.Lon;
            }
            set
            {
                this.node.Position = new LatLon(this.node.Position.Lat, value);
            }
        }
    }
}
