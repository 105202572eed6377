/*
 * Window that lists the tour sequences of one tour and lets the user renumber, export, save, end
 * or rebuild them. UpdateTourList fills the tour box using a case-insensitive name search.
 * Choosing a tour or a sorting calls UpdateCollectionPointList, which gathers the valid sequences
 * of each collection point assigned to the tour and sorts them. In sequence-number mode it also
 * attaches HandleSequenceChanged to each sequence, so editing one number renumbers the entries
 * after it. Saving writes the owning collection points, which carry the sequences.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints.Serialization;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zennetia.SyraLor;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaktionslogik für CollectionPointTourSequencesXUI.xaml
    /// </summary>
    public partial class CollectionPointTourSequencesXUI : Window
    {
        public enum TourSequenceSorting
        {
            [Description("Straße und Hausnummer")]
            StreetHousenumber,

            [Description("Toursequenznummer")]
            SequenceNumber
        }

        /// <summary>
        /// Decides both the display order and whether HandleSequenceChanged is attached. It is read
        /// only when the list is rebuilt.
        /// </summary>
        private TourSequenceSorting sorting = TourSequenceSorting.SequenceNumber;

        /// <summary>
        /// All sequences of the current tour in load order. HandleSequenceChanged sorts a copy of
        /// it.
        /// </summary>
        private List<TourSequence> sequences = new List<TourSequence>();

        /// <summary>
        /// Orders ascending by number, with 0 (no position) last; equal numbers put the newest
        /// LastChange first. For example, 3, 0, 1, 3 becomes 1, the newer 3, the older 3, 0.
        /// </summary>
        private Comparison<TourSequence> comparison = (t1, t2) =>
        {
            if (t1.Sequence == t2.Sequence)
                return t2.LastChange.CompareTo(t1.LastChange);
            if (t1.Sequence == 0)
                return 1;
            if (t2.Sequence == 0)
                return -1;
            return t1.Sequence.CompareTo(t2.Sequence);
        };

        public CollectionPointTourSequencesXUI()
        {
            InitializeComponent();
            UpdateTourList();
            cmbSorting.ItemsSource = typeof(TourSequenceSorting).GetDescriptions();
            cmbSorting.SelectedIndex = 0;

            // Each button is shown only if the user holds the named permission.
            buttonExport.SetVisibility(Impl.Instance.IsUacAllowed("toursequences.export"));
            buttonSave.SetVisibility(Impl.Instance.IsUacAllowed("toursequences.change"));
        }

        /// <summary>
        /// Walks the currently displayed items, so it must run before ItemsSource is replaced.
        /// Otherwise the old sequences would keep calling into this window.
        /// </summary>
        private void UnbindSequenceSorting()
        {
            if (listCollectionPoints.ItemsSource != null)
            {
                foreach (TourSequence ts in listCollectionPoints.ItemsSource)
                    ts.SequenceChanged -= HandleSequenceChanged;
            }
        }

        private void cmbTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try { UpdateCollectionPointList(); }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Aktualisieren der Toursequenzen", ex); }
        }

        private void txtSearchTour_SearchStart()
        {
            try { UpdateTourList(); }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Suchen in der Tourenliste", ex); }
        }

        private void UpdateTourList()
        {
            // Dispatcher.Invoke runs the body on the window's UI thread and blocks the caller
            // until it finishes.
            Dispatcher.Invoke(new Action(delegate ()
            {
                cmbTour.ItemsSource = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsArchived && !t.IsDeleted)
                    .Where(t => t.Name.ToLower().Contains(txtSearchTour.Text.ToLower())).ToList();
            }));
        }

        /// <summary>
        /// Shifts the entries that follow an edited one. Take A=1, B=2, C=3, D=4, where D is set to
        /// 2 and sorts before B as the newer change. B then becomes 3 and C becomes 4, while A
        /// stays as it is.
        /// </summary>
        private void HandleSequenceChanged(TourSequence s)
        {
            var sortedSequences = sequences.ToList();
            sortedSequences.Sort(comparison);
            var current = sortedSequences.IndexOf(s);
            var newSequenceNumber = s.Sequence + 1;

            // Stops at the first 0, so unnumbered entries stay unnumbered.
            for (int i = current + 1; i < sortedSequences.Count; i++)
            {
                if (sortedSequences[i].Sequence == 0)
                    break;
                // Changing the numbers without events keeps each shifted entry from re-raising
                // SequenceChanged and recursing into this handler.
                sortedSequences[i].SetSequenceWithoutEvents(newSequenceNumber);
                newSequenceNumber++;
            }
            // The same objects are reassigned in the new order, so their subscriptions stay valid
            // for UnbindSequenceSorting.
            listCollectionPoints.ItemsSource = sortedSequences;
        }

        private void UpdateCollectionPointList()
        {
            Dispatcher.Invoke(new Action(delegate ()
            {
                UnbindSequenceSorting();
                listCollectionPoints.ItemsSource = null;
                var currentTour = cmbTour.SelectedItem as Tour;
                sequences = new List<TourSequence>();
                if (currentTour != null)
                {
                    // A point belongs to the list when the tour is in its TourList. Only its
                    // ValidTourSequences for this tour are then taken.
                    var allCps = Impl.Instance.Resources.GetAll<CollectionPoint>().Where(cp => cp.TourList.Contains(currentTour)).ToList();
                    foreach (var p in allCps)
                    {
                        foreach (var ts in p.ValidTourSequences.Where(t => t.Tour == currentTour))
                        {
                            // In street mode, no handler is attached, so edits there do not
                            // renumber other entries.
                            if (sorting == TourSequenceSorting.SequenceNumber)
                                ts.SequenceChanged += HandleSequenceChanged;
                            sequences.Add(ts);
                        }
                    }

                    List<TourSequence> sortedSequences = new List<TourSequence>();
                    switch (sorting)
                    {
                        case TourSequenceSorting.StreetHousenumber:
                            // Orders by city, then street, then house number, ignoring the
                            // sequence numbers.
                            sortedSequences = sequences
                                .OrderBy(s => s.Point.Address.City)
                                .ThenBy(s => s.Point.Address.Street)
                                .ThenBy(s => s.Point.Address.Housenumber)
                                .ToList();
                            break;
                        case TourSequenceSorting.SequenceNumber:
                            sortedSequences = sequences.ToList();
                            sortedSequences.Sort(comparison);
                            break;
                        default:
                            throw new Exception("Die Sortiermethode '" + sorting.ToString() + "' wird nicht unterstützt");
                    }

                    listCollectionPoints.ItemsSource = sortedSequences;
                }
            }));
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tour = cmbTour.SelectedItem as Tour;

                if (tour != null)
                {
                    // Exports in the order currently displayed, whichever sorting is active.
                    var currentList = ((IEnumerable<TourSequence>)listCollectionPoints.ItemsSource).ToList();

                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = "xlsx-Datei|*.xlsx";
                    dialog.FileName = tour.ToString();

                    if (dialog.ShowDialog() == true)
                    {
                        var exporter = new CollectionPointTourSequenceExporter();
                        exporter.Write(currentList, tour, dialog.FileName);
                    }
                }
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Exportieren der Excel-Datei", ex); }
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Persists the collection points behind the displayed sequences, since the
                // sequences are saved with their point.
                Impl.Instance.Resources.SaveMany(listCollectionPoints.Items.Cast<TourSequence>().Select(x => x.Point).ToList());
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Speichern der Tourzuordnungen", ex); }
        }

        private void buttonTerminate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // One timestamp is shared so that all entries end at the same moment.
                var terminationDateTime = DateTime.Now;
                listCollectionPoints.Items.Cast<TourSequence>().ForEach(ts => ts.ValidUntil = terminationDateTime);

                Impl.Instance.Resources.SaveMany(listCollectionPoints.Items.Cast<TourSequence>().Select(x => x.Point).ToList());
                // Rebuilds the list from ValidTourSequences after the save.
                UpdateCollectionPointList();
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Beenden der Tourzuordnungen", ex); }
        }

        private void cmbSorting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbSorting.SelectedItem != null)
                {
                    // Maps the chosen description text back to its enum value.
                    sorting = (TourSequenceSorting)typeof(TourSequenceSorting).GetEnumValueForDescription(cmbSorting.SelectedItem.ToString());
                    UpdateCollectionPointList();
                }
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler", ex); }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                UnbindSequenceSorting();
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler", ex); }
        }

        private void buttonRebuildFromTracking_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var currentTour = cmbTour.SelectedItem as Tour;
                if (currentTour == null)
                    throw new UserErrorException("Bitte wählen Sie eine Tour aus!");

                var trackingDialog = new SelectTrackingXUI();
                // Offers only trackings recorded for the selected tour.
                trackingDialog.ProxyItems = Impl.Instance.Resources.GetTrackingLoadItems().Where(t => t.Tour == currentTour);

                if (trackingDialog.ShowDialog() == true)
                {
                    // Uses a 100 radius and writes into the points' own sequences. The
                    // CollectionPoints list is a fresh copy made with ToList because Execute
                    // removes entries from it.
                    var reconstructor = new CollectionPointTourSequenceReconstructor()
                    {
                        Tracking = trackingDialog.GetSelectedItem(),
                        SearchRadius = 100,
                        Tour = currentTour,
                        UpdateTourSequences = true,
                        CollectionPoints = ((IEnumerable<TourSequence>)listCollectionPoints.ItemsSource).Select(ts => ts.Point).ToList()
                    };
                    // The new numbers already sit on the points' own sequence objects. This method
                    // saves nothing; buttonSave_MouseUp persists them.
                    var result = reconstructor.Execute();
                }
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Rekonstruieren anhand der Aufzeichnung", ex); }
        }
    }
}
