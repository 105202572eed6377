/*
 * Shows the active tours (neither archived nor deleted) in a list, narrowed by the fraction combo
 * box and a case-insensitive name search, and lets the user either confirm one or create a new
 * tour. Every filter change reruns UpdateList against the full resource set, so the two filters
 * combine instead of narrowing earlier results further. After the dialog closes with DialogResult
 * true, the caller reads SelectedTour, which prefers a newly created tour over the list selection.
 */
using Zalnetec.Library.Visuals;
using System;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace zalnetec.awm.Planning.Tours
{
    /// <summary>
    /// Interaktionslogik für SelectTourXUI.xaml
    /// </summary>
    public partial class SelectTourXUI
    {

        /// <summary>
        /// Set only by buttonNew_MouseUp once the new tour has been added to the resources; while
        /// it is null, SelectedTour falls back to the list selection.
        /// </summary>
        private Tour createdTour;

        public SelectTourXUI()
        {
            InitializeComponent();
            // Runs before the combo box has items, so no fraction is selected yet and the first
            // list holds all active tours.
            UpdateList();
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
        }

        private void UpdateList()
        {
            try
            {
                List<Tour> tourList = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsArchived && !t.IsDeleted);
                if (cmbFraction.SelectedItem != null)
                {
                    var fraction = cmbFraction.SelectedItem as Fraction;
                    tourList = tourList.Where(t => t.FirstFraction == fraction).ToList();
                }

                if (!string.IsNullOrEmpty(txtSearch.Text))
                {
                    // Both sides are lowered, so a search for "route" matches a tour named "West
                    // Route 3". Any exception thrown while filtering is shown by the catch block
                    // below.
                    tourList = tourList.Where(t => t.Name.ToLower().Contains(txtSearch.Text.ToLower())).ToList();
                }

                list.ItemsSource = tourList;
            }
            catch (System.Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Filtern der Tourenliste", ex);
            }
        }

        public Tour SelectedTour
        {
            get
            {
                if (createdTour != null)
                {
                    return createdTour;
                }

                return list.SelectedItem as Tour;
            }
        }

        public Fraction SelectedFraction
        {
            get
            {
                return cmbFraction.SelectedItem as Fraction;
            }
            set
            {
                cmbFraction.SelectedItem = value;
            }
        }
        private void buttonSelect_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Without a selection the click does nothing and the dialog stays open.
            if (list.SelectedItem != null)
            {
                DialogResult = true;
                Close();
            }
        }

        private void buttonNew_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var inputXUI = new SimpleTextInputXUI("Neue Tour erstellen", false);

                if (inputXUI.ShowDialog().GetValueOrDefault())
                {
                    // The new tour takes the fraction currently chosen in the combo box, which may
                    // be null.
                    createdTour = new Tour {Name = inputXUI.Value, FirstFraction = SelectedFraction};
                    Impl.Instance.Resources.Add(createdTour);

                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen einer neuen Tour", ex);
            }
        }

        private void cmbFraction_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateList();
        }

        private void txtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateList();
        }
    }
}
