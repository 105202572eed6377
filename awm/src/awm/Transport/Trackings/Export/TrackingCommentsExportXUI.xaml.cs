/*
 * Builds a window that gathers waypoint comments and groups them by identical text, then either
 * exports the checked groups to an XLSX file or turns them into notes. Comments come from the
 * commented waypoints of the tracking passed to the constructor, or, when that is null, from
 * exporter.Get filtered by fraction and date range. commentGroups is refilled on each load and
 * bound to listComments. The export and convert handlers read their selection back from
 * listComments.ItemsSource, so a load has to run before either of them.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Transport.Trackings.Serialization;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.Trackings.Export
{
	/// <summary>
	/// One entry per distinct comment text, where Comments holds every matching comment and Count
	/// mirrors Comments.Count; groups built by buttonLoad_MouseUp start with IsSelected true.
	/// </summary>
	public class SelectableCommentGroup
	{
		public string Comment { get; set; }
		/// <summary>
		/// Filled by buttonLoad_MouseUp with the same text as Comment.
		/// </summary>
		public string CommentTranslation { get; set; }
		public bool IsSelected { get; set; }
		public int Count { get; set; }

		public List<TrackingComment> Comments { get; set; }
	}

	public partial class TrackingCommentsExportXUI : Window
	{
		private Tracking selectedTracking;
		/// <summary>
		/// The same list instance is cleared and refilled on every load, and it is the object that
		/// GetCommentsBySelectedGroups casts ItemsSource back to.
		/// </summary>
		List<SelectableCommentGroup> commentGroups = new List<SelectableCommentGroup>();
		TrackingCommentExporter exporter = new TrackingCommentExporter(Impl.Instance.Resources);
		
		/// <summary>
		/// selectedTracking may be null; the load handler then switches from that tracking's
		/// waypoints to the date and fraction filters.
		/// </summary>
		public TrackingCommentsExportXUI(Tracking selectedTracking)
		{
			InitializeComponent();
			this.selectedTracking = selectedTracking;
		}

		/// <summary>
		/// Concatenates the Comments of every checked group in list order, so with groups A (2
		/// comments, checked) and B (3, unchecked) it returns A's two comments; it casts
		/// ItemsSource and so needs a prior load.
		/// </summary>
		private List<TrackingComment> GetCommentsBySelectedGroups()
		{
			var selectedGroups = ((List<SelectableCommentGroup>)listComments.ItemsSource)
				.Where(x => x.IsSelected == true);
			List<TrackingComment> commentsToExport = new List<TrackingComment>();
			foreach (var item in selectedGroups)
			{
				commentsToExport.AddRange(item.Comments);
			}
			return commentsToExport;
		}

		private void SetEnabled(bool enabled)
		{
			// Routed through the Dispatcher so the controls can be toggled from any thread.
			Dispatcher.Invoke(() =>
			{
				toolbar.IsEnabled = enabled;
				dpFrom.IsEnabled = enabled;
				dpUntil.IsEnabled = enabled;
				cmbFraction.IsEnabled = enabled;
				listComments.IsEnabled = enabled;
			});
		}

		private void buttonExportFile_MouseUp(object sender, MouseButtonEventArgs e)
		{
			bool reverseGeocode = false;
			try
			{
				if (MessageBox.Show("Wollen Sie anhand der GPS-Koordinaten die nächstgelegene Adresse ermitteln lassen? Das kann einige Zeit dauern...",
					"Adressen berechnen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					// Adress-Informationen ermitteln lassen
					reverseGeocode = true;
				}

				Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
				dialog.Filter = "XLSX-Datei|*.xlsx";
				// An empty date picker yields the default DateTime, which formats into the name as
				// 0001-01-01.
				dialog.FileName = $"Kommentare aus Aufzeichnungen {dpFrom.SelectedDate.GetValueOrDefault():yyyy-MM-dd} bis {dpUntil.SelectedDate.GetValueOrDefault():yyyy-MM-dd}.xlsx";

				// Ordner und Dateiname auswählen
				if (dialog.ShowDialog().GetValueOrDefault() == true)
				{
					// The controls are re-enabled in the finally block, which also runs when the
					// dialog is cancelled or an exception is thrown.
					SetEnabled(false);
					statusbar.VerboseImplementation = exporter;
			
					// Ausgewählte Kommentare exportieren
					var commentsToExport = GetCommentsBySelectedGroups();
					// The selection is read here, before DoWait, because it touches listComments.
					busyUI.DoWait("Kommentare werden exportiert", () =>
					{
						exporter.ExportXlsx(dialog.FileName, commentsToExport, reverseGeocode);
					});
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Kommentare", ex);
			}
			finally
			{
				SetEnabled(true);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (selectedTracking != null)
				{
					// Filter deaktiveren (nur markierte Aufzeichnung)
					cmbFraction.IsEnabled = false;
					dpFrom.IsEnabled = false;
					dpUntil.IsEnabled = false;
				}
				else
				{
					// Verfügbare Artgen in Combobox laden
					cmbFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();

					// Filter-Daten initial auf heutiges Datum setzen
					dpFrom.SelectedDate = DateTime.Today;
					dpUntil.SelectedDate = DateTime.Today;
				}
			}
			catch (Exception ex)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Laden des Dialogs " + this.Title, ex);
			}
		}

		private void buttonLoad_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				commentGroups.Clear();

				// Von-Datum
				var filterFraction = (cmbFraction.SelectedItem as Fraction);
				// If dpFrom.Text does not parse as day.month.year, fromDate keeps its default
				// value and is passed to exporter.Get unchanged; a successful parse is written
				// back to the picker.
				DateTime fromDate = DateTime.MinValue;
				if (DateTime.TryParseExact(dpFrom.Text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out fromDate))
				{
					dpFrom.SelectedDate = fromDate;
				}

				// Bis-Datum
				DateTime untilDate = DateTime.MinValue;
				if (DateTime.TryParseExact(dpUntil.Text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out untilDate))
				{
					dpUntil.SelectedDate = untilDate;
				}

				// UI access inside this callback goes through Dispatcher.Invoke below, while the
				// filter values are captured from the locals above.
				busyUI.DoWait("Kommentare werden geladen", () =>
				{
					List<TrackingComment> itemsFromDB = new List<TrackingComment>();
					if (selectedTracking == null)
					{
						itemsFromDB = exporter.Get(filterFraction, fromDate, untilDate).ToList();
					}
					else
					{
						// A Tracking enumerates its waypoints, and only those flagged HasComment
						// are turned into comments.
						var commentedWaypoints = selectedTracking.Where(x => x.HasComment == true);
						foreach (var waypoint in commentedWaypoints)
						{
							itemsFromDB.Add(exporter.Generate(waypoint));
						}						
					}

					// Groupieren und als Ausgabeitem anfügen
					var distinctCommentKinds = itemsFromDB.Select(c => c.Comment).Distinct().OrderBy(x => x);
					foreach (var commentKind in distinctCommentKinds)
					{
						SelectableCommentGroup group = new SelectableCommentGroup();
						group.Comment = commentKind;
						group.Comments = itemsFromDB.Where(c => c.Comment == commentKind).ToList();
						group.CommentTranslation = commentKind;
						group.Count = group.Comments.Count;
						group.IsSelected = true;
						commentGroups.Add(group);
					}

					// Im Grid anzeigen
					this.Dispatcher.Invoke(() =>
					{
						// Clearing ItemsSource first makes the list rebind even though
						// commentGroups is the same instance as before.
						listComments.ItemsSource = null;
						listComments.ItemsSource = commentGroups;

						statusbar.DisplayMessage(string.Format("{0} Wegpunkte mit Kommentar, {1} verschiedene Arten von Kommentaren", itemsFromDB.Count, commentGroups.Count), false);
					});
				});
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Laden der Kommentare aus den Aufzeichnungen", ex);
			}
		}

		private void buttonConvertToNotes_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Prüfung auf bereits exportierte Kommentare
				bool checkIfCommentAlreadyExported = true;
				// Duplicates are looked up in the notes fetched here, before any notes are added
				// in this run.
				var notesInResources = Impl.Instance.Resources.GetAll<Geographic.Notes.Note>();

				var commentsToExport = GetCommentsBySelectedGroups();
				int exportCounter = 0;
				int exportedIgnoredCounter = 0;
				foreach (var item in commentsToExport)
				{
					string vehicleName = item.VehicleName;
					string tourName = item.TourName;

					Geographic.Notes.Note newNote = new Geographic.Notes.Note
					{
						Position = item.Position,
						Group = $"{vehicleName} {tourName}",
						Description = $"[{item.WaypointTime.ToString("dd.MM.yyyy HH:mm:ss")}] {vehicleName} {tourName}:\r\n{item.Comment}",
						WaypointId = item.WaypointId,
						TrackingId = item.TrackingId,
					};

					// Prüfung, ob diese Notiz mit identischer Position, Gruppe und Inhalt bereits exportiert wurde
					if (checkIfCommentAlreadyExported == true
						&& notesInResources.Where(n => newNote.Position.Equals(n.Position) && newNote.Group.Equals(n.Group) && newNote.Description.Equals(n.Description)).Count() > 0)
					{
						exportedIgnoredCounter++;
						continue; // bereits exportiert -> ignorieren
					}

					// Notiz noch nicht exportiert -> erstmalig exportieren
					Impl.Instance.Resources.Add(newNote);
					exportCounter++;
				}

				string exportedIgnoredText = "";
				if (exportedIgnoredCounter > 0)
				{
					exportedIgnoredText = string.Format("\r\n{0} Kommentare wurden ignoriert, weil sie bereits exportiert wurden und im Notizen-Reiter verfügbar sind.", exportedIgnoredCounter);
				}

				MessageBox.Show(string.Format("{0} Kommentare wurden extrahiert und in Notizen umgewandelt." + exportedIgnoredText, exportCounter).ToString(), "Notizen extrahiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			catch (Exception ex)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Umwandeln der Kommentare in Notizen", ex);
			}
		}
	}
}
