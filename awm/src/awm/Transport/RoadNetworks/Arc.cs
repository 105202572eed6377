using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Syralor;
using zalnetec.awm.ArcGis;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using zalnetec.Road_Network.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Ein Streckenabschnitt im Strassennetz, der 2 Kreuzungen verbindet.
    /// </summary>
    [FriendlyName("Der", "Streckenabschnitt", "Die", "Streckenabschnitte")]
    public class Arc : LineObject, IComparer<Arc>, IComparable<Arc>, Zalnetec.MapMatching.IMapMatchingLink
    {
        /// <summary>
        /// Streckenabschnitt mit eigener Kreuzung und ohne Maut-Mulde
        /// </summary>
        private int tollRoadCategory;

        /// <summary>
        /// Enth�lt an allen m�glichen Abbiegungen den Kosten-Faktor der jeweiligen Abbiegungsrichtung
        /// </summary>
        private Dictionary<Arc, ArcConnectionAttribute> outgoingConnections = new Dictionary<Arc, ArcConnectionAttribute>();

        /// <summary>
        /// Kategorie des Streckenabschnitts
        /// </summary>
        private string category = "";

        /// <summary>
        /// externe Schl�ssel-Id. Bspw. f�r Verkn�pfungen zu Zennetia
        /// </summary>
        private string externalId = string.Empty;

        /// <summary>
        /// Id des Strassennetzes zu dem dieser Streckenabschnitt gehoert
        /// </summary>
        private int idRoadNetwork = -1;

        /// <summary>
        /// Gegen-Fahrbahn
        /// </summary>
        private Arc reverse;

        /// <summary>
        /// Strassen-Typ
        /// </summary>
        private ArcType type;

        /// <summary>
        /// Einbahn
        /// </summary>
        private bool isOneway;

        /// <summary>
        /// Enth�lt die Information ob ein Streckenabschnitt gegen die vorgegebene Richtung befahren werden darf!
        /// Dieses Flag wird verwendet um eine Information f�r die Wegfindung zu speichern. Wenn ein Streckenabschnitt
        /// bspw. kein reales Strassensegment wird, weil er nur ein Routingsegment ist, dann kann dieses Flag auf TRUE
        /// gesetzt werden um zu signalisieren, dass ein Befahren in entgegengesetzter Richtung erw�nscht ist!
        /// </summary>
        private bool isBackwardsPreferred;

        /// <summary>
        /// Der Streckenabschnitt ist gesperrt.
        /// </summary>
        private bool isDisabled;

        /// <summary>
        /// Kennzeichnet die Streckenabschnitt als bevorzugte, definierte Route.
        /// </summary>
        private bool isPreferred;

        /// <summary>
        /// Anteil Sammelfahrten
        /// </summary>
        private double avgSpeedCollection;

        /// <summary>
        /// Anteil Verbindqungsfahrten (Anfahrt)
        /// </summary>
        private double avgSpeedConnection;

        /// <summary>
        /// Anteil Transportfahrten
        /// </summary>
        private double avgSpeedTransfer;

        /// <summary>
        /// Eine Kreuzung im Strassennetz.
        /// </summary>
        private Intersections.Intersection begin;

        /// <summary>
        /// Eine Kreuzung im Strassennetz.
        /// </summary>
        private Intersections.Intersection end;

        /// <summary>
        /// Die Knoten verbinden Kreuzungen miteinander um Polylines erzeugen zu koennen.
        /// Damit koennen gekrummte Streckenabschnitte gebildet werden auch wenn Kreuzungen nur an geraden
        /// Stellen vorkommen.
        /// </summary>
        private ObservableCollection<Node> nodes;

        /// <summary>
        /// Die Adress-Information
        /// </summary>
        private AddressInformation address;

        /// <summary>
        /// BoundingBox der Geometrie des Arcs.
        /// </summary>
        private BoundingBox boundingBox;

        /// <summary>
        /// Hilfsvariable für Implementierung von IMapMatchingLink
        /// </summary>
        [XmlIgnore]
        private List<LatLon> coordinates;

        /// <summary>
        /// Streckenabschnitt mit eigener Kreuzung und ohne Maut-Mulde
        /// </summary>
        public int TollRoadCategory
        {
            // Setters follow one order: SetDirty compares the old and new value before the field
            // is overwritten, then OnPropertyChanged notifies listeners of the stored value.
            get => tollRoadCategory;
            set
            {
                SetDirty(tollRoadCategory, value);
                tollRoadCategory = value;
                OnPropertyChanged("TollRoadCategory");
            }
        }


        /// <summary>
        /// externe Schl�ssel-Id. Bspw. f�r Verkn�pfungen zu Zennetia
        /// </summary>
        public string ExternalId
        {
            get => externalId;
            set
            {
                SetDirty(externalId, value);
                externalId = value;
                OnPropertyChanged("ExternalId");
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Arc()
        {
            Nodes = new ObservableCollection<Node>();
            Type = ArcType.RightSide;
            Address = new AddressInformation();
        }

        /// <summary>
        /// Gibt an ob das Objekt veraendert wurde oder Unterobjekte der aggregierten Objekte veraendert wurden.
        /// Wird im Unit-of-Work verwendet.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override bool HasDirtyComponents
        {
            get
            {
                // A change anywhere in the aggregate counts, including the reverse arc, both
                // intersections, the shape nodes and the turn attributes, so the unit of work
                // saves them together.
                if (base.HasDirtyComponents)
                {
                    return true;
                }

                // Only the reverse arc's own flag is checked, not its components, so walking
                // Reverse back to this arc cannot recurse forever.
                if (Reverse != null && Reverse.IsDirty) { return true; }

                if (Begin != null)
                {
                    if (Begin.IsDirty || Begin.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                if (End != null)
                {
                    if (End.IsDirty || End.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                // Uses the field, so the Nodes setter must have run; the constructor guarantees
                // it.
                foreach (var item in nodes)
                {
                    if (item.IsDirty)
                    {
                        return true;
                    }
                }

                foreach (var outgoingConnection in outgoingConnections.Keys)
                {
                    if (outgoingConnections[outgoingConnection].IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }

            protected set => base.HasDirtyComponents = value;
        }

        #region Connections



        /// <summary>
        /// Ausgehende Verbindungsstraßen.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Arc> Connections => outgoingConnections.Keys.ToList();

        /// <summary>
        /// Löscht alle ausgehenden Verbindungen.
        /// </summary>
        public void ClearConnections()
        {
            outgoingConnections.Clear();
        }

        /// <summary>
        /// Gibt an ob die �bergebene Strecke von diesem Strecken-Abschnitt aus direkt �ber seine
        /// Kreuzungen erreicht werden kann.
        /// </summary>
        /// <param name="outgoing">Die zu pr�fende Strecke</param>
        /// <returns>TRUE wenn verbunden, FALSE wenn nicht verbunden</returns>
        public bool IsConnected(Arc outgoing)
        {
            return outgoingConnections.ContainsKey(outgoing);
        }

        /// <summary>
        /// F�gt der Liste der ausgehenden Verbindungen den neuen Strecken-Abschnitt hinzu.
        /// </summary>
        /// <param name="outgoing">Der ausgehende Strecken-Abschnitt.</param>
        /// <param name="connectionAttribute">
        /// Definiert die Korrektur-Faktoren auf eingehende und ausgehende Abbiege-Kosten
        /// </param>
        /// <param name="checkUturnRules">
        /// Gibt an ob überprüft werden soll, ob die Gegenfahrbahn als ausgehender Strecken-Abschnitt
        /// angegeben wurde.
        /// </param>
        public void AddConnection(Arc outgoing, ArcConnectionAttribute connectionAttribute, bool checkUturnRules = true)
        {
            // Duplicates are ignored, and so is any outgoing arc that does not start at this arc's
            // End intersection, so a call can silently add nothing.
            if (!outgoingConnections.ContainsKey(outgoing) && outgoing.Begin.Equals(End))
            {
                // A UTURN attribute is accepted only toward the reverse arc unless checkUturnRules
                // is false.
                if (checkUturnRules && Reverse != outgoing && connectionAttribute.TurnType == TurnType.UTURN)
                {
                    throw new Zalnetec.Library.UserErrorException("Die Abbiegung kann nicht auf 'Umkehren' gesetzt werden, da die zwei Streckenabschnitte keine Gegenfahrbahnen sind.");
                }
                outgoingConnections.Add(outgoing, connectionAttribute);
                HasDirtyComponents = true;
            }
        }

        /// <summary>
        /// Entfernt einen Streckenabschnitt aus der Liste der ausgehenden Verbindungen.
        /// </summary>
        /// <param name="outgoingToRemove">Auszutragender Streckenabschnitt</param>
        public void RemoveConnection(Arc outgoingToRemove)
        {
            if (outgoingConnections.Remove(outgoingToRemove))
            {
                HasDirtyComponents = true;
            }
        }

        /// <summary>
        /// Entfernt alle Verbindungen vom Streckenabschnitt.
        /// </summary>
        public void RemoveConnections()
        {
            // Removes this arc from each neighbour's outgoing list, which only clears links where
            // a neighbour points back at this arc; links from arcs that are not in this arc's own
            // list stay.
            foreach (var outgoing in this.outgoingConnections.Keys.ToList())
            {
                outgoing.RemoveConnection(this);
            }
            outgoingConnections.Clear();
        }

        /// <summary>
        /// Gibt die Verbindungs-Attribute zu einem verbundenen Strecken-Abschnitt zurück.
        /// </summary>
        /// <param name="outgoingConnection">Die ausgehende Verbindung.</param>
        /// <returns>Das Verbindungs-Attribut.</returns>
        public ArcConnectionAttribute GetConnectionAttributes(Arc outgoingConnection)
        {
            if (this.outgoingConnections.ContainsKey(outgoingConnection))
            {
                return this.outgoingConnections[outgoingConnection];
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Kategorie des Streckenabschnitts
        /// </summary>
        public string Category
        {
            get => category;
            set
            {
                // Only a value that is exactly a single backspace character is rejected; a
                // backspace inside a longer string is stored.
                if (value == "\x08")
                {
                    throw new Exception("Es wurde versucht ein Steuerzeichen f�r 'Backspace' in das Feld 'Kategorie' des Streckenabschnitts zu speichern!");
                }

                SetDirty(category, value);
                category = value;
                OnPropertyChanged("Category");
            }
        }

        /// <summary>
        /// Gegen-Fahrbahn
        /// </summary>
        [DisplayName("Gegenfahrbahn"), Category("Informationen"), Description("Enth�lt einen Streckenabschnitt in Gegenrichtung der die selben Kreuzungen in umgekehrter Reihenfolge verbindet")]
        [XmlIgnore]
        public Arc Reverse
        {
            get => reverse;
            set
            {
                SetDirty(reverse, value);
                reverse = value;
                OnPropertyChanged("Reverse");
            }
        }

        /// <summary>
        /// Id des Strassennetzes zu dem dieser Streckenabschnitt gehoert
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public int IdRoadNetwork
        {
            get => idRoadNetwork;
            set
            {
                SetDirty(idRoadNetwork, value);
                idRoadNetwork = value;
                OnPropertyChanged("IdRoadNetwork");
            }
        }

        /// <summary>
        /// Strassen-Typ
        /// </summary>
        public ArcType Type
        {
            get => type;
            set
            {
                // One-way arcs must stay BothSides; IsOneway enforces the same rule from the other
                // side, so clear IsOneway first before switching to a one-sided type.
                if (IsOneway && value != ArcType.BothSides)
                {
                    throw new Exception("Eine Einbahn muss als Straßentyp 'BEIDSEITIG' sein.");
                }

                SetDirty(type, value);

                type = value;
                // Mirrors the type onto the reverse arc; the inequality check stops the two
                // setters from calling each other endlessly.
                if (Reverse != null && Reverse.Type != value)
                {
                    Reverse.Type = value;
                }

                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Einbahn
        /// </summary>
        public bool IsOneway
        {
            get => isOneway;
            set
            {
                if (value && this.type != ArcType.BothSides)
                {
                    throw new Exception("A oneway arc must be of Type BothSides");
                }

                SetDirty(isOneway, value);
                isOneway = value;
                OnPropertyChanged("IsOneway");
            }
        }

        /// <summary>
        /// Enth�lt die Information ob ein Streckenabschnitt gegen die vorgegebene Richtung befahren werden darf!
        /// Dieses Flag wird verwendet um eine Information f�r die Wegfindung zu speichern. Wenn ein Streckenabschnitt
        /// bspw. kein reales Strassensegment wird, weil er nur ein Routingsegment ist, dann kann dieses Flag auf TRUE
        /// gesetzt werden um zu signalisieren, dass ein Befahren in entgegengesetzter Richtung erw�nscht ist!
        /// </summary>
        public bool IsBackwardsPreferred
        {
            get => isBackwardsPreferred;
            set
            {
                SetDirty(isBackwardsPreferred, value);
                isBackwardsPreferred = value;
                OnPropertyChanged("IsBackwardsPreferred");
            }
        }

        /// <summary>
        /// Der Streckenabschnitt ist gesperrt.
        /// </summary>
        public bool IsDisabled
        {
            get => isDisabled;

            set
            {
                SetDirty(isDisabled, value);
                isDisabled = value;
                // The event name differs from the property name, so bindings on "IsDisabled"
                // receive no notification.
                OnPropertyChanged("IsLocked");
            }
        }

        /// <summary>
        /// Kennzeichnet die Streckenabschnitt als bevorzugte, definierte Route.
        /// </summary>
        public bool IsPreferred
        {
            get => isPreferred;

            set
            {
                SetDirty(isPreferred, value);
                isPreferred = value;
                OnPropertyChanged("IsPreferred");
            }
        }

        /// <summary>
        /// Anteil Sammelfahrten
        /// </summary>
        public double AvgSpeedCollection
        {
            get => avgSpeedCollection;

            set
            {
                SetDirty(avgSpeedCollection, value);
                avgSpeedCollection = value;
                OnPropertyChanged("AvgSpeedCollection");
            }
        }

        /// <summary>
        /// Anteil Verbindqungsfahrten (Anfahrt)
        /// </summary>
        public double AvgSpeedConnection
        {
            get => avgSpeedConnection;

            set
            {
                SetDirty(avgSpeedConnection, value);
                avgSpeedConnection = value;
                OnPropertyChanged("AvgSpeedConnection");
            }
        }

        /// <summary>
        /// Anteil Transportfahrten
        /// </summary>
        public double AvgSpeedTransfer
        {
            get => avgSpeedTransfer;

            set
            {
                SetDirty(avgSpeedTransfer, value);
                avgSpeedTransfer = value;
                OnPropertyChanged("AvgSpeedTransfer");
            }
        }

        /// <summary>
        /// Eine Kreuzung im Strassennetz.
        /// </summary>
        public Intersections.Intersection Begin
        {
            get => begin;

            set
            {
                SetDirty(begin, value);
                if (begin != null)
                {
                    // The old intersection is unhooked before replacement so position changes on
                    // it no longer dirty this arc.
                    begin.PropertyChanged -= node_PropertyChanged;
                }
                begin = value;

                if (begin != null)
                {
                    begin.PropertyChanged += node_PropertyChanged;
                }
                // Clears the cached length and bounding box because the geometry end point
                // changed; both are rebuilt lazily on the next read.
                length = double.NaN;
                boundingBox = null;
                coordinates = null;
                OnPropertyChanged("Begin");
            }
        }

        /// <summary>
        /// Eine Kreuzung im Strassennetz.
        /// </summary>
        public Intersections.Intersection End
        {
            get => end;

            set
            {
                SetDirty(end, value);
                if (end != null)
                {
                    end.PropertyChanged -= node_PropertyChanged;
                }
                end = value;
                if (end != null)
                {
                    end.PropertyChanged += node_PropertyChanged;
                }
                length = double.NaN;
                boundingBox = null;
                coordinates = null;
                OnPropertyChanged("End");
            }
        }

        /// <summary>
        /// Die Knoten verbinden Kreuzungen miteinander um Polylines erzeugen zu koennen.
        /// Damit koennen gekrummte Streckenabschnitte gebildet werden auch wenn Kreuzungen nur an geraden
        /// Stellen vorkommen.
        /// </summary>
        public ObservableCollection<Node> Nodes
        {
            get => nodes;

            set
            {
                nodes = value;
                this.HasDirtyComponents = true;

                // The handler is attached to the new collection only; a replaced collection keeps
                // its old handler, and nodes already in the new collection get no Arc
                // back-reference or listener.
                this.nodes.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs e)
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        foreach (Node n in e.NewItems)
                        {
                            n.Arc = this;
                            n.PropertyChanged += new PropertyChangedEventHandler(node_PropertyChanged);
                        }
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        foreach (Node n in e.OldItems)
                        {
                            n.PropertyChanged -= node_PropertyChanged;
                        }
                    }

                    // Any add, remove, move or reset marks every node dirty, because node order
                    // defines the polyline.
                    foreach (Node node in Nodes)
                    {
                        node.SetDirty();
                    }

                    length = double.NaN;
                    boundingBox = null;
                    coordinates = null;

                    this.HasDirtyComponents = true;
                    OnPropertyChanged("Nodes");
                };

                length = double.NaN;
                boundingBox = null;
                coordinates = null;

                OnPropertyChanged("Nodes");
            }
        }

        void node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsActive changes do not count as modifications; only Position changes also
            // invalidate the cached geometry.
            if (!e.PropertyName.Equals("IsActive"))
            {
                this.HasDirtyComponents = true;
            }
            if (e.PropertyName.Equals("Position"))
            {
                length = double.NaN;
                boundingBox = null;
                coordinates = null;
            }
        }

        /// <summary>
        /// Holt sich alle Knoten.
        /// </summary>
        /// <param name="includeIntersections">Gibt an ob die Intersection/Kreuzungen während des Vorgangs inkludiert werden sollen.</param>
        public List<Node> GetAllNodes(bool includeIntersections = true)
        {
            var res = new List<Node>();

            if (includeIntersections && Begin != null) { res.Add(Begin); }

            res.AddRange(Nodes);

            if (includeIntersections && End != null) { res.Add(End); }

            return res;
        }

        /// <summary>
        /// Gibt alle Coordinaten-Werte alle Knoten zurück.
        /// </summary>
        public override List<LatLon> GetCoordinates()
        {
            var res = new List<LatLon>();

            if (Begin != null)
            {
                res.Add(Begin.Position);
            }

            res.AddRange(nodes.Select(n => n.Position));

            if (End != null)
            {
                res.Add(End.Position);
            }

            return res;
        }


        /// <summary>
        /// Die Adress-Information
        /// </summary>
        public AddressInformation Address
        {
            get => address;

            set
            {
                if (address != null)
                {
                    address.PropertyChanged -= address_PropertyChanged;
                }

                address = value;

                if (address != null)
                {
                    address.PropertyChanged += address_PropertyChanged;
                }

                // Address edits mark the arc itself dirty, not its components.
                SetDirty();
                OnPropertyChanged("Address");
            }
        }

        void address_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetDirty();
        }

        /// <summary>
        /// Gibt die Distanz des Arcs zurück.
        /// </summary>
        /// <param name="unit">Kilometer, NauticalMiles</param>
        /// <param name="considerAltitude">gibt an ob die Distanz unter Berücksichtigung der Höhendaten (Altitude) berechnet werden soll.</param>
        public override double GetLength(DistanceUnit unit = DistanceUnit.KILOMETERS, bool considerAltitude = false)
        {
            if (considerAltitude)
            {
                double gesamt = 0;
                var nodes = GetAllNodes();

                // Every point, including both intersections, needs an altitude; a single missing
                // one aborts the calculation.
                if (nodes.Any(n => !n.Altitude.HasValue))
                {
                    throw new Exception("Die Distanz unter Berücksichtigung der Höhendaten konnte nicht berechnet werden, da mindestens eine Höhe nicht gesetzt ist.");
                }

                for (int i = 0; i < nodes.Count - 1; i++)
                {
                    // Each step is the hypotenuse of horizontal and vertical distance, e.g. 3
                    // horizontal and 4 vertical give 5. Altitude is used in the same unit as the
                    // distance.
                    double horiz = nodes[i].Position.QuickDistanceTo(nodes[i + 1].Position, unit);
                    double verti = Math.Abs(nodes[i].Altitude.Value - nodes[i + 1].Altitude.Value);
                    gesamt += Math.Sqrt(Math.Pow(horiz, 2) + Math.Pow(verti, 2));
                }

                return gesamt;
            }

            // The cache holds one unit at a time; asking for a different unit recomputes and
            // replaces it. Altitude-aware lengths are never cached.
            if (double.IsNaN(length) || lastUnit != unit)
            {
                length = GetAllNodes().Distance(unit);
                lastUnit = unit;
            }

            return length;
        }


        private double length = double.NaN;
        private DistanceUnit lastUnit = DistanceUnit.KILOMETERS;

        public double GetAngle(bool considerAltitude = true)
        {
            var nodes = GetAllNodes();
            var firstAltitude = nodes.First().Altitude ?? 0;

            // Slope angle in radians: the altitude difference over the length in kilometres. A
            // zero length gives a division by zero and an infinite angle, and a missing altitude
            // counts as 0.
            return Math.Atan(((nodes.Last().Altitude ?? 0) - firstAltitude) / GetLength(DistanceUnit.KILOMETERS, considerAltitude));
        }

        /// <summary>
        /// Gibt die Informationen zu den Streckenabschnitten als artribuierten String zurück.
        /// </summary>
        public override string ToString()
        {
            string einbahn = "";
            if (IsOneway) { einbahn = "Einbahn";}
            return $"({Id.ToString()}) {Address.Street} {Type.GetDescription()} [{Nodes.Count}] {einbahn}";
        }

        #region IComparer

        /// <summary>
        /// Vergleicht 2 Arcs.
        /// </summary>
        /// <param name="x">Ein Arc.</param>
        /// <param name="y">Ein weiterer Arc.</param>
        /// <returns>Gibt 0 für Equality und -1 für Ungleich zurück.</returns>
        public int Compare(Arc x, Arc y)
        {
            // Only reference identity is compared; unequal arcs always yield -1, so this gives no
            // ordering and must not be used for sorting.
            if (x == y) { return 0; } else { return -1; }
        }

        public int CompareTo(Arc other)
        {
            if (other == this) { return 0; } else { return -1; }
        }
        #endregion

        /// <summary>
        /// Gibt an ob dieser Arc dieselben Kreuzungen hat wie ein andere Arc (Intersections).
        /// </summary>
        /// <param name="other">Eine andere Arc-Instanz.</param>
        /// <returns>True oder false.</returns>
        public bool HasSameIntersections(Arc other)
        {
            // Direction matters: the reverse arc has swapped intersections and does not match. The
            // arc never matches itself.
            if (this != other && begin == other.begin && end == other.end) { return true; }
            return false;
        }

        /// <summary>
        /// Gibt die BoundingBox, also drei Punkte unten links, mitte und oben links, unten rechts, mitte und oben rechts,
        /// des Arcs zurück.
        /// </summary>
        public override BoundingBox GetBoundingBox()
        {
            return boundingBox ?? (boundingBox = GetAllNodes().GetBoundingBox());
        }

        /// <summary>
        /// Gibt den Extent zurück.
        /// </summary>
        public override zalnetec.awm.ArcGis.Objects.Envelope Extent => GetAllNodes().Extent();

        /// <summary>
        /// Gibt an ob der Arc als Loop vorliegt.
        /// </summary>
        /// <returns>True oder False.</returns>
        public bool IsLoop()
        {
            return begin == end;
        }

        /// <summary>
        /// Liste der LatLon-Objekte des Arcs.
        /// </summary>
        [XmlIgnore]
        public List<LatLon> Points => coordinates ?? (coordinates = GetCoordinates());

        /// <summary>
        /// Erste LatLon des Arcs.
        /// </summary>
        [XmlIgnore]
        public LatLon FirstPoint => this.Begin.Position;

        /// <summary>
        /// Letzte LatLon des Arcs.
        /// </summary>
        [XmlIgnore]
        public LatLon LastPoint => End.Position;

        /// <summary>
        /// Länge des Arcs in Kilometer.
        /// </summary>
        [XmlIgnore]
        public double Length => GetLength();

        /// <summary>
        /// Gibt den Reverse Arc zurück.
        /// </summary>
        [XmlIgnore]
        public Zalnetec.MapMatching.IMapMatchingLink ReverseEdge => Reverse;

        public Arc GetPreferred()
        {
            // Without a reverse arc this arc is chosen; if neither direction is marked preferred
            // the result is null.
            if (Reverse == null)
            {
                return this;
            }

            if (this.IsPreferred)
            {
                return this;
            }

            if (Reverse.IsPreferred)
            {
                return Reverse;
            }

            return null;
        }

        /// <summary>
        /// Gibt an ob der Arc valide ist.
        /// </summary>
        public bool IsValid()
        {
            return (begin != null
                        && end != null
                        && begin.Position.IsReallyValid()
                        && end.Position.IsReallyValid()
                        );
        }

    }
}
