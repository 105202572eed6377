/*
 * A Node is a waypoint that can belong to an Arc. Its constructors always give it its own copy of
 * the position. The Arc and ExternalId setters pass the old and new value to SetDirty before
 * storing and raising a change notification. HasDirtyComponents also reports the node as dirty
 * when its Arc is dirty, and Sequence reads the node's index from that Arc's Nodes list.
 */
using System;
using System.ComponentModel;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;
using System.Xml.Serialization;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Transport
{
    [Serializable]
    [FriendlyName("Der", "Wegpunkt", "Die", "Wegpunkte")]
    public class Node : PointBase
    {
        public Node()
            : base()
        {
        }

        public Node(PointBaseType type)
            : base(type)
        {
        }

        /// <summary>
        /// Copies the position and defaults the type to WEGPUNKT.
        /// </summary>
        public Node(LatLon c)
            : this()
        {
            Position = new LatLon(c);
            Type = PointBaseType.WEGPUNKT;
        }

        public Node(LatLon c, PointBaseType type)
            : this(c)
        {
            // Runs after the chained constructor has set WEGPUNKT, so the given type replaces that
            // default.
            Type = type;
        }

        /// <summary>
        /// Only the type and position are copied; Arc and ExternalId are not, so the copy is on no
        /// arc and its Sequence is -1.
        /// </summary>
        public Node(Node n) : base(n)
        {
            this.Position = new LatLon(n.Position);
            // Assigning through the Type property runs SetDirty and OnPropertyChanged, unlike the
            // base constructor, which writes the field directly.
            this.Type = n.Type;
        }

        public override PointBase CreateDeepCopy()
        {
            return new Node(this);
        }

        [XmlIgnore()]
        [Browsable(false)]
        public override bool HasDirtyComponents
        {
            get
            {
                // True when the base reports dirty components or the node's arc is itself dirty; a
                // null Arc adds nothing.
                if (base.HasDirtyComponents) 
                {
                    return true;
                }
                if (Arc != null && Arc.IsDirty)
                {
                    return true;
                }
                return false;
            }
            protected set
            {
                base.HasDirtyComponents = value;
            }
        }

        private Arc arc;
        [XmlIgnore()]
        public Arc Arc
        {
            get
            {
                return arc;
            }
            set
            {
                // SetDirty receives the old and new arc before the field is replaced.
                SetDirty(arc, value);
                arc = value;
                OnPropertyChanged("Arc");
            }
        }

        /// <summary>
        /// Position within the owning arc's Nodes, or -1 when the node is not on an arc or not
        /// found in that list.
        /// </summary>
        public int Sequence
        {
            get
            {
                if (this.Arc != null)
                {
                    return Arc.Nodes.IndexOf(this);
                }
                return -1;
            }
        }

        private string externalId;
        public string ExternalId
        {
            get
            {
                return externalId;
            }
            set
            {
                // As with Arc, the old and new values go to SetDirty before the field is
                // overwritten.
                SetDirty(externalId, value);
                externalId = value;
                OnPropertyChanged("ExternalId");
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", Id, Type.ToString(), Position.ToInvariantString());
        }
    }
}
