using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.PointRoutes.Marker;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Eine Route aus einzelnen Punkten (Wegpunkte und Sammelstellen), optional einer Tour zugeordnet.
    /// </summary>
    [Serializable]
    [FriendlyName("Die", "Punktroute", "Die", "Punktrouten")]
    public class PointRoute : RouteBase, IPointBaseSequence<PointRoutePoint>, IList<PointRoutePoint>, IList
    {
        private EditState editState;
        private bool isReleased;
        private System.Drawing.Color color = System.Drawing.Color.Transparent;
        private BindingList<PointRoutePoint> points = new BindingList<PointRoutePoint>();
        private BoundingBox boundingBox = null;

        public PointRoute()
        {
            points.ListChanged += points_ListChanged;
        }

        /// <summary>
        /// Copies name, description, tour and edit state and a copy of each point.
        /// </summary>
        public PointRoute(PointRoute route)
            : this()
        {
            Name = route.Name;
            Description = route.Description;
            Tour = route.Tour;
            EditState = route.EditState;
            foreach (var p in route.points)
            {
                Add(new PointRoutePoint(p));
            }
        }

        /// <summary>
        /// Copies each point (shared collection points) into a new route.
        /// </summary>
        public static PointRoute CreateWaypointCopy(IEnumerable<PointRoutePoint> points)
        {
            var route = new PointRoute();
            route.AddRange(points.Select(p => new PointRoutePoint(p)).ToList());
            return route;
        }

        private void points_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (IsPropertyChangedNotificationEnabled)
            {
                OnPointRoutePointsChanged();
                OnPropertyChanged("Points");
            }
            HasDirtyComponents = true;
        }

        /// <summary>
        /// Raised when points are added, removed, replaced or changed.
        /// </summary>
        public event EventHandler PointRoutePointsChanged;

        protected void OnPointRoutePointsChanged()
        {
            PointRoutePointsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tells listeners of the point list to refresh (after changes made with notifications off).
        /// </summary>
        public void RaiseListChangedEvent()
        {
            points.ResetBindings();
        }

        /// <summary>
        /// Display colour on the map; Transparent uses the configured route colour.
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color Color
        {
            get => color;
            set
            {
                color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// True when any point has unsaved changes.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool HasDirtyRoutePoints => points.Any(p => p.IsDirty);

        /// <summary>
        /// True when collection or dump markers are set on the route.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool HasMarkers => new PointRouteMarker().AreAnyMarkersSet(this);

        /// <summary>
        /// All collection points assigned to the points of the route.
        /// </summary>
        public IEnumerable<CollectionPoint> GetCollectionPoints()
        {
            return points.SelectMany(p => p.CollectionPoints);
        }

        /// <summary>
        /// Removes the collection point from the points it is assigned to: from every point, or
        /// only from the first one when removeFromAllPoints is false.
        /// </summary>
        public void Remove(CollectionPoint collectionPoint, bool removeFromAllPoints)
        {
            foreach (var point in points.Where(p => p.CollectionPoints.Contains(collectionPoint)).ToList())
            {
                point.CollectionPoints.Remove(collectionPoint);
                if (!removeFromAllPoints) break;
            }
        }

        /// <summary>
        /// Collection stops that have no collection point assigned.
        /// </summary>
        public IEnumerable<PointRoutePoint> GetUnassignedCollectionPoints()
        {
            return points.Where(p => p.IsCollectionPoint && p.CollectionPoints.Count == 0);
        }

        public EditState EditState
        {
            get => editState;
            set
            {
                SetDirty(editState, value);
                editState = value;
                OnPropertyChanged("EditState");
            }
        }

        /// <summary>
        /// Ruft ab oder legt fest, ob die Route für die Tour freigegeben ist.
        /// </summary>
        public bool IsReleased
        {
            get => isReleased;
            set
            {
                SetDirty(isReleased, value);
                isReleased = value;
                OnPropertyChanged("IsReleased");
            }
        }

        public override List<LatLon> GetCoordinates()
        {
            return points.GetCoordinates();
        }

        public override double GetLength(DistanceUnit unit = DistanceUnit.METERS, bool considerAltitude = false)
        {
            return points.Distance(unit, considerAltitude);
        }

        public override BoundingBox GetBoundingBox()
        {
            if (boundingBox == null)
            {
                boundingBox = points.GetBoundingBox();
            }
            return boundingBox;
        }

        public override Envelope Extent => points.Extent();

        public void Add(PointRoutePoint point)
        {
            points.Add(point);
            point.Route = this;
            boundingBox = null;
            HasDirtyComponents = true;
        }

        public void Add(IReadOnlyCollection<PointRoutePoint> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Appends copies of the points of the given route (shared collection points), as a merge does.
        /// </summary>
        public void Add(PointRoute route)
        {
            AddRange(route.Select(p => new PointRoutePoint(p)).ToList());
        }

        public void AddRange(IEnumerable<PointRoutePoint> items)
        {
            try
            {
                points.RaiseListChangedEvents = false;
                foreach (var p in items)
                {
                    points.Add(p);
                    p.Route = this;
                }
            }
            finally
            {
                points.RaiseListChangedEvents = true;
            }
            boundingBox = null;
            HasDirtyComponents = true;
            points.ResetBindings();
        }

        public void Insert(int index, PointRoutePoint point)
        {
            points.Insert(index, point);
            point.Route = this;
            boundingBox = null;
            HasDirtyComponents = true;
        }

        /// <summary>
        /// Inserts the points as one block at the index, in their order.
        /// </summary>
        public void Insert(int index, IEnumerable<PointRoutePoint> items)
        {
            foreach (var point in items)
            {
                Insert(index++, point);
            }
        }

        public void Remove(IReadOnlyCollection<PointRoutePoint> range)
        {
            var removed = range.Where(p => points.Contains(p)).ToList();
            if (removed.Count > 0)
            {
                points.RaiseListChangedEvents = false;
                points.RemoveRange(removed);
                points.RaiseListChangedEvents = true;
                foreach (var p in removed) p.Route = null;
                boundingBox = null;
                HasDirtyComponents = true;
                points.ResetBindings();
            }
        }

        public bool Remove(PointRoutePoint point)
        {
            if (points.Remove(point))
            {
                point.Route = null;
                boundingBox = null;
                HasDirtyComponents = true;
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            var point = points[index];
            points.RemoveAt(index);
            point.Route = null;
            boundingBox = null;
            HasDirtyComponents = true;
        }

        public IReadOnlyCollection<PointRoutePoint> GetRange(int from, int to)
        {
            return points.GetRange(from, to);
        }

        public void Clear()
        {
            points.Clear();
            boundingBox = null;
            HasDirtyComponents = true;
        }

        public int Count => points.Count;

        public PointRoutePoint this[int index]
        {
            get => points[index];
            set
            {
                points[index] = value;
                value.Route = this;
                boundingBox = null;
                HasDirtyComponents = true;
            }
        }

        public int IndexOf(PointRoutePoint item) => points.IndexOf(item);
        public bool Contains(PointRoutePoint item) => points.Contains(item);
        public void CopyTo(PointRoutePoint[] array, int arrayIndex) => points.CopyTo(array, arrayIndex);
        public bool IsReadOnly => false;
        public IEnumerator<PointRoutePoint> GetEnumerator() => points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => points.GetEnumerator();

        public int Add(object value)
        {
            Add(value as PointRoutePoint);
            return Count - 1;
        }
        public bool Contains(object value) => points.Contains(value as PointRoutePoint);
        public int IndexOf(object value) => points.IndexOf(value as PointRoutePoint);
        public void Insert(int index, object value) => Insert(index, value as PointRoutePoint);
        public bool IsFixedSize => false;
        public void Remove(object value) => Remove(value as PointRoutePoint);
        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = value as PointRoutePoint;
        }
        public void CopyTo(Array array, int index) => ((IList)points).CopyTo(array, index);
        public bool IsSynchronized => false;
        private readonly object syncRoot = new object();
        public object SyncRoot => syncRoot;

        public override string ToString()
        {
            return $"{Name} [{Count}]";
        }
    }
}
