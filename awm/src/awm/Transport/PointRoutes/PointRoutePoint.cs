using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace zalnetec.awm.Transport.PointRoutes
{
	/// <summary>
	/// Ein Punkt auf der Route.
	/// </summary>
	[Serializable]
	public class PointRoutePoint : PointBase, Zalnetec.MapMatching.IMapMatchingPoint
	{

		/// <summary>
		/// Die Sammelstellen.
		/// </summary>
		private BindingList<CollectionPoint> collectionPoints;
        private bool isPopup;
        private PointRoute route;

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse PointRoutePoint.
        /// </summary>
        public PointRoutePoint()
			: base()
		{
			// Goes through the property setter so the change handler is attached to the list from
			// the start.
			this.CollectionPoints = new BindingList<CollectionPoint>();
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse PointRoutePoint. Es wird eine tiefe Kopie erstellt.
		/// Die Sammelstellen bleiben unkopiert.
		/// </summary>
		/// <param name="point">Zu kopierender Punkt.</param>
		public PointRoutePoint(PointRoutePoint point)
			: base()
		{
			// A new list holding the same collection point objects; the list is copied, the
			// collection points are shared.
			this.CollectionPoints = new BindingList<CollectionPoint>(
				point.CollectionPoints.ToList());
			this.Comment = point.Comment;
			this.Name = point.Name;
			this.Position = point.Position;
			this.Type = point.Type;
			this.IsPopup = point.IsPopup;
		}

		/// <summary>
		/// Erzeugt eine tiefe Kopie dieses Punktes. Die Sammelstellen werden geteilt.
		/// </summary>
		/// <returns>
		/// Eine tiefe Kopie dieses Punktes.
		/// </returns>
		public override PointBase CreateDeepCopy()
		{
			return new PointRoutePoint(this);
		}

		/// <summary>
		/// Ruft die Sammelstellen an diesem Punkt ab oder legt diese fest.
		/// </summary>
		/// <value>
		/// Die Sammelstellen an diesem Punkt.
		/// </value>
		public BindingList<CollectionPoint> CollectionPoints
		{
			get
			{
				return this.collectionPoints;
			}
			set
			{
				// The change handler is attached only to the new list and is never removed from
				// the old one; a null value throws on that line.
				this.SetDirty(this.collectionPoints, value);
				this.collectionPoints = value;
				this.collectionPoints.ListChanged += collectionPoints_ListChanged;
				// The notified name is singular and differs from the property name, so bindings
				// have to listen for "CollectionPoint".
				this.OnPropertyChanged("CollectionPoint");
            }
		}

		/// <summary>
		/// Ruft alle Tonnen an allen Sammelstellen am Punkt ab.
		/// </summary>
		/// <value>
		/// Alle Tonnen an Sammelstellen.
		/// </value>
		public IEnumerable<Waste.CollectionVats.CollectionVat> AllVats
		{
			get
			{
				List<Waste.CollectionVats.CollectionVat> vats = new List<Waste.CollectionVats.CollectionVat>();
				foreach (var cp in this.CollectionPoints)
				{
					vats.AddRange(cp.Vats);
				}
				return vats;
			}
		}

        /// <summary>
        /// Ruft ab oder legt fest, ob dieser Punkt ein Popup-Punkt ist.
        /// </summary>
        /// <value>
        /// <c>true</c> wenn der Punkt ein Popup-Punkt ist, andernfalls <c>false</c>.
        /// </value>
        public bool IsPopup
        {
            get
            {
                return this.isPopup;
            }
            set
            {
                this.SetDirty(this.isPopup, value);
                this.isPopup = value;
                this.OnPropertyChanged("IsPopup");
            }
        }

        /// <summary>
        /// Ruft die PointRoute zu diesem Punkt ab oder legt sie fest.
        /// </summary>
        /// <value>
        /// Die PointRoute zu diesem Punkt.
        /// </value>
        public PointRoute Route
        {
            get { return this.route; }
            set
            {
                this.SetDirty(this.route, value);
                this.route = value;
                this.OnPropertyChanged("Route");
            }
        }

        /// <summary>
        /// Ruft die laufende Nummer dieses Punktes ab.
        /// </summary>
        /// <value>
        /// Die laufende Nummer dieses Punktes.
        /// </value>
        public int Sequence
        {
            get
            {
                // Zero-based position in the route; -1 when the point is not attached to a route.
                if (this.Route != null)
                    return this.Route.IndexOf(this);
                else
                    return -1;
            }
        }

        public int CollectionSequence
        {
            get
            {
                // One-based number among collection-point stops only; a route of waypoint, stop,
                // waypoint, stop gives 1 and 2.
                if (this.Route != null && this.IsCollectionPoint)
                    return this.Route.Where(prp => prp.IsCollectionPoint).ToList().IndexOf(this) + 1;
                else
                    return -1;
            }
        }

        public Zalnetec.MapMatching.IMapMatchingPoint CreateCopy()
        {
            return new PointRoutePoint(this);
        }

        public double Heading
        {
            get { return 0;  }
            set {  }
        }

        public override string ToString()
        {
            return String.Format("{0}", this.Type.ToString());
        }

		private void collectionPoints_ListChanged(object sender, ListChangedEventArgs e)
		{
			// Edits inside the list mark the point as changed even though the property itself was
			// not reassigned.
			this.HasDirtyComponents = true;
			this.OnPropertyChanged("CollectionPoint");
		}
	}
}
