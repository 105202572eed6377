///-------------------------------------------------------------------------------------------------
// file:	Planning\Clustering\ClusteringManagerXUI.xaml.cs
//
// summary:	Implements the clustering manager xui.xaml class
///-------------------------------------------------------------------------------------------------

using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Clustering.Assignment;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Planning.Clustering
{
	/// <summary>	Cluster manager xui. </summary>
	public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
	{
		/// <summary>	The subhot key handlers. </summary>
		private HashSet<IHotKeyHandler> subHotKeyHandlers = new HashSet<IHotKeyHandler>();

		/// <summary>	The import menu. </summary>
		private ContextMenu importMenu = null;
		
		/// <summary>	Gets or sets a value indicating whether the render clustering. </summary>
		/// <value>	True to render clustering, false to hide it. </value>
		public bool RenderClustering { get; set; } = true;
		
		/// <summary>	Gets or sets a value indicating whether the render collection points. </summary>
		/// <value>	True to render collection points, false to hide it. </value>
		public bool RenderCollectionPoints { get; set; } = true;
		
		/// <summary>	Gets or sets a value indicating whether the render scenario links. </summary>
		/// <value>	True to render scenario links, false to hide it. </value>
		public bool RenderScenarioLinks { get; set; } = true;
		
		/// <summary>	Gets or sets a value indicating whether the render road network. </summary>
		/// <value>	True to render road network, false to hide it. </value>
		public bool RenderRoadNetwork { get; set; }

		/// <summary>	Gets or sets a value indicating whether the render collections per year. </summary>
		/// <value>	True to render collections per year, false to hide it. </value>
		public bool RenderCollectionsPerYear { get; set; }
		
		/// <summary>	Gets or sets a value indicating whether the render bins. </summary>
		/// <value>	True to render bins, false to hide it. </value>
		public bool RenderBins { get; set; }

		/// <summary>	Gets or sets a value indicating whether the render cluster names. </summary>
		/// <value>	True to render cluster names, false to hide it. </value>
		public bool RenderClusterNames { get; set; }

		/// <summary>	Gets or sets a value indicating whether the render street names. </summary>
		/// <value>	True to render street names, false to hide it. </value>
		public bool RenderStreetNames { get; set; }

		/// <summary>	Gets or sets a value indicating whether the render all clusters in one colour. </summary>
		/// <value>	True to render all clusters in one colour, false to not. </value>
		public bool RenderAllClustersInOneColor { get; set; }
		
		/// <summary>	Gets or sets a value indicating whether the render all assigned cluster colors. </summary>
		/// <value>	True to render all assigned cluster colors, false to not. </value>
		public bool RenderAllAssignedClusterColors { get; set; } = Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderAllAssignedClusterColors;

		/// <summary>	Gets or sets a value indicating whether the render assigned collection points only. </summary>
		/// <value>	True to render assigned collection points only, false to not. </value>
		public bool RenderAssignedCollectionPointsOnly { get; set; }

		/// <summary>	Gets or sets a value indicating whether the render collection point type icons. </summary>
		/// <value>	True to render collection point type icons, false to not. </value>
		public bool RenderCollectionPointTypeIcons { get; set; } = Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderCollectionPointTypeIcons;

		/// <summary>	Gets or sets the rendered collection point types. </summary>
		/// <value>	The rendered collection point types. </value>
		public List<CollectionPointType> RenderedCollectionPointTypes { get; set; } = new List<CollectionPointType>();

		/// <summary>	Gets or sets a value indicating whether the render only collection points with matching arc category. </summary>
		/// <value>	True if render only collection points with matching arc category, false if not. </value>
		public bool RenderOnlyCollectionPointsWithMatchingArcCategory { get; set; }

		/// <summary>	Gets or sets the cluster assignment mode handler. </summary>
		/// <value>	The cluster assignment mode handler. </value>
		private ClusterAssignmentModeRequestedEventHandler ClusterAssignmentModeHandler = new ClusterAssignmentModeRequestedEventHandler((message, assignedClusters) =>
		{
			// The dialog is modal. Its assignment mode, the clusters to keep and the remember flag
			// are read only after it closes.
			var window = new ClusterAssignmentModeXUI(message,assignedClusters);
			window.ShowDialog();
			return new Tuple<ClusterAssignmentMode, IReadOnlyCollection<Cluster>,bool>(window.AssignmentMode, window.ClustersToKeep, window.RememberAssignmentMode);
		});
		
		/// <summary>	Initializes a new instance of the ClusteringManagerXUI class. </summary>
		public ClusteringManagerXUI()
		{
			InitializeComponent();

			// These menus are looked up from the control's resources after InitializeComponent,
			// which loads them. Before that call the lookups would find nothing.
			importMenu = Resources["importMenu"] as ContextMenu;
			clusterMergeMenu = Resources["clusterMergeMenu"] as ContextMenu;

			clusterRenderingMenu = buttonRenderOptions.ContextMenu;
			// The rendering menu binds to this control's Render properties, so its DataContext
			// must be this control.
			clusterRenderingMenu.DataContext = this;

			// The background optimisation checkbox is found by name and starts from the configured
			// default. Every entry in the menu is cast to Control, so each entry must be a
			// control.
			foreach (var entry in buttonSpecialFunctions.ContextMenu.Items)
            {
				var menuItem = (Control)entry;
				if (menuItem.Name == "menuItemOptimizeClustersInBackground")
				{
					((CheckBox)menuItem).IsChecked = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOptimizeRoutes;	
				}
            }
		}

		/// <summary>	Gets context menu for merging clusters. </summary>
		private ContextMenu clusterMergeMenu = null;

		/// <summary>	The cluster rendering menu. </summary>
		private ContextMenu clusterRenderingMenu = null;

		/// <summary>	Check for optimizations. </summary>
		private Timer optimizationWatchdog = null;
		
		/// <summary>	Query if 'state' check for optimizations. </summary>
		/// <param name="stateObject">	State of the object. </param>
		private void CheckForOptimizations(Object stateObject)
		{
			// Nothing runs until Initialize has created the controller and the controller holds a
			// clustering.
			if (controller != null && controller.Clustering != null)
			{
				// Clusters with auto-optimisation locked are never considered, whatever their age
				// or route.
				foreach (Cluster cluster in controller.Clustering.Clusters.Where(x=>!x.AutoOptimizationLocked))
				{
					// A cluster qualifies for background optimisation when it has no route yet, or
					// when its last change is at least the configured number of minutes old. With
					// an interval of 10 and a change made 12 minutes ago, the difference of 12
					// minutes passes the test.
					if ((DateTime.Now - cluster.LastModification >= TimeSpan.FromMinutes(PrisatraLibraryConfiguration.Instance.Clustering.DefaultOptimizeRoutesInterval)) || cluster.Route == null)
					{
						// Clusters whose route is already being optimised are skipped, so a later
						// run does not start a second optimisation of the same cluster.
						if (cluster.RouteStatus != ClusterRouteStatus.Optimizing)
						{
							// Each qualifying cluster gets its own background thread, so a long
							// optimisation does not hold up the other clusters or the calling
							// thread.
							new Thread(() =>
							{
								try
								{
									// Any exception from the optimisation is caught here and marks
									// the cluster's route status as failed. The thread then goes
									// on to the analysis step.
									controller.Optimize(cluster, null, null);
								}
								catch (Exception)
								{
									cluster.RouteStatus = ClusterRouteStatus.Failed;
								}

								// The analysis has its own try block, so an error in it is logged
								// and does not affect the route status set above.
								try
								{
									AnalyseWithSimulation(cluster);
								}
								catch (Exception ex)
								{
									this.GetLogger().Error(ex);
								}
							}).Start();
						}

					}
				}
			}
		}

		/// <summary>	Map host. </summary>
		private IMapHost mapHost = null;

		/// <summary>	Controller. </summary>
		private ClusteringController controller = null;

		/// <summary>	Number of open coverage windows. </summary>
		private int openCoverageWindows;

		/// <summary>	Initializes this ClusteringManagerXUI. </summary>
		/// <param name="mapHost">	The map host. </param>
		public void Initialize(IMapHost mapHost)
		{
			// Initialize only does work on its first call. Later calls return without changes, so
			// layer and configuration handlers are never subscribed twice.
			if (controller == null)
			{
				controller = new ClusteringController(Impl.Instance.Resources,this.Dispatcher);
				// The Updated handler is attached before the layers are loaded below, so updates
				// raised during loading reach the map and the detail view.
				controller.Updated += controller_Updated;
				clusterUI.Controller = controller;

				Impl.Instance.Resources.GetILayer<Scenario>().ItemsChanged += ScenarioLayer_ItemsChanged;
				Impl.Instance.Resources.GetILayer<Tours.Tour>().ItemsChanged += TourLayer_ItemsChanged;
				Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged += CollectionPointTypeLayer_ItemsChanged;
				Impl.Instance.Resources.GetILayer<Vehicles.Vehicle>().ItemsChanged += VehicleLayer_ItemsChanged;
				Impl.Instance.Resources.GetILayer<Vehicles.Vehicle>().ItemPropertyChanged += VehicleLayer_ItemPropertyChanged;

				// The map host is stored only on the first call. Later calls to Initialize leave
				// it unchanged.
				this.mapHost = mapHost;

				// The change handlers are called by hand once here to fill the scenario, tour and
				// vehicle lists. Their layers may raise no change event before the screen is first
				// shown.
				ScenarioLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<Scenario>());
				TourLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<Tours.Tour>());
				VehicleLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<Vehicles.Vehicle>());
				cmbRenderCollectionPointTypes.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>(null);
				// All collection point types start checked, so every type is rendered until the
				// user narrows the choice.
				cmbRenderCollectionPointTypes.SetAllItems(true);

				clusterUI.Initialize();

				// Permissions are applied after clusterUI has been initialised, because ApplyUac
				// also forwards to clusterUI.
				ApplyUac();

				PrisatraLibraryConfiguration.Instance.Clustering.PropertyChanged += clusteringConfiguration_PropertyChanged;
				// The columns are set once here. The configuration handler keeps them in step
				// afterwards.
				UpdateColumnVisibility();
			}
		}

		/// <summary>	Updates the column visibility. </summary>
		private void UpdateColumnVisibility()
		{
			columnParentCluster.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowParentClusterColumn);
			columnGroup.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowGroupColumn);
			columnBins.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowBinsColumn);
			columnTwoWheelBins.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowTwoWheelBinsColumn);
			columnFourWheelBins.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowFourWheelBinsColumn);
			columnNrOfDumps.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowNrOfDumpsColumn);
			columnNrOfTrips.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowNrOfTripsColumn);
			columnWeight.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowWeightColumn);
			columnPlannedWeight.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowPlannedWeightColumn);
			columnDuration.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowDurationColumn);
			columnIsVehicleDrivingTimeExceeded.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowDurationExceededColumn);
			columnTotalWorkload.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowWorkloadColumns);
			// The total and normalised workload columns share one setting and are always shown or
			// hidden together.
			columnNormalizedWorkload.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowWorkloadColumns);
			columnComment.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowCommentColumn);
			columnFraction.SetVisibility(PrisatraLibraryConfiguration.Instance.Clustering.ShowFractionColumn);
		}


		/// <summary>	Clustering configuration property changed. </summary>
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Property changed event information. </param>
		private void clusteringConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any configuration property change refreshes all columns, whichever property raised
			// it.
			UpdateColumnVisibility();
		}

		/// <summary>	Vehicle layer item property changed. </summary>
		/// <param name="o">		  	The Layer object. </param>
		/// <param name="propertyName">	Name of the property. </param>
		private void VehicleLayer_ItemPropertyChanged(LayerObject o, string propertyName)
		{
			// Layer events may arrive on a non-UI thread. Invoke runs the list reload on the
			// control's dispatcher.
			this.Dispatcher.Invoke(() =>
			{
				// Only changes to these three vehicle properties affect the vehicle list, so other
				// property changes cause no reload.
				if (propertyName == "IsArchived" || propertyName == "Plate" || propertyName == "Name")
				{
					LoadVehicles();
				}
			});
		}

		/// <summary>	Handles item set changed of vehicle layers. </summary>
		private void VehicleLayer_ItemsChanged(ILayer sender)
		{
			this.Dispatcher.Invoke(() =>
			{
				LoadVehicles();
			});
		}

		/// <summary>	Loads the vehicles. </summary>
		private void LoadVehicles()
		{
			// Archived vehicles are hidden from the list unless a cluster shown in the list still
			// uses them. This keeps the current value of such a cluster selectable.
			cmbVehicle.ItemsSource = Impl.Instance.Resources.GetAll<Vehicles.Vehicle>(null).Where(x => !x.IsArchived || listClusters.Items.OfType<Cluster>().Any(c => c.Vehicle == x)).ToList();
		}

		/// <summary>	Collection point type layer item set changed. </summary>
		private void CollectionPointTypeLayer_ItemsChanged(ILayer sender)
		{
			this.Dispatcher.Invoke(() =>
			{
				// The checked types are saved before the items source is replaced, then checked
				// again on the new list. Without this, replacing the source would reset the user's
				// selection.
				var checkedItems = cmbRenderCollectionPointTypes.GetCheckedItems<CollectionPointType>();
				cmbRenderCollectionPointTypes.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>(null);
				cmbRenderCollectionPointTypes.SetItemsChecked(checkedItems, true);
			});
		}

		/// <summary>	Tour layer item set changed. </summary>
		private void TourLayer_ItemsChanged(ILayer sender)
		{
			this.Dispatcher.Invoke(() =>
			{
				LoadTours();
			});
		}

		/// <summary>	Loads the tours. </summary>
		private void LoadTours()
		{
			// Archived or deleted tours are offered only when a listed cluster still refers to
			// them. The && binds tighter than ||, so an active tour is always shown.
			cmbTour.ItemsSource = Impl.Instance.Resources.GetAll<Tours.Tour>(null).Where(t => !t.IsArchived && !t.IsDeleted || listClusters.Items.OfType<Cluster>().Any(c => c.Tour == t)).ToList();
		}

		/// <summary>	Scenario layer item set changed. </summary>
		private void ScenarioLayer_ItemsChanged(ILayer sender)
		{
			this.Dispatcher.Invoke(() =>
			{
				// The scenario list includes an empty entry, so a cluster can be left without a
				// scenario.
				cmbScenario.ItemsSource = Impl.Instance.Resources.GetAllNamesWithEmpty<Scenario>(true);
				// Refresh makes the combo box re-read its items even when the same collection
				// instance is returned.
				cmbScenario.Items.Refresh();
			});
		}

		/// <summary>	Applies the user access control. </summary>
		private void ApplyUac()
		{
			ContextMenu clusterContextMenu = Resources["clusterContextMenu"] as ContextMenu;
			ContextMenu clusterRouteContextMenu = Resources["clusterRouteContextMenu"] as ContextMenu;

			buttonNew.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Create"));
			buttonDeleteClusters.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Delete"));
			buttonSave.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonImport.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Import"));
			buttonExport.SetVisibility(Impl.Instance.IsUacAllowed("clustering.export"));
			buttonMergeClusters.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Merge"));
			buttonCalculateRoutes.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Optimization"));
			buttonSyncWithCollectionPointManagement.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonCoverage.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonRulesFunctions.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonSetDefaultFraction.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonEditCluster.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonRegionTool.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			effectiveDatePicker.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonSpecialFunctions.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			buttonAnalyse.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Analysis"));

			clusterContextMenu.SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Change"));
			// Creating a route needs both the clustering change right and the arc route create
			// right. The menu items below likewise combine the rights of each area they touch.
			clusterRouteContextMenu.SetVisibility("menuItemNewRoute", Impl.Instance.IsUacAllowed("Clustering.Change") && Impl.Instance.IsUacAllowed("ArcRoutes.Create"));
			clusterRouteContextMenu.SetVisibility("menuItemRouteReconstruction", Impl.Instance.IsUacAllowed("Clustering.Change") && Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
			clusterRouteContextMenu.SetVisibility("menuItemCreatePointRoute", Impl.Instance.IsUacAllowed("PointRoutes.PointRoutesFromArcRoutes"));
			clusterRouteContextMenu.SetVisibility("menuItemRouteAssign", Impl.Instance.IsUacAllowed("ArcRoutes.Change") && Impl.Instance.IsUacAllowed("Clustering.Change"));
			clusterRouteContextMenu.SetVisibility("menuItemRouteCopyTo", Impl.Instance.IsUacAllowed("ArcRoutes.Change") && Impl.Instance.IsUacAllowed("Clustering.Change"));
			clusterRouteContextMenu.SetVisibility("menuItemCompareRouteTourSequences", Impl.Instance.IsUacAllowed("Toursequences.access"));
			clusterRouteContextMenu.SetVisibility("menuItemArcRouteExport", Impl.Instance.IsUacAllowed("clustering.export"));

			buttonCollectionPointActions.ContextMenu.SetVisibility("menuItemSearchCollectionPoint", Impl.Instance.IsUacAllowed("collectionpoints.access"));
			buttonCollectionPointActions.ContextMenu.SetVisibility("menuItemIntelligentCollectionPointTool", Impl.Instance.IsUacAllowed("collectionpoints.create") && Impl.Instance.IsUacAllowed("clustering.change"));
			buttonCollectionPointActions.ContextMenu.SetVisibility("menuItemSelectAndEditCollectionPoints", Impl.Instance.IsUacAllowed("collectionpoints.access"));
			buttonCollectionPointActions.ContextMenu.SetVisibility("menuItemMoveCollectionPoints", Impl.Instance.IsUacAllowed("collectionpoints.change"));
			buttonCollectionPointActions.ContextMenu.SetVisibility("menuItemChangePickupPoints", Impl.Instance.IsUacAllowed("collectionpoints.change") && Impl.Instance.IsUacAllowed("scenarios.change"));
			buttonExport.ContextMenu.SetVisibility("menuItemExportRoutesForPrisatraTouch", Impl.Instance.IsUacAllowed("pointroutes.pointroutesfromarcroutes"));

			(LogicalTreeHelper.FindLogicalNode(buttonSpecialFunctions.ContextMenu, "menuItemGenerateClusters") as MenuItem).SetVisibility(Impl.Instance.IsUacAllowed("Clustering.Create") && Impl.Instance.IsUacAllowed("Clustering.Change"));

			// Without the change right, the tour and vehicle pickers and the group, sequence and
			// comment columns stay visible but become read-only.
			cmbTour.SetReadOnly(!Impl.Instance.IsUacAllowed("clustering.change"));
			cmbVehicle.SetReadOnly(!Impl.Instance.IsUacAllowed("clustering.change"));

			columnGroup.SetReadOnly(!Impl.Instance.IsUacAllowed("clustering.change"));
			columnSequence.SetReadOnly(!Impl.Instance.IsUacAllowed("clustering.change"));
			columnComment.SetReadOnly(!Impl.Instance.IsUacAllowed("clustering.change"));

			clusterUI.ApplyUac();
		}

		/// <summary>	Controller updated. </summary>
		private void controller_Updated(object sender, Cluster cluster)
		{
			// A null cluster is ignored. A non-null one is redrawn on the map, and the detail view
			// refreshes only when it shows that same cluster.
			if (cluster != null)
			{
				Impl.Instance.RenderingService.UpdateLayerItem(cluster, true);

				if (clusterUI.Cluster == cluster)
				{
					clusterUI.Refresh();
				}
			}
		}
	}
}
