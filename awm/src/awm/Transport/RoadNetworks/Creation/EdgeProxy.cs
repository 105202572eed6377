/*
 * Wraps an Arc as an IEdge. Its node list mirrors the Arc's nodes as NodeProxy wrappers, while the
 * one-way flag and the reverse link pass straight through to the Arc. The constructor wraps the
 * existing nodes once, so later changes must go through the Nodes setter to keep both lists in
 * step.
 */
using zalnetec.awm.Transport.RoadNetworks;

using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    /// <summary>
    /// Proxy class for road-network-impl <see cref="Arc"/> to implement the interface <see cref="IEdge"/>
    /// </summary>
    public class EdgeProxy : IEdge
    {
        private Arc edge;
        private EdgeProxy reverse;
        private IList<INode> nodes;

		public EdgeProxy(Arc edge)
		{
			this.edge = edge;
            this.nodes = new List<INode>(this.edge.Nodes.Count);
            foreach (var node in this.edge.Nodes)
	        {
                this.nodes.Add(new NodeProxy(node));
	        }
		}

        /// <summary>
        /// The containing road-network-impl <see cref="Arc"/>
        /// </summary>
        public Arc Edge
        {
            get
            {
                return this.edge;
            }
        }

        public IEnumerable<INode> Nodes
        {
            get
            {
                return this.nodes;
            }
            set
            {
                this.nodes = new List<INode>(value);
                IList<Node> arcNodeList = new List<Node>(this.nodes.Count);

                // Every item must be a NodeProxy, because the Arc can only hold the wrapped Node
                // objects.
                foreach (NodeProxy nodeProxy in value)
                {
                    arcNodeList.Add(nodeProxy.Node);
                }
                // The old collection is emptied before it is replaced, so anyone still holding the
                // previous instance sees it cleared.
                this.edge.Nodes.Clear();
                this.edge.Nodes = new System.Collections.ObjectModel.ObservableCollection<Node>(arcNodeList);
            }
        }

        public bool IsOneway
        {
            get
            {
                return edge.IsOneway;
            }
            set
            {
                this.edge.IsOneway = value;
            }
        }

        public IEdge Reverse
        {
            get
            {
                return this.reverse;
            }

            set
            {
                // The underlying Arcs are linked as well, so the importer can later find the
                // reverse arc through Arc.Reverse alone.
                this.reverse = value as EdgeProxy;
                this.edge.Reverse = ((EdgeProxy)value).Edge;
            }
        }
    }
}
