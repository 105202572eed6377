/*
 * Exports every tracking whose RecordedDate lies in the picked date range into a user-chosen
 * folder, writing one JSON file per tracking through TrackingJsonSerializer. Loading and writing
 * run on a separate thread behind a wait window. That thread updates the status bar as it goes and
 * shows errors through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Transport.Trackings.Export
{
	public partial class TrackingJsonExportXUI : Window
	{
		public TrackingJsonExportXUI()
		{
			this.InitializeComponent();
		}

		private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
				bool? dialogResult = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
				if (true == dialogResult)
				{
					string folder = dialog.SelectedPath;
					TrackingJsonSerializer serializer = new TrackingJsonSerializer();
					// An empty From picker gives the default DateTime and an empty Until picker
					// gives DateTime.MaxValue, so an open end accepts every recorded date on that
					// side.
					DateTime from = dpFrom.SelectedDate.GetValueOrDefault();
					DateTime until = dpUntil.SelectedDate ?? DateTime.MaxValue;

					WaitXUI waitUI = WaitXUI.Create("Daten werden exportiert", this);
					waitUI.Show();

					// Loading and writing run on a separate thread, and the wait window closes
					// when that work ends.
					Thread thread = new Thread(() =>
					{
						try
						{
						var resources = Impl.Instance.Resources;
						var loadItems = resources.GetTrackingLoadItems()
							.Where(x => x.RecordedDate >= from && x.RecordedDate <= until)
							.ToList();

						// Names are compared case-insensitively, so names that differ only in case
						// still get separate files.
						var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
						for (int n = 0; n < loadItems.Count; n++)
						{
							Tracking tracking = resources.Get<Tracking>(loadItems[n].Id);
							statusbar.DisplayMessage(tracking.Name, false);

							string baseName = tracking.Name.ToValidFilename("");
							string uniqueName = baseName;
							// A colliding name gets a numeric suffix starting at 2: trackings
							// named "Tour", "Tour" and "tour" become Tour.json, Tour_2.json and
							// tour_3.json, because "tour" and "tour_2" both collide
							// case-insensitively.
							for (int k = 2; !usedNames.Add(uniqueName); k++)
								uniqueName = baseName + "_" + k;
							string filename = System.IO.Path.Combine(folder, uniqueName + ".json");
							serializer.Write(filename, tracking);

							// Progress is reported with the index before it is incremented, so the
							// last tracking shows Count-1 of Count until the final 100 below.
							statusbar.DisplayProgress(n, loadItems.Count);
						}
						statusbar.DisplayMessageAndProgress("Export abgeschlossen", 100);
						}
						catch (Exception ex)
						{
							Dispatcher.Invoke(() => ExceptionXUI.Show("Fehler", ex));
						}
						finally
						{
							// Runs on success and on failure, so the wait window always closes
							// when the thread ends.
							waitUI.DoClose();
						}
					});
					thread.Start();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}
	}
}
