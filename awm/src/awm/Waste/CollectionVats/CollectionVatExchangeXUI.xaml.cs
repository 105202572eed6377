/*
 * Window for swapping the bins at one collection point with bins from a depot. The point list
 * holds that point's bins, and the depot list holds the bins of the depot chosen in cmbDepots.
 * Each bin is wrapped in a proxy that carries the emptyings per year and the fraction to apply
 * when the bin is placed. Executing moves the selected point bins into the selected depot and the
 * selected depot bins onto the point, dated with dpMovementDate. It saves all those movements in
 * one call and then moves the proxies between the two lists, so further swaps can follow in the
 * same window.
 */
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.CollectionVatDepots;

namespace zalnetec.awm.Waste.CollectionVats
{
    public partial class CollectionVatExchangeXUI : Window
    {
        /// <summary>
        /// Wraps a bin for the lists; CollectionsPerYear and Fraction are the values written to the
        /// bin when it is placed at the point.
        /// </summary>
        private class CollectionVatMovementProxy
        {
            public CollectionVat Vat { get; set; }
            public int CollectionsPerYear { get; set; }
            public Fraction Fraction { get; set; }
        }

        /// <summary>
        /// Every placement goes onto this point.
        /// </summary>
        private CollectionPoint point;
        private List<CollectionVatDepot> depots;

        /// <summary>
        /// Every removal goes into this depot; it keeps the previous depot when the combo box
        /// selection becomes empty.
        /// </summary>
        private CollectionVatDepot selectedDepot;


        public CollectionVatExchangeXUI(CollectionPoint point, IEnumerable<CollectionVat> selectedVats)
        {
            this.InitializeComponent();

            this.point = point;
            // Depots are loaded once, and the combo box works on this list.
            this.depots = Impl.Instance.Resources.GetAll<CollectionVatDepot>();

            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            cmbDepots.ItemsSource = this.depots;
            dpMovementDate.SelectedDate = DateTime.Now;

            if (depots.Count > 0)
            {
                // Preselects the first depot; with no depots nothing is selected and selectedDepot
                // stays null.
                cmbDepots.SelectedIndex = 0;
            }

            DisplayVatsAsMovementProxies(selectedVats);
            statusbar.DisplayMessage("Markieren Sie Behälter in den Listen die abgezogen bzw. aufgestellt werden sollen!", false);
        }

        /// <summary>
        /// Rebuilds the point list from the given bins; the new proxies start with
        /// CollectionsPerYear 0 and no fraction.
        /// </summary>
        private void DisplayVatsAsMovementProxies(IEnumerable<CollectionVat> vats)
        {
            List<CollectionVatMovementProxy> movementProxies = new List<CollectionVatMovementProxy>();
            foreach (var vat in vats)
            {
                movementProxies.Add(new CollectionVatMovementProxy { Vat = vat });
            }
            this.listReplacedBins.ItemsSource = movementProxies;
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Selected point bins are removed and selected depot bins are placed; either list
                // may be empty, but not both.
                List<CollectionVatMovementProxy> replaced = listReplacedBins.SelectedItems.Cast<CollectionVatMovementProxy>().ToList();
                List<CollectionVatMovementProxy> replacements = listDepotBins.SelectedItems.Cast<CollectionVatMovementProxy>().ToList();
                if (replaced.Count <= 0 && replacements.Count <= 0)
                {
                    System.Windows.MessageBox.Show("Bitte wählen Sie Behälter von der Sammelstelle aus, um diese abzuziehen, oder vom Lager, um diese aufzustellen.", "Keine Behälter ausgewählt", MessageBoxButton.OK);
                    return;
                }
                // Builds the confirmation text with singular or plural forms: 2 removed and 1
                // placed reads "Es werden 2 Behälter abgezogen und 1 neuer Behälter aufgestellt."
                var result = System.Windows.MessageBox.Show("Es " + (replaced.Count == 1 ? "wird 1" : "werden " + replaced.Count) + " Behälter abgezogen und " + (replacements.Count == 1 ? "1 neuer" : replacements.Count + " neue") + " Behälter aufgestellt.\r\nWollen Sie den Tausch durchführen?", "Behältertausch", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                List<CollectionVatMovement> movements = new List<CollectionVatMovement>();
                foreach (var proxy in replaced)
                {
                    // Movement from the point into selectedDepot, dated with the picked date; it
                    // is only collected here and saved together with the others below.
                    movements.Add(CollectionVatHelper.Move(proxy.Vat, selectedDepot, null, dpMovementDate.SelectedDate));
                    proxy.CollectionsPerYear = proxy.Vat.CollectionsPerYear;
                    proxy.Fraction = proxy.Vat.Fraction;
                }
                foreach (var proxy in replacements)
                {
                    // Placement onto the point; after it, the proxy's emptyings per year and
                    // fraction are written to the bin.
                    movements.Add(CollectionVatHelper.Move(proxy.Vat, null, point, dpMovementDate.SelectedDate));
                    CollectionVatHelper.SetCollectionsPerYear(new List<CollectionVat>() { proxy.Vat }, proxy.CollectionsPerYear);
                    proxy.Vat.Fraction = proxy.Fraction;
                }
                ((zalnetec.awm.Database.PrisatraDatabaseFacade)Impl.Instance.Resources.Database).SaveMovements(movements);
                // Moved proxies switch lists: placed ones join the point list, removed ones join
                // the depot list. Removed proxies take the bin's current values, so placing them
                // back without editing keeps those values.
                var newReplacedBinList = listReplacedBins.ItemsSource.Cast<CollectionVatMovementProxy>().ToList();
                newReplacedBinList.AddRange(replacements);
                newReplacedBinList.RemoveRange(replaced);
                // The new list is assigned through the dispatcher, so it takes effect after this
                // handler returns.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    listReplacedBins.ItemsSource = newReplacedBinList;
                }));

                // The depot list gains the removed proxies and loses the placed ones.
                var newReplacements = listDepotBins.ItemsSource.Cast<CollectionVatMovementProxy>().ToList();
                newReplacements.AddRange(replaced);
                newReplacements.RemoveRange(replacements);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    listDepotBins.ItemsSource = newReplacements;
                }));
            }
            catch (Exception ex)
            {
                // An exception aborts whatever steps remain, so the lists can keep their old
                // contents.
                ExceptionXUI.Show("Fehler beim Ausführen des Tauschvorgangs", ex);
            }
        }

        private void cmbDepots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cleared first, so an empty or failed selection leaves none of the previous
                // depot's bins listed.
                listDepotBins.ItemsSource = null;
                if (cmbDepots.SelectedItem != null)
                {
                    selectedDepot = (CollectionVatDepot)cmbDepots.SelectedItem;
                    List<CollectionVatMovementProxy> vats = new List<CollectionVatMovementProxy>();
                    foreach (var v in selectedDepot.Vats)
                    {
                        // Depot proxies start with the bin's current values, so placing a bin
                        // without changes keeps its emptyings per year and fraction.
                        vats.Add(new CollectionVatMovementProxy { Vat = v, CollectionsPerYear = v.CollectionsPerYear, Fraction = v.Fraction });
                    }
                    listDepotBins.ItemsSource = vats;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Lagers", ex);
            }
        }

        private void buttonShowAllVats_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Replaces the point list with every bin at the point, not only the bins passed to
                // the constructor; the proxies are built fresh.
                DisplayVatsAsMovementProxies(point.Vats);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen aller Behälter", ex);
            }
        }
    }
}
