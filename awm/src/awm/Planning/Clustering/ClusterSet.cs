/*
 * Defines a planning variant that holds a list of clusters together with its scenario, default
 * fraction, effective date and synchronization flag. Each setter first passes the old and new
 * values to SetDirty, then stores the value and raises PropertyChanged. The Clusters setter hooks
 * the new list so that added clusters get a back-reference to this set and structural changes
 * raise Clusters again. RemoveArc, GetBoundingBox and Remove work across all clusters.
 */
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;
using System.ComponentModel;

namespace zalnetec.awm.Planning.Clustering
{
    [FriendlyName("Die", "Planungsvariante", "Die", "Planungsvarianten")]
    public class ClusterSet : LayerObject
    {
        public ClusterSet()
        {
            Clusters = new BindingList<Cluster>();
        }

        public override bool HasDirtyComponents
        {
            get
            {
                // Computed rather than stored: true once any cluster is dirty or has dirty
                // components itself; false for an empty list.
                foreach (Cluster cluster in clusters)
                {
                    if (cluster.IsDirty || cluster.HasDirtyComponents)
                    {
                        return true;
                    }
                }
                return false;
            }
            protected set
            {
                // Writes go to the base class's storage.
                base.HasDirtyComponents = value;
            }
        }

        private BindingList<Cluster> clusters;
        public BindingList<Cluster> Clusters
        {
            get { return clusters; }
            set
            {
                // SetDirty takes the old value first, so it must run before the field is
                // overwritten.
                SetDirty(clusters, value);
                clusters = value;
                if (clusters != null)
                {
                    clusters.ListChanged += (object sender, ListChangedEventArgs e) =>
                    {
                        // For ItemAdded, NewIndex is the added item's position; clusters already
                        // in a list when it is assigned are not touched here.
                        if (e.ListChangedType == ListChangedType.ItemAdded)
                        {
                            clusters[e.NewIndex].Set = this;
                        }
                        // Changes inside a cluster (ItemChanged) are ignored; adds, removes, moves
                        // and resets mark dirty components and raise Clusters.
                        if ((e.ListChangedType != ListChangedType.ItemChanged))
                        {
                            HasDirtyComponents = true;
                            OnPropertyChanged("Clusters");
                        }
                    };
                }
                // Raised even when the new list is null.
                OnPropertyChanged("Clusters");
            }
        }

        private bool isSynchronized;
        /// <summary>
        /// Gibt an ob die Touren der Planungsvariante synchron zu den Touren der Leerungspunkte sind. 
        /// </summary>
        public bool IsSynchronized
        {
            get { return isSynchronized; }
            set
            {
                SetDirty(isSynchronized, value);
                if (scenario != null)
                {
                    // The scenario receives the old flag, because the property still returns the
                    // previous value until the next line.
                    scenario.SetDirty(IsSynchronized, value);
                }
                isSynchronized = value;
                OnPropertyChanged("IsSynchronized");
            }
        }

        private Waste.Fraction defaultFraction;
        public Waste.Fraction DefaultFraction
        {
            get { return defaultFraction; }
            set
            {
                SetDirty(defaultFraction, value);
                defaultFraction = value;
                OnPropertyChanged("DefaultFraction");
            }
        }

        private DateTime? effectiveDate;
        public DateTime? EffectiveDate
        {
            get { return effectiveDate; }
            set
            {
                SetDirty(effectiveDate, value);
                effectiveDate = value;
                OnPropertyChanged("EffectiveDate");

                if (clusters != null)
                {
                    foreach (Cluster cluster in clusters)
                    {
                        // Each cluster is asked to raise its property-changed events once the date
                        // has changed.
                        cluster.RaisePropertyChangedEvents(false);
                    }
                }
            }
        }

        private Scenario scenario;
        public Scenario Scenario
        {
            get { return scenario; }
            set
            {
                SetDirty(scenario, value);
                scenario = value;
                OnPropertyChanged("Scenario");
            }
        }

        /// <summary>
        /// Removes the passed arc from the set.
        /// </summary>
        public void RemoveArc(Arc arc)
        {
            // The arc is taken out of every cluster, and also out of that cluster's route when it
            // has one.
            foreach (Cluster c in Clusters)
            {
                c.Remove(arc);
                if (c.Route != null)
                {
                    c.Route.Remove(arc);
                }
            }
        }

        public Zennetia.SyraLor.BoundingBox GetBoundingBox()
        {
            Zennetia.SyraLor.BoundingBox bbox = new Zennetia.SyraLor.BoundingBox();
            foreach (Cluster cluster in clusters)
            {
                Zennetia.SyraLor.BoundingBox clusterBbox = cluster.GetBoundingBox();
                // Null or invalid cluster boxes are skipped; with no clusters, the new empty box
                // is returned.
                if ((clusterBbox != null) && clusterBbox.IsValid)
                {
                    bbox.Add(cluster.GetBoundingBox());
                }
            }
            return bbox;
        }

        public void Remove(Cluster cluster)
        {
            clusters.Remove(cluster);
            // When synchronized, the cluster's tour is also removed from each of its collection
            // points; the cluster object still holds its points after leaving the list.
            if (isSynchronized)
            {
                foreach (CollectionPoint point in cluster.CollectionPoints)
                {
                    point.RemoveTour(cluster.Tour);
                }
            }
        }
    }
}
