/*
 * Lets the user tick any number of active tours, optionally restricted to one fraction, by
 * wrapping each tour in a TourWrapper whose IsSelected flag the list binds to. UpdateList builds
 * fresh wrappers, so changing the fraction drops every tick made so far. SelectedTours reads the
 * ticked tours back from the list's current wrappers. SelectedTour narrows that result to a single
 * tour for callers that allow only one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using ExceptionHandler = Zalnetec.Library.Visuals.ExceptionXUI;


namespace zalnetec.awm.Planning.Tours
{
    public partial class SelectToursXUI

    {
        /// <summary>
        /// Pairs a tour with a check state; both setters raise PropertyChanged so bound controls
        /// follow changes made in code, such as those made by SelectAll.
        /// </summary>
        public class TourWrapper : PropertyChangedNotifier
        {
            
            private bool isSelected;

            private Tour tour;


            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }

            public Tour Tour
            {
                get => tour;
                set
                {
                    tour = value;
                    OnPropertyChanged(nameof(Tour));
                }
            }
        }

        public SelectToursXUI()
        {
            InitializeComponent();
            UpdateList();
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
        }

        private void UpdateList()
        {
            List<Tour> tourList = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsArchived && !t.IsDeleted);
            if (cmbFraction.SelectedItem != null)
            {
                var fraction = cmbFraction.SelectedItem as Fraction;
                tourList = tourList.Where(t => t.FirstFraction == fraction).ToList();
            }

            // All wrappers start unticked; ticks set earlier through SelectedTours are not carried
            // over.
            var wrapList = new List<TourWrapper>();
            foreach (Tour tour in tourList)
            {
                wrapList.Add(new TourWrapper {Tour = tour, IsSelected = false});
            }

            list.ItemsSource = wrapList;
        }

        public Tour SelectedTour
        {
            get
            {
                // Two or more ticked tours are reported to the user as an error instead of picking
                // one.
                if (this.SelectedTours.Count > 1)
                {
                    throw new UserErrorException("Es darf nur eine Tour ausgewählt werden");
                }

                // With nothing ticked, First throws InvalidOperationException.
                return this.SelectedTours.First();
            }
        }

        public Fraction SelectedFraction
        {
            get
            {
                return cmbFraction.SelectedItem as Fraction;
            }
        }

        private void buttonSelect_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closes with DialogResult true even when nothing is ticked; SelectedTour would then
            // throw when read.
            this.DialogResult = true;
            this.Close();
        }

        private void buttonNew_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the list's highlighted item is cleared; the IsSelected ticks remain and are
            // still returned by SelectedTours.
            list.SelectedItem = null;
            this.DialogResult = true;
            this.Close();
        }

        private void cmbFraction_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateList();
        }

        public List<Tour> SelectedTours
        {
            get
            {
                return list.ItemsSource.Cast<TourWrapper>().Where(t => t.IsSelected).Select(t => t.Tour).ToList();
            }
            // Only adds ticks: tours already ticked stay ticked, and tours missing from the
            // current list, for example because the fraction filter removed them, are skipped. A
            // later fraction change rebuilds the wrappers and clears these ticks again.
            set
            {
                var wrapList = list.ItemsSource.Cast<TourWrapper>().ToList();
                foreach (Tour tour in value)
                {
                    TourWrapper wrap = wrapList.FirstOrDefault(tw => tw.Tour == tour);
                    if (wrap != null)
                    {
                        wrap.IsSelected = true;
                    }
                }
            }
        }

        private void buttonSelectAll_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                SelectAll(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Show("Fehler beim Auswählen aller Touren", ex);
            }
        }

        private void buttonSelectNone_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                SelectAll(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Show("Fehler beim Auswählen aller Touren", ex);
            }
        }

        /// <summary>
        /// Ticks or unticks every tour in the current, fraction-filtered list; tours hidden by the
        /// filter have no wrapper and are not affected.
        /// </summary>
        private void SelectAll(bool value)
        {
            foreach (var item in list.ItemsSource)
            {
                ((TourWrapper)item).IsSelected = value;
            }
        }
    }

}
