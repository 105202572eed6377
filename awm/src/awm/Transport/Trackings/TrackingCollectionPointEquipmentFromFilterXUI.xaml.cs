/*
 * Lets the user select stored collection points by fraction, tour, group name and drawn or chosen
 * region, and assigns them to the given tracking in place. Each filter change calls
 * UpdateFilteredCollectionPoints, which rebuilds the selection and highlights it on the map
 * through IsActive. Choosing a fraction first narrows the tour list. Executing hands the selection
 * to ApplyCollectionPoints, and closing the window removes the highlights, the region and the map
 * tool.
 */
namespace zalnetec.awm.Transport.Trackings
{
	using zalnetec.awm.Configuration;
	using zalnetec.awm.Geographic.Regions;
	using zalnetec.awm.Maps;
	using zalnetec.awm.Planning.Tours;
	using zalnetec.awm.Waste;
	using zalnetec.awm.Waste.CollectionPoints;
	using Zalnetec.Library.Extensions;
	using Zalnetec.Library.Logging;
	using Zalnetec.Library.Visuals;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	public partial class TrackingCollectionPointEquipmentFromFilterXUI : Window
	{
		private readonly Tracking tracking;
		private readonly IMapHost mapHost;
		private GeographicRegion filterRegion;
		private IEnumerable<CollectionPoint> filteredPoints;

		/// <summary>
		/// UpdateTourList runs before the first filtering so that the tour combo is filled. Speeds
		/// are computed once here because ApplyCollectionPoints picks waypoints by Speed.
		/// </summary>
		public TrackingCollectionPointEquipmentFromFilterXUI(Tracking tracking, IMapHost mapHost)
		{
			InitializeComponent();

			cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();
			cmbFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();

			this.tracking = tracking;
			this.mapHost = mapHost;

			filteredPoints = new List<CollectionPoint>();

			UpdateTourList();
			UpdateFilteredCollectionPoints();
			SetTrackingWayPointSpeeds();
		}

		/// <summary>
		/// Refreshes the selection first, so a group name typed without leaving the text box still
		/// applies. ApplyCollectionPoints is called directly on the original tracking, so only
		/// distance, the new-waypoint switch and speed matter here.
		/// </summary>
		private void buttonExecute_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				UpdateFilteredCollectionPoints();
				TrackingCollectionPointEquipment equipment = new TrackingCollectionPointEquipment(Impl.Instance.Resources);
				// The cast truncates the parsed value, e.g. 12.7 becomes 12.
				equipment.MaxDistanceToTracking = (int)txtMaxDistance.Text.ToDouble();
				equipment.AllowGenerateNewWaypoints = cbAllowNewWaypoints.IsChecked == true;
				equipment.MaxSpeed = txtMaxSpeed.Text.ToDouble();
				List<CollectionPoint> points = filteredPoints.ToList();
				IReadOnlyCollection<zalnetec.awm.Geographic.Notes.Note> problems = equipment.ApplyCollectionPoints(tracking, points);

				string resultText = String.Format("{0} Sammelstellen wurden gefiltert.\r\n", points.Count);
				if (problems.Count > 0)
				{
					resultText += String.Format("Davon konnten {0} aufgrund Ihrer Distanz zur Aufzeichnung nicht zugeordnet werden.", problems.Count);
				}
				else
				{
					resultText += "Alle Sammelstellen konnten in der Aufzeichnung zugeordnet werden!";
				}
				MessageBox.Show(resultText);

				this.DoClose();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ausführen der Zuordnung", ex);
			}
		}

		/// <summary>
		/// Only non-archived tours are listed. When a fraction is selected, only tours that carry
		/// it as first or second fraction are listed.
		/// </summary>
		private void UpdateTourList()
		{
			try
			{
				Fraction filterFraction = cmbFraction.SelectedItem as Fraction;
				if (filterFraction != null)
				{
					cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => t.IsArchived == false && (t.FirstFraction == filterFraction || t.SecondFraction == filterFraction));
				}
				else
				{
					cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => t.IsArchived == false);
				}
			}
			catch (Exception ex)
			{ExceptionXUI.Show("Fehler beim Aktualisieren der Tourenliste", ex);
			}
		}

		/// <summary>
		/// All active filters combine, so a point must pass every one. Errors are logged rather
		/// than shown.
		/// </summary>
		private void UpdateFilteredCollectionPoints()
		{
			try
			{
				string groupName = txtGroupFilter.Text;
				Fraction filterFraction = cmbFraction.SelectedItem as Fraction;
				Tour filterTour = cmbTour.SelectedItem as Tour;


				// The fraction filter applies only when a fraction is selected. With the empty
				// entry selected, no fraction filter is applied.
				IEnumerable<CollectionPoint> points = Impl.Instance.Resources.GetAll<CollectionPoint>();
				if (filterFraction != null)
				{
					points = points.Where(cp => cp.Vats.Any(v => v.Fraction == filterFraction));
				}
				if (cbFilterGroup.IsChecked == true)
				{
					// Compares for an exact match with the typed text.
					points = points.Where(cp => cp.Group == groupName);
				}
				if (filterRegion != null)
				{
					points = points.Where(cp => filterRegion.Contains(cp.Position));
				}
				if (filterTour != null)
				{
					points = points.Where(cp => cp.TourList.Contains(filterTour));
				}

				// The old selection is deactivated before it is replaced, so the map only
				// highlights the current result. The query is evaluated once and the result is
				// kept.
				filteredPoints.ForEach(cp => cp.IsActive = false);
				filteredPoints = points.ToList();
				filteredPoints.ForEach(cp => cp.IsActive = true);
			}
			catch (Exception ex)
			{
				this.GetLogger().Error(ex);
			}
		}

		/// <summary>
		/// Each waypoint gets the speed from its predecessor to itself, and the first waypoint
		/// keeps its speed. With three waypoints, [1] gets the speed from [0] to [1] and [2] from
		/// [1] to [2]. Fewer than two waypoints change nothing.
		/// </summary>
		private void SetTrackingWayPointSpeeds()
		{
			for (int i = 0; i < tracking.Count - 1; i++)
			{
				double speed = TrackingWaypoint.GetSpeed(tracking[i], tracking[i + 1]);
				tracking[i + 1].Speed = speed;
			}
		}

		/// <summary>
		/// After confirmation, every waypoint flagged as a collection point goes back to WEGPUNKT
		/// and loses its collection events.
		/// </summary>
		private void buttonClear_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				if (MessageBox.Show(
					"Alle Sammelmarkierungen und Behälterleerungen werden aus der Aufzeichnung entfernt.\r\nWollen Sie fortfahren?",
					"Fortfahren",
					MessageBoxButton.YesNo,
					MessageBoxImage.Question
					) == MessageBoxResult.Yes)
				{
					foreach (TrackingWaypoint point in tracking)
					{
						if (point.IsCollectionPoint == true)
						{
							point.Type = PointBaseType.WEGPUNKT;
							point.CollectionEvents.Clear();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Bereinigen der Aufzeichnung", ex);
			}
		}

		/// <summary>
		/// The new empty region becomes the filter region at once. The tool draws into it, and
		/// tool_Finished takes over the drawn result.
		/// </summary>
		private void buttonDrawRegion_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				GeographicRegion region = new GeographicRegion();
				UpdateRegion(region);

				zalnetec.awm.ArcGis.MapTools.Geographic.Regions.EditRegionToolArcGis tool =
					new zalnetec.awm.ArcGis.MapTools.Geographic.Regions.EditRegionToolArcGis(
					"Region erstellen",
					Impl.Instance.RenderingService,
					PrisatraLibraryConfiguration.Instance.Search.ClickRadius, region) { 
					IsDrawEnabled = true
				};
				tool.Finished += tool_Finished;
				mapHost.ActivateMapTool(tool, this);
				UpdateFilteredCollectionPoints();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Region zeichnen'", ex);
			}
		}

		void tool_Finished(object sender, object data)
		{
			try
			{
				// Clearing the combo first lets its handler, which also writes filterRegion, run
				// before the drawn region is set.
				cmbRegion.SelectedItem = null;
				UpdateRegion(data as GeographicRegion);
				UpdateFilteredCollectionPoints();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void cmbFraction_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				UpdateTourList();
				UpdateFilteredCollectionPoints();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void cmbRegion_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				this.filterRegion = cmbRegion.SelectedItem as GeographicRegion;
				UpdateFilteredCollectionPoints();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void txtGroupFilter_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			UpdateFilteredCollectionPoints();
		}

		private void cmbTour_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			UpdateFilteredCollectionPoints();
		}

		private void cbFilterGroup_Click(object sender, RoutedEventArgs e)
		{
			UpdateFilteredCollectionPoints();
		}

		/// <summary>
		/// Deactivates the old region and redraws it through the rendering service, while the new
		/// region is only flagged active. Passing null clears the filter.
		/// </summary>
		private void UpdateRegion(GeographicRegion newRegion)
		{
			if (filterRegion != null)
			{
				filterRegion.IsActive = false;
				Impl.Instance.RenderingService.UpdateLayerItem(filterRegion, true);
			}
			filterRegion = newRegion;
			if (filterRegion != null)
			{
				filterRegion.IsActive = true;
			}
		}

		/// <summary>
		/// Removes the selection and region highlights and releases the map tool bound to this
		/// window. Failures are only logged.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			try
			{
				filteredPoints.ForEach(cp => cp.IsActive = false);
				UpdateRegion(null);
				mapHost.DeactivateMapTool(this);
			}
			catch (Exception ex)
			{
				this.GetLogger().Error(ex);
			}
		}
	}
}
