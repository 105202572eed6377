/*
 * Compresses one or more trackings by removing waypoints, with option defaults taken from
 * configuration. Execute handles each tracking in turn and applies the enabled steps in a fixed
 * order: duplicates, near points, heading difference, then minimum time span. It then writes a log
 * entry under the current account and refreshes the tracking's map layer. Property-change
 * notifications are turned off during the edits and restored in a finally block. A bad value stops
 * the loop, so trackings already handled stay compressed, and the window stays open to show the
 * error.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Transport.Trackings
{
	/// <summary>
	/// Interaction logic for TrackingCompressionXUI.xaml
	/// </summary>
	public partial class TrackingCompressionXUI : Window
	{
		/// <summary>
		/// Kept as the caller's list; Execute iterates it in order.
		/// </summary>
		private readonly List<Tracking> trackingsToCompress;

		/// <summary>
		/// Constructor
		/// </summary>
		public TrackingCompressionXUI(List<Tracking> trackings, IMapHost mapHost)
		{
			InitializeComponent();

			trackingsToCompress = trackings;

			// A single tracking shows its name; for example, three trackings show "3
			// Aufzeichnungen ausgewählt".
			this.txtName.Content = trackings.Count == 1 ? trackings.First().Name : string.Format("{0} Aufzeichnungen ausgewählt", trackings.Count);

			this.cbDeleteClones.IsChecked = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeleteDuplicates;
			this.cbDeleteNearPoints.IsChecked = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeleteNearPoints;
			this.txtMinWaypointDistance.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeleteNearPointsDistance.ToString();

			this.cbDeletePathPoints.IsChecked = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeletePathPoints;
			this.txtPathDeviation.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionPathDeviation.ToString();
			this.txtMinDistance.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionPathMinDistance.ToString();
			this.txtMaxDistance.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionPathMaxDistance.ToString();
		}

		private void buttonCompress_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Execute();
		}

		/// <summary>
		/// Public, so it can run the compression without the button.
		/// </summary>
		public void Execute()
		{
			try
			{
				foreach (Tracking tracking in trackingsToCompress)
				{
					try
					{
						// Suppresses change notifications while many points are removed; the
						// finally block re-enables them and raises one list and Count refresh.
						tracking.IsPropertyChangedNotificationEnabled = false;
						PointBaseCompression compression = new PointBaseCompression();
						StringBuilder sbLog = new StringBuilder("Aufzeichnung komprimiert!");

						if (cbDeleteClones.IsChecked.GetValueOrDefault())
						{
							// Passing 0 as the distance is what sets this duplicate step apart
							// from the near-point step below.
							compression.DeleteNearNeighbours<TrackingWaypoint>(tracking, PointBaseType.WEGPUNKT, 0);
							sbLog.Append(" Duplikatpunkte löschen;");
						}

						if (cbDeleteNearPoints.IsChecked.GetValueOrDefault())
						{
							var minDistanceToDelete = txtMinWaypointDistance.Text.ToDouble(-1);
							// This throws a FormatException where the path checks throw
							// UserErrorException; both end in the same catch below.
							if (minDistanceToDelete <= 0) throw new FormatException("Der Wert für 'Punkte mit Abstand kleiner als (x)m löschen' ist nicht gültig");

							compression.DeleteNearNeighbours<TrackingWaypoint>(tracking, PointBaseType.WEGPUNKT, minDistanceToDelete);
							sbLog.AppendFormat(" Punkte mit Abstand kleiner {0}m löschen;", minDistanceToDelete);
						}

						if (cbDeletePathPoints.IsChecked.GetValueOrDefault())
						{
							var pathDeviation = txtPathDeviation.Text.ToDouble(-1);
							var minDistance = txtMinDistance.Text.ToDouble(-1);
							var maxDistance = txtMaxDistance.Text.ToDouble(-1);

							if (pathDeviation <= 0) throw new UserErrorException("Die Pfadabweichung muss eine positive Zahl sein");
							if (minDistance <= 0) throw new UserErrorException("Die Minimaldistanz für die Kompression mit Pfadabweichung muss eine positive Zahl sein");
							if (maxDistance <= 0) throw new UserErrorException("Die Maximaldistanz für die Kompression mit Pfadabweichung muss eine positive Zahl sein");

							// Only waypoint types in PointBaseTypes.Removables are considered for
							// removal.
							compression.DeleteByHeadingDifference<TrackingWaypoint>(tracking, PointBaseTypes.Removables, pathDeviation, minDistance, maxDistance);
							sbLog.AppendFormat(" Punkte Winkelunterschied kleiner {0}|{1}|{2} löschen", pathDeviation, minDistance, maxDistance);
						}

						if (cbTimeSpanBetweenWaypoints.IsChecked.GetValueOrDefault())
						{
							// The time-span step runs last and adds nothing to the log text.
							compression.DeleteByMinTimeSpan<TrackingWaypoint>(tracking, txtTimeSpanBetweenWaypoints.Text.ToDouble());
						}

						// One log entry per tracking, listing only the steps applied to it.
						tracking.LogMessage(Impl.Instance.Account.ToString(), sbLog.ToString());

						Impl.Instance.RenderingService.UpdateLayerItem(tracking, true);
					}
					finally
					{
						// Runs even after a failure, so a partly compressed tracking still
						// notifies views bound to it.
						tracking.IsPropertyChangedNotificationEnabled = true;
						tracking.RaiseListChangedEvent();
						tracking.OnPropertyChanged(nameof(tracking.Count));
					}
				}

				// Closes only after every tracking succeeded.
				this.Close();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Komprimieren der Aufzeichnungen", ex);
			}
		}
	}
}
