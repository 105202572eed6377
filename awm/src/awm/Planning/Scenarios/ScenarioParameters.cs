using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.RuleEngine.Prioritization.Enum;
using System;
using System.ComponentModel;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Klasse, welche die Scenario-Einstellungen beinhaltet.
    /// </summary>
    [Serializable]
    public class ScenarioParameters : StateObject
    {
        /// <summary>
        /// Default radii: 50 for inserting artificial nodes, 10 for existing nodes, 5 for reusing
        /// segment end nodes near an artificial node.
        /// </summary>
        private double searchRadiusForArtificialNodes = 50;
        private double searchRadiusForExistingNodes = 10;
        private double searchRadiusForNeighboursOfArtificialNodes = 5;

        private bool useDisabledArcs;

        private bool _useWeighingSlipsForWeightCalculation = false;

        private BindingList<CollectionPointType> collectionPointTypes;
        private BindingList<GeographicRegion> regions;
        private BindingList<Fraction> fractions;

        /// <summary>
        /// Name der Filtergruppe.
        /// </summary>
        private string groups = string.Empty;

        /// <summary>
        /// Name der Behältergruppe.
        /// </summary>
        private string binGroups = string.Empty;

        /// <summary>
        /// Verwendete Leerungsrhythmen
        /// </summary>
        private string rhythms = string.Empty;

        /// <summary>
        /// Verwendete Anzahl von Leerung im Jahr
        /// </summary>
        private string collectionsPerYear = string.Empty;

        private bool noVats;
        private bool hasVats;

        /// <summary>
        /// Default order: neighbourhood first, then container count.
        /// </summary>
        private PrioritizationVariants firstPrioritization = PrioritizationVariants.Neighborhood;
        private PrioritizationVariants secondPrioritization = PrioritizationVariants.VatCount;

        /// <summary>
        /// Initialisiert neue Scenario-Einstellungen.
        /// </summary>
        public ScenarioParameters()
        {
            // Assigned through the setters so each list gets its ListChanged handler and element
            // edits mark the parameters dirty.
            Regions = new BindingList<GeographicRegion>();
            CollectionPointTypes = new BindingList<CollectionPointType>();
            Fractions = new BindingList<Fraction>();
        }

        /// <summary>
        /// Getter und Setter für SearchRadiusForArtificialNodes.
        /// </summary>
        public double SearchRadiusForArtificialNodes
        {
            get { return searchRadiusForArtificialNodes; }
            set { SetDirty(searchRadiusForArtificialNodes, value); searchRadiusForArtificialNodes = value; OnPropertyChanged("SearchRadiusForArtificialNodes"); }
        }

        /// <summary>
        /// Getter und Setter für SearchRadiusForExistingNodes.
        /// </summary>
        public double SearchRadiusForExistingNodes
        {
            get { return searchRadiusForExistingNodes; }
            set { SetDirty(searchRadiusForExistingNodes, value); searchRadiusForExistingNodes = value; OnPropertyChanged("SearchRadiusForExistingNodes"); }
        }

        /// <summary>
        /// Getter und Setter für SearchRadiusForNeighboursOfArtificialNodes.
        /// </summary>
        public double SearchRadiusForNeighboursOfArtificialNodes
        {
            get { return searchRadiusForNeighboursOfArtificialNodes; }
            set { SetDirty(searchRadiusForNeighboursOfArtificialNodes, value); searchRadiusForNeighboursOfArtificialNodes = value; OnPropertyChanged("SearchRadiusForNeighboursOfArtificialNodes"); }
        }

        /// <summary>
        /// Getter und Setter für UseDisabledArcs.
        /// </summary>
        public bool UseDisabledArcs
        {
            get { return useDisabledArcs; }
            set { SetDirty(useDisabledArcs, value); useDisabledArcs = value; OnPropertyChanged("UseDisabledArcs"); }
        }

        /// <summary>
        /// Getter und Setter für UseWeighingSlipsForWeightCalculation.
        /// </summary>
        public bool UseWeighingSlipsForWeightCalculation
        {
            get { return _useWeighingSlipsForWeightCalculation; }
            set { SetDirty(_useWeighingSlipsForWeightCalculation, value); _useWeighingSlipsForWeightCalculation = value; OnPropertyChanged("UseWeighingSlipsForWeightCalculation"); }
        }

        /// <summary>
        /// Getter und Setter für CollectionPointTypes.
        /// </summary>
        public BindingList<CollectionPointType> CollectionPointTypes
        {
            get { return collectionPointTypes; }
            set {
                collectionPointTypes = value;
                // The handler is attached to each new list. Edits inside the list mark the object
                // dirty without raising a property change, so the controller does not refilter on
                // them.
                collectionPointTypes.ListChanged += delegate(object sender, ListChangedEventArgs args) { SetDirty(); };
                SetDirty();
                OnPropertyChanged("CollectionPointTypes");
            }
        }

        /// <summary>
        /// Getter und Setter für Regions.
        /// </summary>
        public BindingList<GeographicRegion> Regions
        {
            get { return regions; }
            set {
                regions = value;
                regions.ListChanged += delegate(object sender, ListChangedEventArgs args) { SetDirty(); };
                SetDirty();
                OnPropertyChanged("Regions");
            }
        }

        /// <summary>
        /// Getter und Setter für Fractions.
        /// </summary>
        public BindingList<Fraction> Fractions
        {
            get { return fractions; }
            set
            {
                fractions = value;
                // Fractions, unlike the other lists, accepts null here.
                // UpdateFilteredCollectionPoints reads it without a null check.
                if (fractions != null)
                {
                    fractions.ListChanged += delegate (object sender, ListChangedEventArgs args) { SetDirty(); };
                }
                SetDirty();
                OnPropertyChanged("Fractions");
            }
        }

        /// <summary>
        /// Getter und Setter für sämtliche ausgewählten Gruppen zum Filtern.
        /// </summary>
        public string Groups
        {
            get { return groups; }
            // Empty means no group filter is applied.
            set { SetDirty(groups, value); groups = value; OnPropertyChanged("Groups"); }
        }

        /// <summary>
        /// Getter und Setter für sämtliche ausgewählten Gefäßgruppen zum Filtern.
        /// </summary>
        public string BinGroups
        {
            get { return binGroups; }
            set { SetDirty(binGroups, value); binGroups = value; OnPropertyChanged("BinGroups"); }
        }

        /// <summary>
        /// Getter und Setter für Rhythms.
        /// </summary>
        [Obsolete("Replace this with collections per year")]
        public string Rhythms
        {
            get { return rhythms; }
            set { SetDirty(rhythms, value); rhythms = value; OnPropertyChanged("Rhythms"); }
        }

        /// <summary>
        /// Getter und Setter für CollectionsPerYear.
        /// </summary>
        public string CollectionsPerYear
        {
            get { return collectionsPerYear; }
            // Parsed into rhythms when filtering. Empty means no rhythm filter.
            set { SetDirty(collectionsPerYear, value); collectionsPerYear = value; OnPropertyChanged("CollectionsPerYear"); }
        }

        /// <summary>
        /// Getter und Setter für NoVats.
        /// </summary>
        public bool NoVats
        {
            // NoVats and HasVats are both passed to the container-count filter, which is applied
            // on every filtering run.
            get { return noVats; }
            set { SetDirty(noVats, value); noVats = value; OnPropertyChanged("NoVats"); }
        }

        /// <summary>
        /// Getter und Setter für HasVats.
        /// </summary>
        public bool HasVats
        {
            get { return hasVats; }
            set { SetDirty(hasVats, value); hasVats = value; OnPropertyChanged("HasVats"); }
        }

        /// <summary>
        /// Getter und Setter für FirstPrioritization.
        /// </summary>
        public PrioritizationVariants FirstPrioritization
        {
            get { return firstPrioritization; }
            set { SetDirty(firstPrioritization, value); firstPrioritization = value; OnPropertyChanged("FirstPrioritization"); }
        }

        /// <summary>
        /// Getter und Setter für SecondPrioritization.
        /// </summary>
        public PrioritizationVariants SecondPrioritization
        {
            get { return secondPrioritization; }
            set { SetDirty(secondPrioritization, value); secondPrioritization = value; OnPropertyChanged("SecondPrioritization"); }
        }
    }
}
