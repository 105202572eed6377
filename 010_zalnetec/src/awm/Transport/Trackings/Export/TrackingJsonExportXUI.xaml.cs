using System;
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
				// The nullable result keeps the comparison below; only OK continues the export.
				bool? dialogResult = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
				if (true == dialogResult)
				{
					string folder = dialog.SelectedPath;
					TrackingJsonSerializer serializer = new TrackingJsonSerializer();
					// An unset picker gives DateTime.MinValue, which leaves that end of the range
					// open.
					DateTime from = dpFrom.SelectedDate.GetValueOrDefault();
					DateTime until = dpUntil.SelectedDate.GetValueOrDefault();

					WaitXUI waitUI = WaitXUI.Create("Daten werden exportiert", this);
					waitUI.Show();

					// Loading and writing run on a separate thread, and the wait window closes
					// only after the last file is written.
					Thread thread = new Thread(() =>
					{
						var resources = Impl.Instance.Resources;
						var trackings = resources.GetTrackingLoadItems()
							.Where(x => x.RecordedDate >= from && x.RecordedDate <= until)
							.ToList();

						for (int n = 0; n < trackings.Count; n++)
						{
							// Only the light load items are filtered by date; each full tracking
							// is fetched one at a time.
							Tracking item = resources.Get<Tracking>(trackings[n].Id);
							statusbar.DisplayMessage(item.Name, false);

							string filename = System.IO.Path.Combine(folder, item.Name.ToValidFilename("") + ".json");
							serializer.Write(filename, item);

							// Progress is reported before n is incremented, so the loop ends at
							// Count-1 of Count; the final message sets 100.
							statusbar.DisplayProgress(n, trackings.Count);
						}
						statusbar.DisplayMessageAndProgress("Export abgeschlossen", 100);

						waitUI.DoClose();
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
