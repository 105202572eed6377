using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using log4net;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    /// <summary>
    /// This class is used to bridge road-networks-impl in
    /// order to create objects which suit it's needs (e.g. incorporate params into
    /// the edges) from neutral interfaces. If used, be sure to adjust interface!
    /// </summary>
    public class LogisticObjectFactory : INodeFactory, IEdgeFactory, IIntersectionFactory
    {
        /// <summary>
        /// Intersections created by this factory are stored through this controller.
        /// </summary>
        ResourceManager resources;
        IntersectionController intersectionController;

        public int ArtificialReverseEdgeShift
        {
            get;
            set;
        }

        public double IntersectionDistance
		{
			get;
			set;
		}

        public LogisticObjectFactory(ResourceManager resources, double intersectionDistance, int artificialReverseEdgeShift)
        {
			this.IntersectionDistance = intersectionDistance;
            this.ArtificialReverseEdgeShift = artificialReverseEdgeShift;
            this.resources = resources;
            this.intersectionController = new IntersectionController(resources);
        }


        public IEdge CreateEdge()
        {
            return new EdgeProxy(new Arc());
        }

        public IEdge CreateReverseEdge(IEdge edge)
        {
            Arc arc = ((EdgeProxy)edge).Edge;
            // The reverse arc is offset by half of the configured shift.
            Arc reverseArc = new ArcToolHelper().CreateReverse(arc, this.ArtificialReverseEdgeShift / 2.0);

            if (reverseArc != null)
            {
                var nodesToMove = new List<Node>(arc.Nodes);
                // Node is copied so the begin point can lead the list without changing the arc's
                // own begin node.
                nodesToMove.Insert(0, new Node(arc.Begin));
                GeographicHelper.Shift(nodesToMove, this.ArtificialReverseEdgeShift / 2.0);
            }

            return reverseArc != null ? new EdgeProxy(reverseArc) : null;
        }

        public IIntersection CreateIntersection(double longitude, double latitude)
        {
            // Unlike the overload taking a node, this one stores a new intersection through the
            // controller.
            return new IntersectionProxy(this.intersectionController.AddIntersection(new Zennetia.SyraLor.LatLon(latitude, longitude), 0, false, false));
        }

        /// <summary>
        /// Creates an intersection proxy with as less information as possible to but
        /// contain extensive information in order to enable compatability to other situations.
        /// E.g. used in matching intersections to nodes
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public IIntersection CreateIntersection(INode from)
        {
            // The intersection built here is not stored; it serves only for comparison with nodes.
            return new IntersectionProxy(new Intersection() { Position = new Zennetia.SyraLor.LatLon(from.Latitude, from.Longitude) });
        }

        public INode CreateNode(double longitude, double latitude)
        {
            // New nodes are typed as plain waypoints.
            return new NodeProxy(new Node(new Zennetia.SyraLor.LatLon(latitude, longitude), PointBaseType.WEGPUNKT));
        }
    }
}
