/*
 * Holds the editable clustering settings: collection point marker size and shape, defaults for
 * cluster and route optimization and turn costs, tour folder options, which columns are visible,
 * and two nested export configurations. Every property keeps its value in a backing field, and its
 * setter calls the inherited OnPropertyChanged with the property's name, so each assignment is
 * reported through the base class's change notification. Setters store any value they are given.
 * The only range check is in Validate, which runs only when a caller invokes it.
 */
using Zalnetec.Library.Configuration;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using Zennetia.SyraLor;
using zalnetec.awm.Transport;
using System.Windows;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Planning.Clustering.Export;
using zalnetec.awm.Planning.Clustering.Export.ClusterExport;
using zalnetec.awm.Planning.Clustering.Export.ClusterDetailsExport;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Derives from ConfigurationBase, which supplies OnPropertyChanged and declares the Validate
    /// method overridden at the end of this class.
    /// </summary>
    public class ClusteringConfiguration : ConfigurationBase
    {
		/// <summary>
		/// A plain int with no bounds check, so a zero or negative size is stored as given.
		/// </summary>
		private int collectionPointSize = 8;
		public int CollectionPointSize
		{
			get
			{
				return collectionPointSize;
			}
			set
			{
				collectionPointSize = value;
				// Most setters in this class pass the name as a string literal. The literal must
				// match the property name exactly, because renaming the property does not update
				// it, unlike the nameof form used further down.
				OnPropertyChanged("CollectionPointSize");
			}
		}

		private SimpleMarkerSymbolStyle collectionPointSymbolStyle = SimpleMarkerSymbolStyle.Triangle;
		public SimpleMarkerSymbolStyle CollectionPointSymbolStyle
		{
			get
			{
				return collectionPointSymbolStyle;
			}
			set
			{
				collectionPointSymbolStyle = value;
				// Uses nameof, so renaming the property keeps the notified name in step.
				OnPropertyChanged(nameof(CollectionPointSymbolStyle));
			}
		}

		/// <summary>
		/// This is the value Validate checks. The default of 15 lies inside the allowed 1 to 25,
		/// but the setter also stores 0 or 40 unchanged; such a value is rejected only when
		/// Validate runs.
		/// </summary>
		private int maxNumberOfComponentsForOptimization = 15;
		public int MaxNumberOfComponentsForOptimization
		{
			get
			{
				return maxNumberOfComponentsForOptimization;
			}
			set
			{
				maxNumberOfComponentsForOptimization = value;
				OnPropertyChanged("MaxNumberOfComponentsForOptimization");
			}
		}

		private bool defaultOverwriteRoutesInOptimization = true;
		public bool DefaultOverwriteRoutesInOptimization
		{
			get
			{
				return defaultOverwriteRoutesInOptimization;
			}
			set
			{
				defaultOverwriteRoutesInOptimization = value;
				OnPropertyChanged("DefaultOverwriteRoutesInOptimization");
			}
		}

		private bool defaultTrimRoutesInOptimization = true;
		public bool DefaultTrimRoutesInOptimization
		{
			get
			{
				return defaultTrimRoutesInOptimization;
			}
			set
			{
				defaultTrimRoutesInOptimization = value;
				OnPropertyChanged("DefaultTrimRoutesInOptimization");
			}
		}

		/// <summary>
		/// Has no initializer, so this flag starts false, unlike the optimization trim default
		/// above, which starts true.
		/// </summary>
		private bool defaultTrimRoutesInReconstruction;
		public bool DefaultTrimRoutesInReconstruction
		{
			get
			{
				return defaultTrimRoutesInReconstruction;
			}
			set
			{
				defaultTrimRoutesInReconstruction = value;
				OnPropertyChanged("DefaultTrimRoutesInReconstruction");
			}
		}

		/// <summary>
		/// The default is 1000, and the setter accepts any double, including negative values.
		/// </summary>
		private double defaultSearchRadiusStartEnd = 1000;
		public double DefaultSearchRadiusStartEnd
		{
			get
			{
				return defaultSearchRadiusStartEnd;
			}
			set
			{
				defaultSearchRadiusStartEnd = value;
				OnPropertyChanged("DefaultSearchRadiusStartEnd");
			}
		}

		/// <summary>
		/// The turn cost defaults put a U-turn at 500, five times the left and right turn defaults
		/// of 100 below. The three are independent doubles, and nothing keeps that ordering when
		/// they are edited.
		/// </summary>
		private double defaultUTurnCosts = 500;
		public double DefaultUTurnCosts
		{
			get { return defaultUTurnCosts; }
			set
			{
				defaultUTurnCosts = value;
				OnPropertyChanged("DefaultUTurnCosts");
			}
		}

		private double defaultLeftTurnCosts = 100;
		public double DefaultLeftTurnCosts
		{
			get { return defaultLeftTurnCosts; }
			set
			{
				defaultLeftTurnCosts = value;
				OnPropertyChanged("DefaultLeftTurnCosts");
			}
		}
		private double defaultRightTurnCosts = 100;
		public double DefaultRightTurnCosts
		{
			get { return defaultRightTurnCosts; }
			set
			{
				defaultRightTurnCosts = value;
				OnPropertyChanged("DefaultRightTurnCosts");
			}
		}

		/// <summary>
		/// The default solver mode is FAST, a member of an enum nested inside
		/// HeuristicClusterSolver.
		/// </summary>
		private HeuristicClusterSolver.HeuristicClusterSolverMethod defaultOptimizationMethod = HeuristicClusterSolver.HeuristicClusterSolverMethod.FAST;
		public HeuristicClusterSolver.HeuristicClusterSolverMethod DefaultOptimizationMethod
		{
			get
			{
				return defaultOptimizationMethod;
			}
			set
			{
				defaultOptimizationMethod = value;
				OnPropertyChanged("DefaultOptimizationMethod");
			}
		}

		/// <summary>
		/// Starts false. DefaultOptimizeRoutesInterval below keeps its value of 1 whatever this
		/// flag holds, because neither setter reads the other property.
		/// </summary>
		private bool defaultOptimizeRoutes;
		public bool DefaultOptimizeRoutes {
			get
			{
				return defaultOptimizeRoutes;
			}
			set
			{
				defaultOptimizeRoutes = value;
				OnPropertyChanged("DefaultOptimizeRoutes");
			}
		}

		private int defaultOptimizeRoutesInterval = 1; // Jeden Tag
		public int DefaultOptimizeRoutesInterval
		{
			get
			{
				return defaultOptimizeRoutesInterval;
			}
			set
			{
				defaultOptimizeRoutesInterval = value;
				OnPropertyChanged("DefaultOptimizeRoutesInterval");
			}
		}


		private bool defaultRenderAllAssignedClusterColors;
		public bool DefaultRenderAllAssignedClusterColors
		{
			get
			{
				return defaultRenderAllAssignedClusterColors;
			}
			set
			{
				defaultRenderAllAssignedClusterColors = value;
				OnPropertyChanged("DefaultRenderAllAssignedClusterColors");
			}
		}

		/// <summary>
		/// Starts true, while DefaultRenderAllAssignedClusterColors above starts false.
		/// </summary>
		private bool defaultRenderCollectionPointTypeIcons = true;
		public bool DefaultRenderCollectionPointTypeIcons
		{
			get
			{
				return defaultRenderCollectionPointTypeIcons;
			}
			set
			{
				defaultRenderCollectionPointTypeIcons = value;
				OnPropertyChanged("DefaultRenderCollectionPointTypeIcons");
			}
		}

		private TurnTypeCalculation defaultTurnTypeCalculation = TurnTypeCalculation.ArcConnections;
		public TurnTypeCalculation DefaultTurnTypeCalculation
		{
			get
			{
				return defaultTurnTypeCalculation;
			}
			set
			{
				defaultTurnTypeCalculation = value;
				OnPropertyChanged("DefaultTurnTypeCalculation");
			}
		}

		/// <summary>
		/// Tour folder group: auto-simulate starts false, the title starts as Tourbeschreibung, and
		/// the default directory starts as an empty string.
		/// </summary>
		private bool tourFolderAutoSimulate;

		public bool TourFolderAutoSimulate
		{
			get
			{
				return tourFolderAutoSimulate;
			}
			set
			{
				tourFolderAutoSimulate = value;
				OnPropertyChanged(nameof(TourFolderAutoSimulate));
			}
		}

		private TourFolderTitle tourFolderTitle = TourFolderTitle.Tourbeschreibung;
		/// <summary>
		/// The property and its enum type share the name TourFolderTitle, which C# allows. Here
		/// nameof yields the property name.
		/// </summary>
		public TourFolderTitle TourFolderTitle
		{
			get
			{
				return tourFolderTitle;
			}

			set
			{
				tourFolderTitle = value;
				OnPropertyChanged(nameof(TourFolderTitle));
			}
		}

		/// <summary>
		/// Has no access modifier, so the field is private by default. The setter stores null if it
		/// is given null.
		/// </summary>
		string tourFolderDefaultDirectory = "";
		public string TourFolderDefaultDirectory
		{
			get { return tourFolderDefaultDirectory; }
			set
			{
				tourFolderDefaultDirectory = value;
				OnPropertyChanged(nameof(TourFolderDefaultDirectory));
			}
		}

		/// <summary>
		/// Column visibility flags follow. Group, bins, dumps, weight, duration, duration exceeded,
		/// workload and comment start true; parent cluster, two-wheel bins, four-wheel bins, trips,
		/// planned weight and fraction start false.
		/// </summary>
		private bool showParentClusterColumn;
		public bool ShowParentClusterColumn
		{
			get
			{
				return showParentClusterColumn;
			}
			set
			{
				showParentClusterColumn = value;
				OnPropertyChanged(nameof(ShowParentClusterColumn));
			}
		}

		private bool showGroupColumn = true;
		public bool ShowGroupColumn
		{
			get
			{
				return showGroupColumn;
			}
			set
			{
				showGroupColumn = value;
				OnPropertyChanged(nameof(ShowGroupColumn));
			}
		}

		private bool showBinsColumn = true;
		public bool ShowBinsColumn
		{
			get
			{
				return showBinsColumn;
			}
			set
			{
				showBinsColumn = value;
				OnPropertyChanged(nameof(ShowBinsColumn));
			}
		}

		/// <summary>
		/// The two-wheel and four-wheel bin flags both start false, while the general bins flag
		/// starts true. The setters do not link them, so any combination can be stored.
		/// </summary>
		private bool showTwoWheelBinsColumn;
		public bool ShowTwoWheelBinsColumn
		{
			get
			{
				return showTwoWheelBinsColumn;
			}
			set
			{
				showTwoWheelBinsColumn = value;
				OnPropertyChanged(nameof(ShowTwoWheelBinsColumn));
			}
		}

		private bool showFourWheelBinsColumn;
		public bool ShowFourWheelBinsColumn
		{
			get
			{
				return showFourWheelBinsColumn;
			}
			set
			{
				showFourWheelBinsColumn = value;
				OnPropertyChanged(nameof(ShowFourWheelBinsColumn));
			}
		}

		private bool showNrOfDumpsColumn = true;
		public bool ShowNrOfDumpsColumn
		{
			get
			{
				return showNrOfDumpsColumn;
			}
			set
			{
				showNrOfDumpsColumn = value;
				OnPropertyChanged(nameof(ShowNrOfDumpsColumn));
			}
		}

		private bool showNrOfTripsColumn;
		public bool ShowNrOfTripsColumn
		{
			get
			{
				return showNrOfTripsColumn;
			}
			set
			{
				showNrOfTripsColumn = value;
				OnPropertyChanged(nameof(ShowNrOfTripsColumn));
			}
		}

		private bool showWeightColumn = true;
		public bool ShowWeightColumn
		{
			get
			{
				return showWeightColumn;
			}
			set
			{
				showWeightColumn = value;
				OnPropertyChanged(nameof(ShowWeightColumn));
			}
		}

		private bool showPlannedWeightColumn;
		public bool ShowPlannedWeightColumn
		{
			get
			{
				return showPlannedWeightColumn;
			}
			set
			{
				showPlannedWeightColumn = value;
				OnPropertyChanged(nameof(ShowPlannedWeightColumn));
			}
		}

		private bool showDurationColumn = true;
		public bool ShowDurationColumn
		{
			get
			{
				return showDurationColumn;
			}
			set
			{
				showDurationColumn = value;
				OnPropertyChanged(nameof(ShowDurationColumn));
			}
		}

		private bool showDurationExceededColumn = true;
		public bool ShowDurationExceededColumn
		{
			get
			{
				return showDurationExceededColumn;
			}
			set
			{
				showDurationExceededColumn = value;
				OnPropertyChanged(nameof(ShowDurationExceededColumn));
			}
		}

		private bool showWorkloadColumns = true;
		public bool ShowWorkloadColumns
		{
			get
			{
				return showWorkloadColumns;
			}
			set
			{
				showWorkloadColumns = value;
				OnPropertyChanged(nameof(ShowWorkloadColumns));
			}
		}

		private bool showCommentColumn = true;
		public bool ShowCommentColumn
		{
			get
			{
				return showCommentColumn;
			}
			set
			{
				showCommentColumn = value;
				OnPropertyChanged(nameof(ShowCommentColumn));
			}
		}

		private bool showFractionColumn;
		public bool ShowFractionColumn
		{
			get
			{
				return showFractionColumn;
			}
			set
			{
				showFractionColumn = value;
				OnPropertyChanged(nameof(ShowFractionColumn));
			}
		}

		/// <summary>
		/// Created together with the field, so the getter returns an instance until a caller
		/// assigns another object or null. An assignment notifies only this property; edits made
		/// inside the current instance do not pass through this setter.
		/// </summary>
		ClusterExportConfiguration clusterExportConfiguration = new ClusterExportConfiguration();
		public ClusterExportConfiguration ClusterExportConfiguration
		{
			get
			{
				return clusterExportConfiguration;
			}
			set
			{
				clusterExportConfiguration = value;
				OnPropertyChanged(nameof(ClusterExportConfiguration));
			}
		}

		/// <summary>
		/// Follows the same pattern as ClusterExportConfiguration: the instance is created up
		/// front, and the setter replaces it as a whole.
		/// </summary>
		ClusterDetailsExportConfiguration clusterDetailsExportConfiguration = new ClusterDetailsExportConfiguration();
		public ClusterDetailsExportConfiguration ClusterDetailsExportConfiguration
		{
			get
			{
				return clusterDetailsExportConfiguration;
			}
			set
			{
				clusterDetailsExportConfiguration = value;
				OnPropertyChanged(nameof(ClusterDetailsExportConfiguration));
			}
		}

		/// <summary>
		/// Default text for two column names. Both are free strings, and nothing here stops them
		/// from being empty or equal to each other.
		/// </summary>
		private string compareTourSequenceRouteColumnNameRouteIndex = "# (Route)";
		public string CompareTourSequenceRouteColumnNameRouteIndex
		{
			get
			{
				return compareTourSequenceRouteColumnNameRouteIndex;
			}
			set
			{
				compareTourSequenceRouteColumnNameRouteIndex = value;
				OnPropertyChanged(nameof(CompareTourSequenceRouteColumnNameRouteIndex));
			}
		}

		private string compareTourSequenceRouteColumnNameTourSequence = "# (Toursequenz)";
		public string CompareTourSequenceRouteColumnNameTourSequence
		{
			get
			{
				return compareTourSequenceRouteColumnNameTourSequence;
			}
			set
			{
				compareTourSequenceRouteColumnNameTourSequence = value;
				OnPropertyChanged(nameof(CompareTourSequenceRouteColumnNameTourSequence));
			}
		}

		/// <summary>
		/// Checks only MaxNumberOfComponentsForOptimization and throws ValidationException with a
		/// German message when it is out of range. For example, 0 and -3 fail the first test and 26
		/// fails the second, while 1, 15 and 25 pass. Every other setting passes unchecked.
		/// </summary>
		public override void Validate()
        {
			if(MaxNumberOfComponentsForOptimization <= 0 || MaxNumberOfComponentsForOptimization > 25)
			{
				throw new ValidationException("Die maximale Komponentenanzahl für die Optimierung von Clustern muss zwischen 1 und 25 liegen");
			}
        }
	}
}
