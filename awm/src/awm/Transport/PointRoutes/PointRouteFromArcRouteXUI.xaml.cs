/*
 * Opens a dialog that turns a cluster's arc route into a point route and stores it. The
 * constructor fills the controls from the cluster, the tour layer and the optional release
 * configuration, and creates one converter bound to the cluster. Execute copies the control values
 * onto that converter and converts. It then settles name clashes, warns if the tour already has a
 * released route, and adds the route. After that it computes markers, may thin or interpolate
 * waypoints, may release the route, then saves and closes. Validate must pass first, and the
 * window stays disabled while Execute runs.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaction logic for PointRouteFromArcRouteXUI.xaml
    /// </summary>
	public partial class PointRouteFromArcRouteXUI
	{
		private PointRouteReleaseConfiguration releaseConfiguration;
		/// <summary>
		/// Created once per dialog and bound to the cluster; Execute sets all its options again on
		/// each run, and Validate reads the cluster's route through it.
		/// </summary>
		private ArcRouteToPointRouteConverter converter;


		public PointRouteFromArcRouteXUI(Cluster cluster, ArcRoute arcRoute, PointRouteReleaseConfiguration configuration)
		{
			InitializeComponent();
			this.txtPointRouteName.Text = cluster.Name;
			this.converter = new ArcRouteToPointRouteConverter();
			this.converter.Cluster = cluster;
			// Lets the status bar show the converter's verbose output while it converts.
			this.statusbar.VerboseImplementation = this.converter;
			this.cmbTour.ItemsSource = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsDeleted);
			this.cmbTour.SelectedItem = cluster.Tour;
			// The follow-up choices are the other clusters of the same set, and a null entry at
			// index 0 lets the user choose no follow-up cluster.
			var followUpClusters = new List<Cluster>(cluster.Set.Clusters.Except(new List<Cluster> { cluster } ));
			followUpClusters.Insert(0, null);
			this.cmbFollowUpCluster.ItemsSource = followUpClusters;
			this.cmbFollowUpCluster.SelectedItem = cluster.FollowUpCluster;
			this.txtCollectionsPerYear.Text = cluster.CollectionsPerYear;
			this.dpEffectiveDate.SelectedDate = cluster.Set.EffectiveDate;
			this.listCollectionPointTypes.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
			// Pre-checks each collection point type already assigned to the cluster; other types
			// stay unchecked.
			foreach (var type in cluster.CollectionPointTypes)
			{
				listCollectionPointTypes.SetItemChecked(type, true);
			}
			var scenario = cluster.Set.Scenario;
			var network = scenario.Network;
			this.cmbTurnCalculation.ItemsSource = typeof(zalnetec.awm.Transport.RoadNetworks.Turns.TurnTypeCalculation).GetDescriptions();
			// Keeps the tour combo in step with later changes to the tour layer through
			// TourLayer_ItemsChanged.
			Impl.Instance.Resources.GetILayer<zalnetec.awm.Planning.Tours.Tour>().ItemsChanged += this.TourLayer_ItemsChanged;
			this.releaseConfiguration = configuration;
			// Runs after the turn-calculation combo has its description list, so the stored value
			// can be selected in it.
			InitReleaseConfiguration();
		}

		/// <summary>
		/// Copies a saved release configuration into the controls; with a null configuration the
		/// controls keep the values they already have.
		/// </summary>
		private void InitReleaseConfiguration()
		{
			if(this.releaseConfiguration is null)
				return;
			// The combo holds enum descriptions rather than values, so the enum is mapped to its
			// description here and mapped back in Execute.
			this.cmbTurnCalculation.SelectedItem = this.releaseConfiguration
				.TurnCalculation.GetDescription();
			this.cbUseImmediateTurnInDeadEnd.IsChecked = releaseConfiguration.UseImmediateTurnInDeadEnd;
			this.cbReleasePointRoute.IsChecked = this.releaseConfiguration.ReleasePointRoute;
			this.cbConvertRoadNetworkCommentsAsPopups.IsChecked = this.releaseConfiguration.ConvertRoadNetworkCommentsAsPopups;
			this.cbConvertRoadNetworkComments.IsChecked = this.releaseConfiguration.ConvertRoadNetworkComments;
			this.cbConvertCollectionPointCommentsAsPopups.IsChecked = this.releaseConfiguration.ConvertCollectionPointCommentsAsPopups;
			this.cbConvertCollectionPointComments.IsChecked = this.releaseConfiguration.ConvertCollectionPointComments;
			this.cbConvertCollectionPointService.IsChecked = this.releaseConfiguration.ConvertCollectionPointService;
			this.cbConvertCollectionPointServiceAsPopups.IsChecked = this.releaseConfiguration.ConvertCollectionPointServiceAsPopups;
			this.cbConvertBinService.IsChecked = this.releaseConfiguration.ConvertBinService;
			this.cbConvertBinServiceAsPopups.IsChecked = this.releaseConfiguration.ConvertBinServiceAsPopups;
			this.cbDeletePathPoints.IsChecked = releaseConfiguration.DeletePathPoints;
			this.txtMinimumConnectionDistance.Text = this.releaseConfiguration.MinConnectionLength.ToString();
			this.txtPathDeviationForCompression.Text = releaseConfiguration.PathDeviationForCompression.ToString();
			this.txtMinDistanceForCompression.Text = releaseConfiguration.MinDistanceForCompression.ToString();
			this.txtMaxDistanceForCompression.Text = releaseConfiguration.MaxDistanceForCompression.ToString();
			this.cbAutoConnect.IsChecked = this.releaseConfiguration.AutoConnect;
			this.cbInterpolateWaypoints.IsChecked = this.releaseConfiguration.InterpolateWaypoints;
			this.txtMaxDistanceForInterpolation.Text = this.releaseConfiguration.MaxDistanceForInterpolation.ToString();			
		}

		private void TourLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
		{
			// Marshals the refresh onto the window's dispatcher thread, where WPF controls may be
			// touched, and replaces the tour list with the layer's current items.
			Dispatcher.Invoke(() =>
			{
				this.cmbTour.ItemsSource = sender.All(true);
			});
		}

		/// <summary>
		/// With askIfOverride true, a name clash is put to the user; with false, any existing point
		/// route of that name is deleted without asking.
		/// </summary>
		public void Execute(bool askIfOverride)
		{
			try
			{
				if(Validate())
				{
					// Disabled for the whole run; the finally block re-enables it and resets
					// progress on success, cancel or exception.
					this.IsEnabled = false;
					statusbar.DisplayMessage("Szenario wird geladen");
					statusbar.DisplayProgress(40);
					converter.UseImmediateTurnsInDeadEnds = this.cbUseImmediateTurnInDeadEnd.IsChecked.GetValueOrDefault();
					converter.TypesToInclude = listCollectionPointTypes.GetCheckedItems<CollectionPointType>();
					converter.CollectionsPerYear = RhythmHelper.GetRhythms(txtCollectionsPerYear.Text);
					// Turns the selected description back into its TurnTypeCalculation value, the
					// reverse of the mapping in InitReleaseConfiguration.
					converter.CalculateTurns = (zalnetec.awm.Transport.RoadNetworks.Turns.TurnTypeCalculation)EnumExtensions.GetEnumValueForDescription(typeof(zalnetec.awm.Transport.RoadNetworks.Turns.TurnTypeCalculation), this.cmbTurnCalculation.SelectedItem.ToString());
					// A fixed value, taken from neither the controls nor the release
					// configuration.
					converter.MinHeadingDifferenceForTurnDirection = 10D;
					converter.ConvertRoadNetworkComments = cbConvertRoadNetworkComments.IsChecked.GetValueOrDefault();
					converter.ConvertRoadNetworkCommentsAsPopups = cbConvertRoadNetworkCommentsAsPopups.IsChecked.GetValueOrDefault();
					converter.ConvertCollectionPointComments = cbConvertCollectionPointComments.IsChecked.GetValueOrDefault();
					converter.ConvertCollectionPointCommentsAsPopups = cbConvertCollectionPointCommentsAsPopups.IsChecked.GetValueOrDefault();
					converter.ConvertCollectionPointService = cbConvertCollectionPointService.IsChecked.GetValueOrDefault();
					converter.ConvertCollectionPointServiceAsPopups = cbConvertCollectionPointServiceAsPopups.IsChecked.GetValueOrDefault();
					converter.ConvertBinService = cbConvertBinService.IsChecked.GetValueOrDefault();
					converter.ConvertBinServiceAsPopups = cbConvertBinServiceAsPopups.IsChecked.GetValueOrDefault();
					converter.ReleasePointRoute = cbReleasePointRoute.IsChecked.GetValueOrDefault();
					// If no effective date is picked, the current time is used.
					converter.EffectiveDate = dpEffectiveDate.SelectedDate.GetValueOrDefault(DateTime.Now);
					converter.AutoConnect = this.cbAutoConnect.IsChecked.GetValueOrDefault();
					statusbar.DisplayMessage("Konvertiere Route");
					statusbar.DisplayProgress(80);
					var pr = converter.ConvertToPointRoute();
					pr.Tour = this.cmbTour.SelectedItem as Tour;
					pr.Name = this.txtPointRouteName.Text;
					pr.Description = this.txtChangelog.Text;
					// Repeats until the name is free. Yes deletes the existing route so the next
					// check passes. No asks for a new name, which is checked again; if that dialog
					// is cancelled, the same name is asked about again. Cancel leaves Execute
					// through the finally block.
					while (Impl.Instance.Resources.ExistsAnywhere<PointRoute>(pr.Name))
					{
						if (askIfOverride)
						{
							var result = MessageBox.Show("Eine Route mit dem Namen '" + pr.Name + 
								"' existiert bereits!" + Environment.NewLine + 
								"Wollen Sie die Route überschreiben?",
								"Route existiert bereits", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
							if (result == MessageBoxResult.Yes)
							{
								Impl.Instance.Resources.DeletePointRoute(pr.Name);
							}
							else if (result == MessageBoxResult.No)
							{
								var xui = new zalnetec.awm.Visuals.SimpleTextInputXUI($"Routennamen", false);
								if(xui.ShowDialog()==true)
								{
									pr.Name = xui.Value;
								}
							}
							else
							{
								return;
							}
						}
						else
						{
							Impl.Instance.Resources.DeletePointRoute(pr.Name);
						}
					}
					// Validate has made sure a tour is selected. A released route already on this
					// tour only causes a warning, and conversion goes on.
					var alreadyReleasedPointRoute = Impl.Instance.Resources.GetPointRouteOfTourReleased(pr.Tour.Id, true);
					if (alreadyReleasedPointRoute is not null)
					{
						MessageBox.Show($"Eine andere Route ({alreadyReleasedPointRoute.Name}) wurde bereits für die selbe Tour erstellt und freigegeben. " +
						$"Das kann zu Problemen bei der Auswahl der Routen am Bordcomputer führen. " +
						$"Bitte prüfen Sie Ihre Routenfreigaben. " +
						$"Die andere Route wurde im Hintergrund geladen und liegt im Reiter 'Routen zum Nachfahren' bereit. " +
						$"Der Vorgang wird dennoch fortgesetzt!",
						"Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					// The route is added before markers, compression and interpolation change it;
					// the Save at the end stores the changed state.
					Impl.Instance.Resources.Add(pr);
					var marker = new Marker.PointRouteMarker();
					// The minimum connection distance is parsed as a double and cut to an int, so
					// 12.7 becomes 12.
					marker.CalculateMarkers(pr, (int)this.txtMinimumConnectionDistance.Text.ToDouble());
					var compression = new PointBaseCompression();
					// Only points of type WEGPUNKT may be removed, using the heading deviation and
					// the minimum and maximum distances from the text boxes.
					if (this.cbDeletePathPoints.IsChecked.GetValueOrDefault())
						compression.DeleteByHeadingDifference(pr, new List<PointBaseType> { PointBaseType.WEGPUNKT }, this.txtPathDeviationForCompression.Text.ToDouble(), this.txtMinDistanceForCompression.Text.ToDouble(), this.txtMaxDistanceForCompression.Text.ToDouble());
					if(this.cbInterpolateWaypoints.IsChecked.GetValueOrDefault())
					{
						var helper = new PointRouteHelper();
						helper.Interpolate(pr, this.txtMaxDistanceForInterpolation.Text.ToDouble());
					}
					// Releasing the route also releases its tour if that tour is not released yet,
					// and marks the route as accepted.
					if (converter.ReleasePointRoute)
					{
						if(!pr.Tour.IsReleased)
							pr.Tour.IsReleased = true;
						pr.IsReleased = true;
						pr.EditState = EditState.Accepted;
					}
					Impl.Instance.Resources.Save(pr);
					// Reached only when every step succeeded; an exception shows the error and
					// leaves the dialog open.
					Close();
				}
			}
			catch (Exception ex)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Konvertieren der Route", ex);
			}
			finally
			{
				statusbar.DisplayProgress(0);
				this.IsEnabled = true;
			}
		}
		private void buttonExecute_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Execute(true);			
		}

		/// <summary>
		/// Checks run in this order and stop at the first failure, so the user sees only one
		/// message per attempt.
		/// </summary>
		private bool Validate()
		{
			if (string.IsNullOrEmpty(this.txtPointRouteName.Text))
			{
				System.Windows.MessageBox.Show("Bitte geben Sie einen Namen für die erzeugte Route zum Nachfahren an, bevor Sie die Konvertierung starten!",
					"Kein Name angegeben", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				return false;
			}
			// A cluster without a route has nothing to convert.
			if(converter.Cluster.Route is null)
			{
				System.Windows.MessageBox.Show("Das Abfuhrgebiet hat noch keine Route und kann daher nicht bereitgestellt werden!");
				return false; 
			}
			if (!listCollectionPointTypes.HasCheckedItems)
			{
				System.Windows.MessageBox.Show("Bitte wählen Sie mindestens einen Sammelstellentyp aus, bevor Sie die Konvertierung starten!",
								"Keine Sammelstellentypen gewählt", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				return false;
			}
			if (this.cmbTour.SelectedItem is null)
			{
				System.Windows.MessageBox.Show("Bitte wählen Sie eine Tour für die Tourzuordnung aus, bevor Sie die Konvertierung starten!",
								"Keine Tour gewählt", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				return false;
			}
			return true;
		}
	}
}
