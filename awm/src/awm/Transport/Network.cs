/*
 * Keeps a network's arcs in a private list and exposes that list as the network itself, through
 * both the generic and non-generic list interfaces. Single-arc edits reach arcs_ListChanged, which
 * marks the network dirty, drops the cached bounding box and raises ArcChanged or ArcListChanged.
 * The bulk Add and Remove overloads detach that handler, change the list, then update the same
 * state by hand and raise one batch event. On top of the list sit derived views: coordinates, node
 * lists, lengths in kilometres, centre, bounding box, extent and a begin/end adjacency map.
 * UpdateReverses links each arc to its opposite-direction partner.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Gis;
using zalnetec.awm.Syralor;
using zalnetec.awm.ArcGis;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zennetia.SyraLor;
using Zalnetec.Library.Controllers;
using System.Xml.Serialization;

namespace zalnetec.awm.Transport
{
    [Serializable()]
    public abstract class Network : GisObject, IList<Arc>, IList
    {
        #region properties

        /// <summary>
        /// Backing store for every arc. All list members below delegate to it, and its ListChanged
        /// event is how single-arc edits mark the network dirty and reset the bounding-box cache.
        /// </summary>
        private FastBindingList<Arc> arcs;

        #endregion

        public Network()
        {
            arcs = new FastBindingList<Arc>();
            arcs.ListChanged += arcs_ListChanged;
        }

        /// <summary>
        /// Runs once per list change. Only an ItemChanged change is reported as ArcChanged, for the
        /// arc at NewIndex. Every other kind, such as an add or a delete, becomes the argument-less
        /// ArcListChanged, so listeners must rescan the list themselves.
        /// </summary>
        void arcs_ListChanged(object sender, ListChangedEventArgs e)
        {
            HasDirtyComponents = true;

            // reset BoundingBox
            boundingBox = null;

            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                OnArcChanged(arcs[e.NewIndex]);
            }
            else
            {
                OnArcListChanged();
            }

            SetDirty();
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// To the extent the list honours this flag, edits made before ResumeArcChangeNotifications
        /// skip arcs_ListChanged. The dirty flag, bounding-box cache and change events then stay as
        /// they were, and resuming raises nothing for the skipped edits.
        /// </summary>
        public void SuspendArcChangeNotifications()
        {
            arcs.RaiseListChangedEvents = false;
        }

        public void ResumeArcChangeNotifications()
        {
            arcs.RaiseListChangedEvents = true;
        }

        [field: XmlIgnore()]
        public event DataEventHandler<IEnumerable<Arc>> ArcsRemoved;
        protected void OnArcsRemoved(IEnumerable<Arc> removedArcs)
        {
            if (ArcsRemoved != null)
            {
                ArcsRemoved(this, removedArcs);
            }
        }

        /// <summary>
        /// Wraps the single arc in a one-element list, so ArcsRemoved subscribers always receive a
        /// sequence.
        /// </summary>
        protected void OnArcsRemoved(Arc removedArc)
        {
            OnArcsRemoved(new List<Arc>() { removedArc });
        }

        [field: XmlIgnore()]
        public event DataEventHandler<Arc> ArcAdded;

        [field: XmlIgnore()]
        public event DataEventHandler<IEnumerable<Arc>> ArcsAdded;

        /// <summary>
        /// Only the single-arc Add and Insert raise ArcAdded. The bulk Add reports through
        /// ArcsAdded instead, so a subscriber that wants every addition needs both events.
        /// </summary>
        protected void OnArcAdded(Arc addedArc)
        {
            if (ArcAdded != null)
            {
                ArcAdded(this, addedArc);
            }

        }

        [field: XmlIgnore()]
        public event DataEventHandler<Arc> ArcChanged;
        protected void OnArcChanged(Arc changedArc)
        {
            if (ArcChanged != null)
            {
                ArcChanged(this, changedArc);
            }
        }


        [field: XmlIgnore()]
        public event EventHandler ArcListChanged;
        protected void OnArcListChanged()
        {
            if (ArcListChanged != null)
            {
                ArcListChanged(this, EventArgs.Empty);
            }
        }

        protected void OnArcsAdded(IEnumerable<Arc> addedArcs)
        {
            if (ArcsAdded != null)
                ArcsAdded(this, addedArcs);
        }

        /// <summary>
        /// A null arc or one already contained is ignored without an error. The list add runs
        /// arcs_ListChanged first, and ArcAdded follows.
        /// </summary>
        public virtual void Add(Arc arc)
        {
            if (arc != null && !arcs.FastContains(arc))
            {
                ((IList<Arc>)arcs).Add(arc);
                OnArcAdded(arc);
            }
        }
        


        /// <summary>
        /// Arcs already present are filtered out before AddRange, so ArcsAdded carries only the
        /// arcs actually added. Unlike arcs_ListChanged, this path calls neither SetDirty nor the
        /// Count property change.
        /// </summary>
        public virtual void Add(IReadOnlyCollection<Arc> arcsToAdd)
        {
            var arcsToAddList = arcsToAdd.Where(x => !arcs.FastContains(x)).ToList();
            
            arcs.ListChanged -= new ListChangedEventHandler(arcs_ListChanged);
            arcs.AddRange(arcsToAddList);
            arcs.ListChanged += new ListChangedEventHandler(arcs_ListChanged);

            // With the handler detached, the dirty flag and events are set here by hand. The
            // cached bounding box is cleared here as well.
            HasDirtyComponents = true;
            boundingBox = null;
            OnArcsAdded(arcsToAddList);
            OnArcListChanged();
        }

        public virtual bool Remove(Arc removedArc)
        {
            return Remove(removedArc, true);
        }

        /// <summary>
        /// The flag lets the bulk Remove suppress the per-arc ArcsRemoved event. When the arc is
        /// not in the list, the method raises nothing and returns false.
        /// </summary>
        private bool Remove(Arc removedArc, bool raiseArcsRemoved)
        {
            if (arcs.Remove(removedArc))
            {
                if (raiseArcsRemoved)
                {
                    OnArcsRemoved(removedArc);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The result of each Remove is not checked, so ArcsRemoved receives the whole input
        /// collection, including arcs that were never in the network. Like the bulk Add, this path
        /// skips SetDirty and the Count property change.
        /// </summary>
        public virtual void Remove(IReadOnlyCollection<Arc> removedArcs)
        {
            arcs.ListChanged -= new ListChangedEventHandler(arcs_ListChanged);
            foreach (var removedArc in removedArcs)
            {
                Remove(removedArc, false);
            }
            arcs.ListChanged += new ListChangedEventHandler(arcs_ListChanged);
            HasDirtyComponents = true;
            boundingBox = null;
            OnArcsRemoved(removedArcs);
            OnArcListChanged();
        }

        /// <summary>
        /// Pairs the arc with the arc that WithIntersections finds running from arc.End back to
        /// arc.Begin, and links the two both ways. A two-way arc takes its type from that partner;
        /// a one-way arc keeps its own. When no partner exists, only arc.Reverse is cleared.
        /// </summary>
        public void UpdateReverses(Arc arc)
        {
            var reverseArc = this.WithIntersections(arc.End, arc.Begin);
            if (reverseArc != null)
            {
                arc.Reverse = reverseArc;
                reverseArc.Reverse = arc;
                if (!arc.IsOneway)
                {
                    arc.Type = arc.Reverse.Type;
                }
            }
            else
            {
                arc.Reverse = null;
            }
        }

        public void UpdateReverses(IEnumerable<Arc> arcs)
        {
            foreach (var arc in arcs)
            {
                UpdateReverses(arc);
            }
        }

        public override List<LatLon> GetCoordinates()
        {
            var list = new List<LatLon>();
            foreach (Arc arc in this)
            {
                list.AddRange(arc.GetCoordinates());
            }
            return list;
        }

        /// <summary>
        /// Always returns a new list, so the caller can keep or change it while the network
        /// changes.
        /// </summary>
        public virtual List<Arc> GetAllArcs(bool includeDisabledArcs = true)
        {
           if (includeDisabledArcs)
           {
               return new List<Arc>(this);
           }
           return new List<Arc>(this.Where(a => a.IsDisabled == false));
        }

        /// <summary>
        /// Disabled arcs are always included, and nodes are appended arc by arc with no
        /// de-duplication.
        /// </summary>
        public IList<Node> GetAllNodes(bool includeIntersections = true)
        {
            List<Node> result = new List<Node>();

            foreach (Arc arc in GetAllArcs(includeDisabledArcs: true))
            {
                result.AddRange(arc.GetAllNodes(includeIntersections));
            }

            return result;
        }

        /// <summary>
        /// Sums every arc, including disabled arcs and both directions of a two-way street, then
        /// converts metres to kilometres rounded to two decimals. For example, 1234.567 m plus 500
        /// m gives 1734.567 m, returned as 1.73.
        /// </summary>
        public double GetLength()
        {
            double sum = 0;
            foreach (var arc in arcs)
            {
                sum += arc.GetLength(DistanceUnit.METERS);
            }
            return Math.Round(sum / 1000, 2);
        }

        /// <summary>
        /// Counts each street once by dropping an arc's Reverse from the working copy after taking
        /// the arc. Arc A (100 m), its reverse B (100 m) and one-way C (50 m) give 150 m, returned
        /// as 0.15.
        /// </summary>
        public virtual double GetStreetLength()
        {
            List<Arc> list = new List<Arc>(arcs);
            double sum = 0;
            while (list.Count > 0)
            {
                var arc = list.First();
                sum += arc.GetLength(DistanceUnit.METERS);
                list.Remove(arc);
                if (arc.Reverse != null)
                {
                    list.Remove(arc.Reverse);
                }
            }
            return Math.Round(sum / 1000, 2);
        }

        [Browsable(false)]
        [XmlIgnore()]
        public LatLon Center
        {
            // Returns the midpoint of the latitude and longitude extremes, not an average of the
            // points. With no coordinates, the extremes keep their start values, and the result is
            // built from non-finite numbers.
            get
            {
                double xMin = double.MaxValue;
                double xMax = double.MinValue;
                double yMax = double.MinValue;
                double yMin = double.MaxValue;
                foreach (Arc arc in arcs)
                {
                    foreach (LatLon node in arc.GetCoordinates())
                    {
                        if (node.Lon < xMin) xMin = node.Lon;
                        if (node.Lon > xMax) xMax = node.Lon;
                        if (node.Lat > yMax) yMax = node.Lat;
                        if (node.Lat < yMin) yMin = node.Lat;
                    }
                }
                return new LatLon((yMax - yMin) / 2 + yMin, (xMax - xMin) / 2 + xMin);
            }
        }

        /// <summary>
        /// Holds the cached result of GetBoundingBox; null means it must be rebuilt. The list
        /// handler and both bulk Add and Remove overloads reset it.
        /// </summary>
        private BoundingBox boundingBox;

        public override BoundingBox GetBoundingBox()
        {
            if (boundingBox == null)
            {
                // Built from GetAllNodes, so the nodes of disabled arcs are included.
                boundingBox = GetAllNodes().GetBoundingBox();
            }
            return boundingBox;
        }
        
        /// <summary>
        /// Not cached: unlike GetBoundingBox, every read walks all nodes again.
        /// </summary>
        public override zalnetec.awm.ArcGis.Objects.Envelope Extent
        {
            get
            {
                return ArcGisHelper.Extent(GetAllNodes());
            }
        }

        // from / to / arc
        public Dictionary<Intersection, Dictionary<Intersection, Arc>> GetAdjacencyMatrix()
        {
            // The outer key is arc.Begin and the inner key is arc.End; disabled arcs are included.
            // When several arcs share the same begin and end, only the first in list order is
            // stored.
            Dictionary<Intersection, Dictionary<Intersection, Arc>> matrix = new Dictionary<Intersection, Dictionary<Intersection, Arc>>();

            foreach (Arc arc in GetAllArcs())
            {
                Dictionary<Intersection, Arc> d = null;
                if (matrix.ContainsKey(arc.Begin))
                {
                    d = matrix[arc.Begin];
                }
                else
                {
                    d = new Dictionary<Intersection, Arc>();
                    matrix.Add(arc.Begin, d);
                }
                if (!d.ContainsKey(arc.End))
                {
                    d.Add(arc.End, arc);
                }
            }

            return matrix;
        }

        public override string ToString()
        {
            return Name;
        }

        #region IList<Arc> Members

        public int IndexOf(Arc arc)
        {
            return arcs.IndexOf(arc);
        }

        /// <summary>
        /// Unlike Add, Insert makes no null or duplicate check. ArcAdded follows the list's own
        /// notification.
        /// </summary>
        public void Insert(int index, Arc item)
        {
            arcs.Insert(index, item);
            OnArcAdded(item);
        }

        public void RemoveAt(int index)
        {
            // The arc is read first because the event needs it after it has left that index.
            Arc removedArc = arcs[index];
            arcs.RemoveAt(index);
            OnArcsRemoved(removedArc);
        }

        public Arc this[int index]
        {
            get
            {
                return ((IList<Arc>)arcs)[index];
            }
            set
            {
                ((IList<Arc>)arcs)[index] = value;
            }
        }

        #endregion

        #region ICollection<Arc> Members

        /// <summary>
        /// Copies the arcs first, because Remove takes them out of the backing list while it walks
        /// the collection. Routing through the bulk Remove gives listeners a single ArcsRemoved
        /// containing every arc.
        /// </summary>
        public void Clear()
        {
            Remove(new List<Arc>(arcs));
        }

        public bool Contains(Arc arc)
        {
            return arcs.FastContains(arc);
        }

        public void CopyTo(Arc[] array, int arrayIndex)
        {
            arcs.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return arcs.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IEnumerable<Arc> Members

        public IEnumerator<Arc> GetEnumerator()
        {
            return arcs.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return arcs.GetEnumerator();
        }

        #endregion

        #region IList Members

        /// <summary>
        /// A value that is not an Arc becomes null, and Add(Arc) ignores it, as it does a
        /// duplicate. The method still returns Count - 1, or -1 when the network is empty.
        /// </summary>
        public int Add(object value)
        {
            Add(value as Arc);
            return Count - 1;
        }

        public bool Contains(object value)
        {
            Arc arc = value as Arc;
            return ((arc == null) ? false : arcs.FastContains(arc));
        }

        public int IndexOf(object value)
        {
            return arcs.IndexOf(value as Arc);
        }

        public void Insert(int index, object value)
        {
            Insert(index, value as Arc);
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            Remove(value as Arc);
        }

        #endregion

        #region IList Members

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = value as Arc;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Checks for a null array, a negative index and too little space, then writes the arcs one
        /// by one. Array.SetValue throws if the array's element type cannot hold an Arc.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("Array is null");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("The index is less than zero");
            }
            if (array.Length - index < arcs.Count)
            {
                throw new ArgumentException("The number of elements in the source ICollection is greater than the available space from index to the end of the destination array");
            }
            foreach (Arc arc in arcs)
            {
                array.SetValue(arc, index);
                index++;
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        private object syncRoot = new object();
        public object SyncRoot
        {
            get { return syncRoot; }
        }

        #endregion
    }
}
