/*
 * Describes a travelling salesman problem over a list of collection points for one waste fraction.
 * It sits on top of the fleet, scenario and begin/end of a vehicle routing problem. Edits to the
 * point list and changes to the fraction mark dirty components and raise change notifications.
 * Validate throws a ValidationException for the first unusable input.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Waste;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;
using Fraction = zalnetec.awm.Waste.Fraction;

namespace zalnetec.awm.Optimizations.Salesman
{
    [Serializable]
    public class TravellingSalesmanProblem : VehicleRoutingProblem
    {
        #region Fields
        /// <summary>
        /// Created eagerly, so Parameters is non-null unless it is set to null. Validate and
        /// ToOptimizationDataString both dereference it.
        /// </summary>
        private TravellingSalesmanProblemParameters parameters = new TravellingSalesmanProblemParameters();
        private BindingList<CollectionPoint> collectionPoints;
        private Fraction fraction;

        #endregion
        #region Constructors

        public TravellingSalesmanProblem() : base()
        {
            // Going through the setter marks a new instance as having dirty components from the
            // start.
            CollectionPoints = new BindingList<CollectionPoint>();
        }
        #endregion
        #region Properties
        [XmlIgnore]
        [Browsable(false)]
        public override bool HasDirtyComponents { get => base.HasDirtyComponents || (Fraction != null && (Fraction.IsDirty || Fraction.HasDirtyComponents)); protected set => base.HasDirtyComponents = value; }

        /// <summary>
        /// Liste aller aufgelösten Standorte
        /// </summary>
        public BindingList<CollectionPoint> CollectionPoints
        {
            get { return collectionPoints; }
            // Each assignment attaches a handler to the given list, so later adds or removals set
            // HasDirtyComponents and notify. A null list fails when the handler is attached.
            set
            {
                collectionPoints = value;
                collectionPoints.ListChanged += delegate(object sender, ListChangedEventArgs args)
                {
                    HasDirtyComponents = true;
                    OnPropertyChanged("CollectionPoints");
                };
                HasDirtyComponents = true;
                OnPropertyChanged("CollectionPoints");
            }
        }

        /// <summary>
        /// Fraktion, für die die Optimierung ausgeführt werden soll
        /// </summary>
        public Fraction Fraction
        {
            get { return fraction; }
            set
            {
                this.SetDirty(fraction, value);
                fraction = value;
                OnPropertyChanged("Fraction");
            }
        }

        public TravellingSalesmanProblemParameters Parameters
        {
            get { return parameters; }
            set
            {
                this.SetDirty(parameters, value);
                parameters = value;
                OnPropertyChanged("Parameters");
            }
        }
        #endregion
        #region Methods

        public override string ToOptimizationDataString()
        {
            // Extends the inherited text with a parameter block that holds only
            // MaxDistanceToNodes. For example, 50 adds "Parameter:" and "MaxDistanceToNodes: 50".
            StringBuilder builder = new StringBuilder(base.ToOptimizationDataString());

            builder.AppendLine("Parameter:");
            builder.Append("MaxDistanceToNodes: ");
            builder.AppendLine(Parameters.MaxDistanceToNodes.ToString());

            return builder.ToString();
        }
        
        public void Validate()
        {
            // The first failing check throws. At least two points are required. A
            // MaxDistanceToNodes of 0 passes, because only negative values are rejected.
            if (CollectionPoints == null)
            {
                throw new Zalnetec.Library.ValidationException("Die Liste der Standorte ist nicht gesetzt");
            }
            if (CollectionPoints.Count < 2)
            {
                throw new Zalnetec.Library.ValidationException("Für ein TSP Problem müssen mindestens 2 Standorte ausgewählt werden");
            }
            if (Parameters.MaxDistanceToNodes < 0)
            {
                throw new Zalnetec.Library.ValidationException("Die maximale Abstand zur Referenzierung von Standorten muss größer als 0 sein");
            }
            if (Fraction == null)
            {
                throw new Zalnetec.Library.ValidationException("Es muss eine Fraktion ausgewählt werden");
            }
            foreach (var location in CollectionPoints)
            {
                // A position is rejected only when longitude and latitude are both exactly 0, so
                // (0, 48.1) passes; the exception names the point.
                if (location.Position.Lon == 0)
                {
                    if (location.Position.Lat == 0)
                    {
                        throw new Zalnetec.Library.ValidationException("Ein Standort muss eine gültige Geoposition haben. Die Geoposition des Standortes " + location.Name + " ist ungültig", "Locations");
                    }
                }
            }
        }

        private void CollectionPoints_ListChanged(object sender, ListChangedEventArgs args)
        {
            HasDirtyComponents = true;
            OnPropertyChanged("CollectionPoints");
        }

        #endregion
    }
}
