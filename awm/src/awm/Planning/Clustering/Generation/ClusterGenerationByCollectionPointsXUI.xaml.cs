/*
 * Builds one tour and one cluster per distinct value of a chosen CollectionPoint property. Points
 * are first filtered by fraction and region, then bucketed into a dictionary keyed by the
 * property's string value. Each bucket becomes a new Tour in the resource store and a cluster from
 * the controller, and it gets a comma-separated list of its vats' collection frequencies.
 * ClusterCreated fires once per group.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Planning.Clustering.Generation
{
    /// <summary>
    /// Interaction logic for ClusterGenerationByCollectionPointsXUI.xaml
    /// </summary>
    public partial class ClusterGenerationByCollectionPointsXUI : Window
    {
        #region EVENTS

        public event Action ClusterCreated;

        protected void OnClusterCreated()
        {
            ClusterCreated?.Invoke();
        }
        #endregion

        #region FIELDS

        ClusteringController controller;

        #endregion FIELDS

        #region CONSTRUCTOR

        public ClusterGenerationByCollectionPointsXUI(ClusteringController controller)
        {
            InitializeComponent();
            cmbRegion.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>();
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            // These strings must match public property names of CollectionPoint exactly, because
            // GetPropertyValue looks them up by reflection.
            cmbProperty.ItemsSource = new string[]
                {
                    "Group",
                    "Owner",
                    "Comment"
                };

            this.controller = controller;
        }

        #endregion CONSTRUCTOR

        #region PRIVATE METHODS

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dictionary<string, List<CollectionPoint>> collectionPointGroups = new Dictionary<string, List<CollectionPoint>>();

                Fraction fraction = cmbFraction.SelectedItem as Fraction;
                GeographicRegion geographicRegion = cmbRegion.SelectedItem as GeographicRegion;
                // With nothing selected, this ToString call throws and the catch below reports it.
                string property = cmbProperty.SelectedItem.ToString();
                foreach (CollectionPoint cp in Impl.Instance.Resources.GetAll<CollectionPoint>())
                {
                    // A null fraction disables this filter; otherwise a point stays only if at
                    // least one of its vats has the chosen fraction or a fraction in its
                    // hierarchy.
                    if (fraction != null && !cp.Vats.Any(x => FractionHelper.IsEqualOrInHierarchy(x.Fraction, fraction)))
                        continue;

                    // A null region keeps every point.
                    if (geographicRegion == null || (geographicRegion != null && geographicRegion.Contains(cp.Position)))
                    {
                        string key = GetPropertyValue(cp, property);
                        if (!collectionPointGroups.ContainsKey(key))
                            collectionPointGroups.Add(key, new List<CollectionPoint>());

                        // The grouping key is the property value as text, so every point whose
                        // value reads "A" lands in the same list.
                        collectionPointGroups[key].Add(cp);
                    }
                }

                foreach (string groupName in collectionPointGroups.Keys)
                {
                    Tour tour = new Tour()
                    {
                        Name = groupName
                    };
                    Impl.Instance.Resources.Add(tour);

                    Cluster cluster = controller.CreateCluster(tour, null, false);
                    cluster.Add(collectionPointGroups[groupName]);
                    // Joins the distinct, sorted frequencies of all vats in the group, so vats
                    // with 52, 26 and 52 give "26,52".
                    cluster.CollectionsPerYear = string.Join(",",
                        collectionPointGroups[groupName].SelectMany(cp => cp.Vats.Select(v => v.CollectionsPerYear)).Distinct().OrderBy(x => x));
                    OnClusterCreated();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Generieren der Touren", ex);
            }
        }

        private string GetPropertyValue(CollectionPoint cp, string propertyName)
        {
            // If the property returns null, ToString throws, and the caller's catch reports it
            // before any tour is created, since grouping finishes before the creation loop starts.
            return typeof(CollectionPoint).GetProperty(propertyName).GetValue(cp).ToString();
        }

        #endregion PRIVATE METHODS
    }
}
