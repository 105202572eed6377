/*
 * Adds a vehicle fleet to the routing problem and tracks it as a dirty component.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Waste;
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Optimizations
{
    [Serializable]
    public class VehicleRoutingProblem : RoutingProblem
    {
        #region Fields
        private BindingList<Vehicle> fleet;

        #endregion
        #region Constructors

        public VehicleRoutingProblem() : base()
        {
            Fleet = new BindingList<Vehicle>();
        }
        
        #endregion
        #region Properties
     
        public BindingList<Vehicle> Fleet
        {
            get { return fleet; }
            set
            {
                // Null is refused. Each accepted list gets a ListChanged handler, so fleet edits
                // mark dirty components and notify. The setter also marks dirty at once, including
                // the call from the constructor.
                if (value == null)
                {
                    throw new ArgumentNullException("The Fleet property of a VehicleRoutingProblem cannot be set to null");
                }

                fleet = value;
                fleet.ListChanged += delegate(object sender, ListChangedEventArgs args)
                {
                    HasDirtyComponents = true;
                    OnPropertyChanged("Fleet");
                };
                HasDirtyComponents = true;
                OnPropertyChanged("Fleet");
            }
        }
        #endregion
        #region Methods

        private void Fleet_ListChanged(object sender, ListChangedEventArgs args)
        {
            HasDirtyComponents = true;
            OnPropertyChanged("Fleet");
        }

        #endregion
    }
}
