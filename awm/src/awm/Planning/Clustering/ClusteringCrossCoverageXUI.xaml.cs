/*
 * Compares up to four clusterings, each picked through a pair of scenario and clustering combos,
 * using a chosen comparison mode. Each result row is one collection point, and the rows are shown
 * in a grid. Choosing a scenario fills its paired clustering combo and preselects the first
 * clustering. Execute shows a wait window and starts a background thread. The comparison is built
 * from the combos on the UI thread, runs its Update off it, and then becomes a DataTable on the UI
 * thread again. Finally tabs and toolbar are re-enabled and the wait window is closed.
 */
using zalnetec.awm.Planning.Clustering.Coverage;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Visuals;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Interaction logic for ClusteringCrossCoverageXUI.xaml
    /// </summary>
    public partial class ClusteringCrossCoverageXUI : Window
    {
        public ClusteringCrossCoverageXUI()
        {
            InitializeComponent();

            cmbComparison.ItemsSource = Enum.GetValues(typeof(ClusteringCrossCoverageComparison));
            // Weekday is preselected as the comparison mode.
            cmbComparison.SelectedItem = ClusteringCrossCoverageComparison.Weekday;

            // Each combo gets its own list; a slot whose scenario selection is null is left out of
            // the comparison.
            cmbScenario1.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Scenario>();
            cmbScenario2.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Scenario>();
            cmbScenario3.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Scenario>();
            cmbScenario4.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Scenario>();
        }

        private void UpdateClusterSetSelection(System.Windows.Controls.ComboBox cmbScenario, System.Windows.Controls.ComboBox cmbClusterSet)
        {
            Scenario scenario = (Scenario)cmbScenario.SelectedItem;

            // Cleared first so a null scenario leaves no stale clusterings behind.
            cmbClusterSet.ItemsSource = null;
            if (scenario == null)
            {
                return;
            }
            cmbClusterSet.ItemsSource = scenario.Clusterings;

            if (cmbClusterSet.Items.Count > 0)
            {
                // If the first clustering is null, index 0 is selected instead.
                ClusterSet set = scenario.Clusterings.FirstOrDefault();
                if (set != null)
                {
                    cmbClusterSet.SelectedItem = set;
                }
                else
                {
                    cmbClusterSet.SelectedIndex = 0;
                }
            }
        }

        private void cmbScenario1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateClusterSetSelection(cmbScenario1, cmbClusterSet1);
        }

        private void cmbScenario2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateClusterSetSelection(cmbScenario2, cmbClusterSet2);
        }

        private void cmbScenario3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateClusterSetSelection(cmbScenario3, cmbClusterSet3);
        }

        private void cmbScenario4_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateClusterSetSelection(cmbScenario4, cmbClusterSet4);
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                UpdateCoverage();
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswerten der Tourenplanung über mehrere Fraktionen", ex);
            }
        }

        private void UpdateCoverage()
        {
            WaitXUI wait = null;
            try
            {
                wait = WaitXUI.Create("Abgleich wird durchgeführt", this);
                wait.Show();

                // The comparison runs on its own thread so that the window and wait dialog stay
                // responsive; the handler returns as soon as the thread starts.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        ClusteringCrossCoverage coverage = null;

                        // The combos are UI objects and may only be read on the dispatcher thread;
                        // Invoke is synchronous, so coverage is assigned before Update is called
                        // below.
                        this.Dispatcher.Invoke(() =>
                        {
                            SetEnabled(false);

                            ClusteringCrossCoverageComparison comparison = (ClusteringCrossCoverageComparison)cmbComparison.SelectedItem;
                            List<ClusterSet> clusterSets = new List<ClusterSet>();
                            // A slot counts only when its scenario combo has a selection; the
                            // clustering added is whatever its paired combo shows.
                            if (cmbScenario1.SelectedItem != null)
                            {
                                clusterSets.Add((ClusterSet)cmbClusterSet1.SelectedItem);
                            }
                            if (cmbScenario2.SelectedItem != null)
                            {
                                clusterSets.Add((ClusterSet)cmbClusterSet2.SelectedItem);
                            }
                            if (cmbScenario3.SelectedItem != null)
                            {
                                clusterSets.Add((ClusterSet)cmbClusterSet3.SelectedItem);
                            }
                            if (cmbScenario4.SelectedItem != null)
                            {
                                clusterSets.Add((ClusterSet)cmbClusterSet4.SelectedItem);
                            }

                            coverage = new ClusteringCrossCoverage(comparison, clusterSets);

                            // The status bar is given the coverage object while the comparison
                            // runs.
                            statusbar.VerboseImplementation = coverage;
                        });

                        // This is the long-running step, executed on the background thread.
                        coverage.Update();

                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                List<Waste.Fraction> fractions = coverage.GetAllFractions();

                                // Columns from an earlier run are removed because new columns are
                                // generated from the new table.
                                listResults.Columns.Clear();

                                DataTable table = new DataTable();
                                // The layout is Adresse, Gruppe, then two columns per fraction,
                                // then Abweichungen; with fractions "Rest" and "Bio" that is 7
                                // columns. DataTable rejects duplicate column names, so fraction
                                // names must be distinct.
                                table.Columns.Add("Adresse");
                                table.Columns.Add("Gruppe");
                                foreach (Waste.Fraction fraction in fractions)
                                {
                                    table.Columns.Add(fraction.Name);
                                    table.Columns.Add(fraction.Name + " Leerungen");
                                }
                                table.Columns.Add("Abweichungen");

                                // Rows are ordered by full address text.
                                foreach (ClusteringCrossCoverageResultEntry entry in coverage.Result.Entries.OrderBy(e => e.Point.Address.FullAddress))
                                {
                                    DataRow row = table.NewRow();
                                    row["Adresse"] = entry.Point.Address.FullAddress;
                                    row["Gruppe"] = entry.Point.Group;

                                    foreach (Waste.Fraction fraction in fractions)
                                    {
                                        // Starting from "" lets += below concatenate text; several
                                        // entries for the same fraction are joined with no
                                        // separator.
                                        row[fraction.Name] = "";
                                        row[fraction.Name + " Leerungen"] = "";
                                        foreach(ClusteringCrossCoverageResultFractionEntry fractionEntry in entry.Fractions.Where(x => x.Fraction == fraction))
                                        {
                                            row[fraction.Name] += fractionEntry.ValuesString;
                                        }
                                        foreach (ClusteringCrossCoverageResultFractionEntry fractionEntry in entry.Fractions.Where(x => x.Fraction == fraction))
                                        {
                                            row[fraction.Name + " Leerungen"] += fractionEntry.CollectionsPerYearString;
                                        }
                                    }

                                    // Compares the non-empty value strings across all fractions of
                                    // the point: "Mo", "Mo" and "" give one distinct value and an
                                    // empty cell, while "Mo" and "Di" give two and "ja".
                                    row["Abweichungen"] = (entry.Fractions.Select(x => x.ValuesString).Distinct().Except(new List<string> { "" }).Count() > 1) ? "ja" : "";
                                    table.Rows.Add(row);
                                }

                                listResults.ItemsSource = table.DefaultView;
                                listResults.AutoGenerateColumns = true;
                                listResults.CanUserAddRows = false;

                                // Switches to the results tab once the grid is filled.
                                tabs.SelectedItem = tabResults;
                            }
                            catch (Exception ex)
                            {
                                ExceptionXUI.Show("Fehler", ex);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        ExceptionXUI.Show("Fehler", e);
                    }
                    finally
                    {
                        // This runs on the background thread; SetEnabled passes the work to the
                        // dispatcher.
                        SetEnabled(true);

                        wait.DoClose();
                    }
                });
                thread.Start();
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren", ex);
            }
        }

        private void SetEnabled(bool enabled)
        {
            // Because of Dispatcher.Invoke this can be called from any thread; from the UI thread,
            // as inside the first Invoke block, it runs directly.
            this.Dispatcher.Invoke(() =>
            {
                tabs.IsEnabled = enabled;
                toolbar.IsEnabled = enabled;
            });
        }
    }
}
