/*
 * Represents one step of an arc route: a single arc, whether it is collected (Demand) and whether
 * it is run backwards. Each property setter reports the change through SetDirty and
 * OnPropertyChanged from the base class and then raises this class's own PropertyChanged event.
 * Length, coordinates, bounding box and extent are all taken from the arc.
 */
namespace zalnetec.awm.Transport.ArcRoutes
{
    using zalnetec.awm.ArcGis.Objects;
    using zalnetec.awm.Gis;
    using zalnetec.awm.Transport.RoadNetworks;
    using Zalnetec.Library.Data;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Zennetia.SyraLor;
    /// <summary>
    /// A section of an arc route, referencing one arc and whether it is collected.
    /// </summary>
    [Serializable]
    public class ArcRouteSection : LineObject
    {
        #region fields

        private Arc arc;

        private bool demand;

        private bool isBackwards;

        #endregion fields

        #region constructors

        /// <summary>
        /// Erzeugt eine neue Instanz.
        /// </summary>
        public ArcRouteSection() 
        {
        }

        /// <summary>
        /// Copy constructor; the values go through the property setters, so SetDirty and the change
        /// events fire as for any edit.
        /// </summary>
        public ArcRouteSection(ArcRouteSection section)
        {
            this.Arc = section.Arc;
            this.Demand = section.Demand;
            this.IsBackwards = section.IsBackwards;
        }

        /// <summary>
        /// IsBackwards keeps its default false here.
        /// </summary>
        public ArcRouteSection(Arc edge, bool demand)
        {
            this.Arc = edge;
            this.Demand = demand;
        }

        #endregion constructors

        #region propertys

        /// <summary>
        /// Gebe Arc zurück oder lege diesen fest.
        /// </summary>
        public Arc Arc
        {
            get
            {
                return this.arc;
            }
            set
            {
                // The old value has to reach SetDirty before the field is overwritten, since
                // afterwards both values would be the same.
                this.SetDirty(this.arc, value);
                this.arc = value;
                this.OnPropertyChanged("Arc");
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Arc"));
            }
        }


        /// <summary>
        /// Returns an empty list when no arc is set, otherwise the arc's nodes, passing true on to
        /// the arc.
        /// </summary>
        public IList<Node> GetAllNodes()
        {
            if (arc == null)
            {
                return new List<Node>();
            }
            return this.Arc.GetAllNodes(true);
        }

        public bool Demand
        {
            get
            {
                return this.demand;
            }
            set
            {
                this.SetDirty(this.demand, value);
                this.demand = value;
                this.OnPropertyChanged("Demand");
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Demand"));
            }
        }

        public bool IsBackwards
        {
            get
            {
                return this.isBackwards;
            }
            set
            {
                this.SetDirty(this.isBackwards, value);
                this.isBackwards = value;
                this.OnPropertyChanged("IsBackwards");
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBackwards"));
            }
        }

        #endregion propertys

        #region methods

        /// <summary>
        /// Gibt eine Zeichenfolge zurück, die das aktuelle Objekt repräsentiert.
        /// </summary>
        /// <returns>
        /// Eine Zeichenfolge, die das aktuelle Objekt darstellt.
        /// </returns>
        public override string ToString()
        {
            // Requires Arc to be set. Example: arc 12, type BothSides, with demand gives "12
            // BothSides Sammlung", with a double space from the leading blank in arcType.
            string arcType = " " + Arc.Type.ToString();
            string backwards = "";
            string demandText = "";
            string isOneway = "";

            if (this.Demand)
                demandText = " Sammlung";
            if (this.IsBackwards)
                backwards = " Rückwärts";
            if(this.Arc.IsOneway)
                isOneway = " Einbahn";
            // Parts follow in a fixed order: one-way, backwards, demand.
            return $"{Arc.Id} {arcType}{isOneway}{backwards}{demandText}";
        }

        /// <summary>
        /// Validiert diesen
        /// </summary>
        /// <exception cref="ValidationException"/>
        [Obsolete("Move this method to a separate validator")]
        public void Validate()
        {
            // Only checks that an arc is set; the exception names the Arc property.
            if (this.Arc == null)
            {
                throw new Zalnetec.Library.ValidationException("Der Routenabschnitt enthält keinen Streckenabschnitt", nameof(this.Arc));
            }
        }

        #endregion methods

        #region INotifyPropertyChanged
        /// <summary>
        /// NonSerialized keeps subscribers out of a serialized section.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Without an arc the section counts as zero length.
        /// </summary>
        public override double GetLength(DistanceUnit unit = DistanceUnit.KILOMETERS, bool considerAltitude = false)
        {
            if(this.Arc != null)
                return this.Arc.GetLength(unit, considerAltitude);
            return 0.0;
        }

   

        /// <summary>
        /// Unlike GetLength and GetAllNodes, this and the members below read Arc without a null
        /// check and need an arc to be set.
        /// </summary>
        public override List<LatLon> GetCoordinates()
        {
            return this.Arc.GetCoordinates();
        }

        public override BoundingBox GetBoundingBox()
        {
            return this.Arc.GetBoundingBox();
        }

        public override Envelope Extent => this.Arc.Extent;
    }
}
