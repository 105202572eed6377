/*
 * A search window geocodes an entered address and looks for the nearest collection event within
 * the slider's distance, per vehicle or per tracking, on the chosen day, optionally limited to one
 * fraction. Today's date searches each vehicle's in-memory history, earlier dates load trackings
 * from the database, and later dates find nothing. Pressing Return in the address box runs the
 * same search as clicking the button, and any error is shown in an error dialog. Choosing a row
 * and clicking show raises TrackingWaypointSelected or VehicleHistoryRecordSelected, so the owner
 * of the window can jump to that point.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zennetia.SyraLor;
using System.Windows.Controls;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Interaktionslogik für VehicleCollectionEventSearchXUI.xaml
    /// </summary>
    public partial class VehicleCollectionEventSearchXUI : Window
    {
        public event DataEventHandler<VehicleHistoryRecord> VehicleHistoryRecordSelected;
        public event DataEventHandler<TrackingWaypoint> TrackingWaypointSelected;

        public VehicleCollectionEventSearchXUI()
        {
            InitializeComponent();

            // The list includes an empty entry, which lets the user search without a fraction
            // filter.
            this.cmbFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            // The picker starts on today, so by default the live vehicle histories are searched.
            this.datePicker.SelectedDate = DateTime.Today;
        }

        protected void OnVehicleHistoryRecordSelected(VehicleHistoryRecord record)
        {
            if (VehicleHistoryRecordSelected != null)
                VehicleHistoryRecordSelected(this, record);
        }

        protected void OnTrackingWaypointSelected(TrackingWaypoint waypoint)
        {
            if (TrackingWaypointSelected != null)
                TrackingWaypointSelected(this, waypoint);
        }

        private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A missing address is raised as a user error and reported through the same dialog
                // as geocoding or database failures.
                if (String.IsNullOrEmpty(txtAddress.Text))
                    throw new UserErrorException("Bitte geben Sie eine Adresse ein");

                UpdateResults();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Durchsuchen der Leerung", ex);
            }
        }

        private void UpdateResults()
        {
            double maxDistance = this.slider.Value;
            Fraction fraction = null;

            if (this.cmbFraction.SelectedItem != null)
            {
                // The as-cast yields null for any item that is not a Fraction, such as the empty
                // entry, and a null fraction disables the filter below.
                fraction = this.cmbFraction.SelectedItem as Fraction;
            }

            LatLon position = new ZalnetecGeoCodingService(100d).GeoCode(txtAddress.Text);
            // An empty picker gives DateTime.MinValue, which is earlier than today and so takes
            // the tracking branch.
            DateTime date = datePicker.SelectedDate.GetValueOrDefault();
            List<VehicleCollectionEventSearchResult> results = new List<VehicleCollectionEventSearchResult>();

            // Only today's date reads the live vehicle histories; a future date matches neither
            // branch, so the list stays empty and the nothing-found label is shown.
            if (date == DateTime.Today)
            {
                foreach (Vehicle vehicle in Impl.Instance.Resources.GetAll<Vehicle>())
                {
                    // With a fraction chosen, only vehicles whose current tour has that fraction
                    // as its first fraction are searched, and vehicles without a tour are skipped.
                    if (fraction == null || (vehicle.Tour != null && vehicle.Tour.FirstFraction == fraction))
                    {
                        // Collection points and commented points within maxDistance take priority;
                        // only when none of them is in range does the nearest point of the whole
                        // history count.
                        VehicleHistoryRecord record = position.GetNearestPoint(vehicle.History.Where(x => PointBaseTypes.Collection.Contains(x.Type) || x.HasComment), maxDistance) ??
                                                        position.GetNearestPoint(vehicle.History, maxDistance);

                        if (record != null)
                        {
                            results.Add(new VehicleCollectionEventSearchResult()
                            {
                                Vehicle = vehicle,
                                Tour = record.Tour,
                                Record = record
                            });
                        }
                    }
                }
            }
            else if (date < DateTime.Today)
            {
                // Trackings are requested for the whole chosen day, from its start to GetEndOfDay,
                // with the fraction passed on as a filter.
                foreach (Tracking tracking in Impl.Instance.Database.GetTrackings(date, date.GetEndOfDay(), fraction))
                {
                    // Same priority as for live histories: first the nearest collection or
                    // commented waypoint in range, then the nearest waypoint of any kind.
                    TrackingWaypoint waypoint = position.GetNearestPoint(tracking.Where(wp => PointBaseTypes.Collection.Contains(wp.Type) || wp.HasComment) , maxDistance) ??
                                                position.GetNearestPoint(tracking, maxDistance);

                    if (waypoint != null)
                    {
                        results.Add(new VehicleCollectionEventSearchResult()
                        {
                            Vehicle = tracking.Vehicle,
                            Tour = tracking.Tour,
                            Waypoint = waypoint
                        });
                    }
                }
            }

            // A new list is assigned on every search, which replaces the previous results, and the
            // label shows only when nothing was found.
            this.list.ItemsSource = results;
            this.lblNothingFound.Visibility =  results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        
        private void txtAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The search handler never reads its event arguments, so passing null here is
                // enough to reuse it.
                buttonSearch_MouseUp(this, null);
            }
        }

        private void buttonShowEntry_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.list.SelectedItem != null)
                {
                    VehicleCollectionEventSearchResult result = (VehicleCollectionEventSearchResult)this.list.SelectedItem;

                    // Past-day results carry a waypoint and today's results a record, so the
                    // filled field decides which event is raised.
                    if (result.Waypoint != null)
                    {
                        OnTrackingWaypointSelected(result.Waypoint);
                    }
                    else
                    {
                        OnVehicleHistoryRecordSelected(result.Record);
                    }
                }
                
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Springen zur Leerung", ex);
            }
        }

    }
}
