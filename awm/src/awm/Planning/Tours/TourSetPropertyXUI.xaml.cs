/*
 * Dialog that sets chosen properties on a whole group of tours at once. The constructor fills the
 * combo boxes with day names, the Loaders values, and the fractions, vehicles, vehicle locations
 * and dump locations from the shared resources, then keeps the given tours. Clicking apply runs
 * SetProperties, which writes each property whose check box is ticked to every tour and counts the
 * writes. The window closes only when at least one write happened, and any exception is shown in
 * an error dialog instead.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Tours
{
    /// <summary>
    /// Interaktionslogik für TourSetPropertyXUI.xaml
    /// </summary>
    public partial class TourSetPropertyXUI : Window
    {
        /// <summary>
        /// These tours are edited in place by SetProperties, and the sequence is enumerated anew on
        /// every apply.
        /// </summary>
        private IEnumerable<Tour> tours;

        public TourSetPropertyXUI(IEnumerable<Tour> tours)
        {
            InitializeComponent();

            // The day combo holds display names rather than DayOfWeek values, which is why
            // SetProperties parses the selected text back.
            this.cmbSetDayOfWeek.ItemsSource = DayOfWeekHelper.GetNames(false);
            this.cmbSetFirstFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            this.cmbSetSecondFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            this.cmbSetDefaultVehicle.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Vehicle>();
            this.cmbSetStart.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<VehicleLocation>();
            this.cmbSetEnd.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<VehicleLocation>();
            this.cmbSetDump.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<DumpLocation>();
            this.cmbSetFirstFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            this.cmbSetSecondFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            this.cmbSetLoaders.ItemsSource = Enum.GetValues(typeof(Loaders));
            this.tours = tours;
        }

        /// <summary>
        /// With nothing ticked, or only the start date ticked with no date picked, the count is
        /// zero and the window stays open without a message. Tours updated before an exception keep
        /// their new values, because SetProperties does not roll them back.
        /// </summary>
        private void buttonApplySetOperation_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var countChanges = 0;
                countChanges = SetProperties();
                if (countChanges > 0)
                {
                    MessageBox.Show($"{countChanges} Änderungen wurden durchgeführt!");
                    Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ausführen der Operation", ex);
            }
        }

        private int SetProperties()
        {
            // The count is one per property per tour, not per property: three tours with two
            // ticked boxes give 6.
            var countChanges = 0;
            foreach (var item in tours)
            {
                if (this.cbSetRegion.IsChecked.GetValueOrDefault())
                {
                    item.Region = txtSetRegion.Text;
                    countChanges++;
                }

                if (this.cbSetDayOfWeek.IsChecked.GetValueOrDefault())
                {
                    // With no selection, SelectedItem is null and the ToString call throws; the
                    // click handler catches this and reports it.
                    item.Weekday = DayOfWeekHelper.Parse(cmbSetDayOfWeek.SelectedItem.ToString());
                    countChanges++;
                }

                if (this.cbSetRhythm.IsChecked.GetValueOrDefault())
                {
                    item.Rhythms = txtSetRhythm.Text;
                    countChanges++;
                }

                if (cbSetStartDate.IsChecked.GetValueOrDefault())
                {
                    // A ticked box with no chosen date is skipped and not counted, so it can leave
                    // the total at zero.
                    if (datePickerSetStartDate.SelectedDate.HasValue)
                    {
                        item.StartDate = datePickerSetStartDate.SelectedDate.Value;
                        countChanges++;
                    }
                }

                if (cbSetFirstFraction.IsChecked.GetValueOrDefault())
                {
                    // The as cast stores null when nothing is selected or the selection is not a
                    // Fraction, so a tour's fraction can be cleared this way.
                    item.FirstFraction = cmbSetFirstFraction.SelectedItem as Fraction;
                    countChanges++;
                }

                if (cbSetSecondFraction.IsChecked.GetValueOrDefault())
                {
                    item.SecondFraction = cmbSetSecondFraction.SelectedItem as Fraction;
                    countChanges++;
                }


                if (cbSetFirstFractionDefaultSmallVatVol.IsChecked.GetValueOrDefault())
                {
                    // The same text is converted again for each tour, and the result is written to
                    // all of them.
                    item.FirstFractionSmallVatVolume = txtSetFirstFractionDefaultSmallVatVol.Text.ToInt();
                    countChanges++;
                }

                if (cbSetFirstFractionDefaultLargeVatVol.IsChecked.GetValueOrDefault())
                {
                    item.FirstFractionLargeVatVolume = txtSetFirstFractionDefaultLargeVatVol.Text.ToInt();
                    countChanges++;
                }

                if (cbSetSecondFractionDefaultSmallVatVol.IsChecked.GetValueOrDefault())
                {
                    item.SecondFractionSmallVatVolume = txtSetSecondFractionDefaultSmallVatVol.Text.ToInt();
                    countChanges++;
                }

                if (cbSetSecondFractionDefaultLargeVatVol.IsChecked.GetValueOrDefault())
                {
                    item.SecondFractionLargeVatVolume = txtSetSecondFractionDefaultLargeVatVol.Text.ToInt();
                    countChanges++;
                }

                if (cbSetLoaders.IsChecked.GetValueOrDefault())
                {
                    // Unlike the as casts around it, this unboxing cast throws when no Loaders
                    // value is selected.
                    item.Loaders = (Loaders)cmbSetLoaders.SelectedItem;
                    countChanges++;
                }

                if (this.cbSetDefaultVehicle.IsChecked.GetValueOrDefault())
                {
                    item.DefaultVehicle = cmbSetDefaultVehicle.SelectedItem as Vehicle;
                    countChanges++;
                }

                if (this.cbSetDefaultVehicleGroup.IsChecked.GetValueOrDefault())
                {
                    item.DefaultVehicleGroup = txtSetDefaultVehicleGroup.Text;
                    countChanges++;
                }

                if (this.cbSetStart.IsChecked.GetValueOrDefault())
                {
                    // Locations follow the same as-cast pattern, so an empty or non-matching
                    // selection stores null for every tour.
                    item.Begin = cmbSetStart.SelectedItem as VehicleLocation;
                    countChanges++;
                }

                if (this.cbSetEnd.IsChecked.GetValueOrDefault())
                {
                    item.End = cmbSetEnd.SelectedItem as VehicleLocation;
                    countChanges++;
                }

                if (this.cbSetDump.IsChecked.GetValueOrDefault())
                {
                    item.Dump = cmbSetDump.SelectedItem as DumpLocation;
                    countChanges++;
                }

                if (this.cbSetGroupname.IsChecked.GetValueOrDefault())
                {
                    item.Group = txtSetGroupname.Text;
                    countChanges++;
                }
                if (this.cbSetTripsPerYear.IsChecked.GetValueOrDefault())
                {
                    // This is the last property; the loop then moves on to the next tour, so the
                    // total covers every tour times every ticked box.
                    item.TripsPerYear = txtSetTripsPerYear.Text.ToInt();
                    countChanges++;
                }
            }

            return countChanges;
        }
    }
}
