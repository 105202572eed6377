/*
 * Builds a new tracking from an ordered list of existing ones. The left list shows every tracking
 * from the resource manager. The user copies entries into listMerged, where they can be reordered
 * or removed, and the same tracking may appear more than once. Execute checks the list, asks for a
 * name, and copies vehicle and recording data from the first entry. It then deep-copies the
 * waypoints of each entry in order and can shift their timestamps so each tracking continues where
 * the previous one ended. The result is added to the resource manager, and the source trackings
 * are not changed.
 */
using zalnetec.awm.Visuals;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.Trackings
{
	/// <summary>
	/// Interaction logic for TrackingMergeXUI.xaml
	/// </summary>
	public partial class TrackingMergeXUI : Window
	{
		private ResourceManager resources;

		public TrackingMergeXUI(ResourceManager resources)
		{
			InitializeComponent();

			this.resources = resources;

			this.listTrackings.ItemsSource = resources.GetAll<Tracking>();
		}

		private void buttonExecute_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// An empty list or a single entry is rejected.
				if (listMerged.Items.Count <= 1)
				{
					throw new UserErrorException("Sie müssen mindestens zwei Aufzeichnungen in die Zusammenstellung übernehmen!");
				}

				bool hasDifferentTrackings = false;
				// Compares each entry with the one before it and stops at the first difference.
				// For example, with A, A, B it checks A for waypoints twice, sees A differs from B
				// and stops.
				for (int i = 1; i < listMerged.Items.Count; i++)
				{
					if ((listMerged.Items[i - 1] as Tracking).Count == 0)
					{
						Tracking tracking = listMerged.Items[i - 1] as Tracking;
						throw new UserErrorException($"Die Aufzeichnung '{tracking.Name}' enthälte keine Wegpunkte! Das Verbinden von Aufzeichnungen ohne Wegpunkte ist nicht möglich!");
					}
					// Equals is what flags repeated entries of the same tracking as not different.
					if (!listMerged.Items[i - 1].Equals(listMerged.Items[i]))
					{
						hasDifferentTrackings = true;
						break;
					}
				}

				if (!hasDifferentTrackings)
				{
					throw new UserErrorException("Sie müssen mindestens zwei unterschiedliche Aufzeichnungen in die Zusammenstellung übernehmen!");
				}

				var requestName = new Visuals.SimpleTextInputXUI("Name der neuen Aufzeichnung", false);
				// ShowDialog returns true only when the name dialog is confirmed; otherwise
				// nothing is built.
				if (requestName.ShowDialog().Value)
				{
					List<Tracking> trackings = new List<Tracking>();
					foreach (Tracking data in listMerged.Items)
					{
						trackings.Add(data);
					}

					Tracking result = new Tracking();
					result.Vehicle = trackings.First().Vehicle;
					result.Recorded = trackings.First().Recorded;
					result.Name = requestName.Value;

					foreach (TrackingWaypoint waypoint in trackings.First())
					{
						// Deep copies keep the result from sharing waypoint objects with the
						// source trackings.
						result.Add((waypoint.CreateDeepCopy() as TrackingWaypoint));
					}
					// The first tracking is already copied, so the loop below handles only the
					// rest.
					trackings.RemoveAt(0);

					bool adaptTimestamps = cbAdaptTimestamps.IsChecked.Value;

					foreach (Tracking data in trackings)
					{
						List<TrackingWaypoint> list = new List<TrackingWaypoint>();
						// Measured against the result's current last point, which includes
						// trackings appended so far. For example, if the result ends at 10:00 and
						// this one starts at 08:00, the offset is +2h and its first waypoint
						// becomes 10:00.
						var tickOffset = result.Last().Time.Ticks - data.First().Time.Ticks;

						foreach (TrackingWaypoint waypoint in data)
						{
							TrackingWaypoint item = (waypoint.CreateDeepCopy() as TrackingWaypoint);
							if (adaptTimestamps)
							{
								item.Time = item.Time.Add(new TimeSpan(tickOffset));
							}
							list.Add(item);
						}

						// The cast selects the Add overload that takes a collection, so the copied
						// list is added in one call.
						result.Add((IReadOnlyCollection<TrackingWaypoint>)list);
					}

					resources.Add<Tracking>(result);
					this.Close();
				}

			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verbinden der Aufzeichnungen", ex);
			}
		}

		private void buttonMoveUp_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				object obj = listMerged.SelectedItem;
				int index = listMerged.SelectedIndex;

				// Index 0 can't move up, and -1 (no selection) does nothing.
				if (index > 0)
				{
					listMerged.Items.RemoveAt(index);
					listMerged.Items.Insert(index - 1, obj);
					// Reselecting keeps the moved entry selected, so repeated clicks keep moving
					// it.
					listMerged.SelectedItem = obj;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verschieben des Elements", ex);
			}
		}

		private void buttonMoveDown_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				object obj = listMerged.SelectedItem;
				int index = listMerged.SelectedIndex;

				if (index < listMerged.Items.Count - 1)
				{
					listMerged.Items.RemoveAt(index);
					listMerged.Items.Insert(index + 1, obj);
					listMerged.SelectedItem = obj;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verschieben des Elements", ex);
			}
		}

		private void buttonAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (listTrackings.SelectedItem != null)
				{
					// No duplicate check here; the execute handler checks for at least two
					// different trackings.
					listMerged.Items.Add(listTrackings.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Hinzufügen der Aufzeichnung", ex);
			}
		}

		private void buttonRemove_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (listMerged.SelectedItem != null)
				{
					listMerged.Items.Remove(listMerged.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen des Eintrags", ex);
			}
		}
	}
}
