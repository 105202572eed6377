/*
 * Represents one recorded point of a tracking and adds time, speed, heading, loaded weight, block
 * type, metadata and collection events to the PointBase data. Most setters first call SetDirty
 * with the old and new value and then raise PropertyChanged. Duration, TrackingImgId and
 * IdDriverNotification only raise the event, and Tracking only calls SetDirty. The
 * collection-event list is watched through ListChanged, so adding or removing events also marks
 * the waypoint dirty. The copy constructor backs both CreateDeepCopy and CreateCopy, and From
 * builds a waypoint from a vehicle history record. XML serialization uses the element name
 * Waypoint and leaves out the owning tracking and the event list.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Waste.CollectionEvents;
using Zalnetec.Library;
using Zalnetec.Library.Serialization;
using Zennetia.SyraLor;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Zalnetec.MapMatching;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Analysis.Trackings.Blocks;

namespace zalnetec.awm.Transport.Trackings
{
    [XmlRoot("Waypoint")]
    [FriendlyNameAttribute("Der", "Wegpunkt", "Die", "Wegpunkte")]
    public class TrackingWaypoint : PointBase, INotifyPropertyChanged, IMapMatchingTimePoint
    {
        [XmlIgnore]
        private BindingList<CollectionEvent> collectionEvents = new BindingList<CollectionEvent>();
        private double speed = 0;
        private decimal loadedWeight = 0;
        private string log = "";
        private DateTime time = new DateTime();
        private TimeSpan duration = new TimeSpan();
        private double heading = 0;
        /// <summary>
        /// Back reference to the owning tracking, used by Sequence; the copy constructor does not
        /// copy it.
        /// </summary>
        private Tracking tracking = null;
        private TrackingBlockType blockType = TrackingBlockType.Unknown;
        private int? trackingImgId = null;
        private int? idDriverNotification = null;
        private MetaTag metaTag;
        private string metaValue;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse 
        /// </summary>
        public TrackingWaypoint()
        {
            // The field initializer has already created an empty list, and subscribing here makes
            // changes to it mark the waypoint dirty. Time starts at DateTime.MinValue until it is
            // set.
            this.collectionEvents.ListChanged += new ListChangedEventHandler(collectionEvents_ListChanged);
            time = DateTime.MinValue;
        }

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse 
        /// </summary>
        /// <param name="position">Die Position</param>
        /// <param name="time">Die Zeit</param>
        public TrackingWaypoint(LatLon position, DateTime time)
        {
            this.collectionEvents.ListChanged += new ListChangedEventHandler(collectionEvents_ListChanged);
            this.Position = position;
            this.Time = time;
        }

        public TrackingWaypoint(double latitude, double longitude, DateTime time)
        {
            this.collectionEvents.ListChanged += new ListChangedEventHandler(collectionEvents_ListChanged);
            this.Position = new LatLon(latitude, longitude);
            this.Time = time;
        }

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse 
        /// </summary>
        /// <param name="w">Der Wegpunkt</param>
        public TrackingWaypoint(TrackingWaypoint w)
        {
            // Copies the point data value by value. Tracking, TrackingImgId and
            // IdDriverNotification are not copied, so the copy belongs to no tracking and its
            // Sequence is -1 until one is assigned.
            this.Type = w.Type;
            this.Time = w.Time;
            this.Duration = w.Duration;
            // Builds a new LatLon from the source position, so the copy does not hold the source's
            // LatLon instance.
            this.Position = new LatLon(w.Position);
            this.Altitude = w.Altitude;
            this.Heading = w.Heading;
            this.Comment = w.Comment;
            this.Log = w.Log;
            // LastChange is stamped with the current time rather than taken from the source.
            this.LastChange = DateTime.Now;
            this.Name = w.Name;
            this.Speed = w.Speed;
            this.BlockType = w.BlockType;
            this.MetaTag = w.MetaTag;
            this.MetaValue = w.MetaValue;
            this.LoadedWeight = w.LoadedWeight;
            if (w.CollectionEvents != null)
            {
                // The copy gets its own list but holds the same CollectionEvent objects. Editing
                // an event therefore affects both waypoints, while adding or removing one affects
                // only this copy.
                this.collectionEvents = new BindingList<CollectionEvent>(new System.Collections.Generic.List<CollectionEvent>(w.CollectionEvents));
            }
            else this.collectionEvents = new BindingList<CollectionEvent>();
            // Subscribes only after the list is replaced, so the list created by the field
            // initializer is never watched in a copy.
            this.collectionEvents.ListChanged += new ListChangedEventHandler(collectionEvents_ListChanged);
        }

        public override PointBase CreateDeepCopy()
        {
            // Returns a new waypoint built by the copy constructor, which defines what is and is
            // not copied.
            return new TrackingWaypoint(this);
        }

        void collectionEvents_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Any change inside the list, such as an add, a remove or an item change, counts as a
            // change to the waypoint.
            SetDirty();
            OnPropertyChanged("CollectionEvents");
        }

        [XmlIgnore]
        public BindingList<CollectionEvent> CollectionEvents
        {
            get { return this.collectionEvents; }
            // Assigning a new list moves ListChanged onto it, so later changes made inside
            // a list assigned here mark the waypoint dirty.
            set
            {
                // Called before the swap so that SetDirty sees both the old and the new list.
                SetDirty(this.collectionEvents, value);
                if (this.collectionEvents != null)
                    this.collectionEvents.ListChanged -= new ListChangedEventHandler(collectionEvents_ListChanged);
                this.collectionEvents = value;
                if (this.collectionEvents != null)
                    this.collectionEvents.ListChanged += new ListChangedEventHandler(collectionEvents_ListChanged);
                OnPropertyChanged("CollectionEvents");
            }
        }

        /// <summary>
        /// Eine Log
        /// </summary>
        public String Log
        {
            get { return this.log; }
            set
            {
                SetDirty(this.log, value);
                this.log = value;
                OnPropertyChanged("Log");
            }
        }

        /// <summary>
        /// Die Geschwindigkeit an diesem Wegpunkt [Km/h]
        /// </summary>
        public Double Speed
        {
            get { return this.speed; }
            set
            {
                SetDirty(this.speed, value);
                this.speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public Decimal LoadedWeight
        {
            get { return loadedWeight; }
            set
            {
                this.SetDirty(loadedWeight, value);
                this.loadedWeight = value;
                OnPropertyChanged("LoadedWeight");
            }
        }

        /// <summary>
        /// Das Heading/Die Kompassnadel (Fahrtichtung)
        /// </summary>
        public Double Heading
        {
            get { return this.heading; }
            set
            {
                SetDirty(this.heading, value);
                this.heading = value;
                OnPropertyChanged("Heading");
            }
        }

        /// <summary>
        /// Der Zeitpunkt
        /// </summary>
        public DateTime Time
        {
            get { return this.time; }
            set
            {
                SetDirty(this.time, value);
                this.time = value;
                OnPropertyChanged("Time");
            }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                // Unlike most setters this one does not call SetDirty, so changing Duration alone
                // does not mark the waypoint dirty.
                duration = value;
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Die zugehörige Aufzeichnung
        /// </summary>
        [XmlIgnore]
        public Tracking Tracking
        {
            get { return this.tracking; }
            set
            {
                // This setter calls SetDirty but raises no PropertyChanged event.
                SetDirty(this.tracking, value);
                this.tracking = value;
            }
        }

        /// <summary>
        /// Der Fahrzeugpunktblock (Stillstand, Tanken, statische Leerung,...)
        /// </summary>
        public TrackingBlockType BlockType
        {
            get { return this.blockType; }
            set
            {
                SetDirty(this.blockType, value);
                this.blockType = value;
                OnPropertyChanged("BlockType");
            }
        }

        public int? TrackingImgId
        {
            get { return this.trackingImgId; }
            set
            {
                // Like IdDriverNotification below, this setter raises PropertyChanged without
                // calling SetDirty.
                this.trackingImgId = value;
                OnPropertyChanged("TrackingImgId");
            }
        }

        public int? IdDriverNotification
        {
            get { return this.idDriverNotification; }
            set
            {
                this.idDriverNotification = value;
                OnPropertyChanged("IdDriverNotification");
            }
        }

        /// <summary>
        /// Gibt den Index dieses Wegpunktes in der Aufzeichnung zurück, oder -1
        /// </summary>
        public int Sequence
        {
            get
            {
                if (this.Tracking != null)
                {
                    // IndexOf searches the tracking's list, so the cost grows with its length. A
                    // waypoint that is missing from its tracking also gives -1.
                    return this.Tracking.IndexOf(this);
                }
                else return -1;
            }
        }

        public MetaTag MetaTag
        {
            get { return metaTag; }
            set
            {
                SetDirty(metaTag, value);
                this.metaTag = value;
                OnPropertyChanged("MetaTag");
            }
        }

        public string MetaValue
        {
            get { return this.metaValue; }
            set
            {
                SetDirty(this.metaValue, value);
                this.metaValue = value;
                OnPropertyChanged("MetaValue");
            }
        }

        public static double GetSpeed(TrackingWaypoint a, TrackingWaypoint b)
        {
            // Distance is in kilometres and time in hours, so the result is in km/h: points 2 km
            // and 6 minutes (0.1 h) apart give 20. Identical times return 0 instead of dividing by
            // zero, and Abs keeps the result positive when b is earlier than a.
            double distance = a.Position.QuickDistanceTo(b.Position, DistanceUnit.KILOMETERS);
            double time = b.Time.Subtract(a.Time).TotalHours;
            if (time == 0)
                return 0;
            return Math.Abs(distance / time);
        }

        public override string ToString()
        {
            // Shows the time of day in the current culture's long time format, followed by the
            // point type.
            return String.Format("{0}   {1}", Time.ToLongTimeString(), Type);
        }

        public void Validate()
        {
            // Throws ValidationException naming the Position property when the position is not
            // valid.
            if (!Position.IsValid)
            {
                throw new ValidationException("Der Wegpunkt hat keine gültige geographische Position", "Position");
            }
        }

        public IMapMatchingPoint CreateCopy()
        {
            // The same copy as CreateDeepCopy, returned through the map-matching interface.
            return new TrackingWaypoint(this);
        }

        public static TrackingWaypoint From(VehicleHistoryRecord record)
        {
            // Only comment, position, time and type come from the record. Every other value keeps
            // its default, for example Speed 0 and BlockType Unknown.
            return new TrackingWaypoint()
            {
                Comment = record.Comment,
                Position = record.Position,
                Time = record.Time,
                Type = record.Type
            };
        }
    }
}
