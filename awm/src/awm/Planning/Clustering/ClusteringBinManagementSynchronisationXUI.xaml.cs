/*
 * Lets the user pick scenario cluster sets and their clusters. It then does one of three things:
 * copy each cluster's collection points into tour assignments (TourSequence records), end the open
 * assignments of the chosen tours, or send the selected cluster ids to a web service. The
 * constructor builds one ScenarioClusterSetItem per scenario and cluster-set name pair, and
 * LoadClusters fills each item's clusters later on a background task. runningTasks counts loads
 * still in progress, and the apply and terminate handlers refuse to start while any load runs.
 * Selection has two levels: an item's IsSelected is pushed down to its clusters, and any change on
 * a cluster recomputes the item's flag. The apply handler groups the selected clusters by tour,
 * updates or creates sequences through UpdateTourAssignments, ends the open sequences no point
 * claimed, and saves every changed point once at the end.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.WebService;
using Zalnetec.Library.Data;
using zalnetec.awm.Transport;
using Zalnetec.Library.Visuals;
using Zennetia.SyraLor;
using ValueType = System.ValueType;

namespace zalnetec.awm.Planning.Clustering {

    /// <summary>
    /// Interaktionslogik für ClusteringBinManagementSynchronisationXUI.xaml
    /// </summary>
    public partial class ClusteringBinManagementSynchronisationXUI : Window {
        /// <summary>
        /// Number of cluster-loading tasks started by the selection handlers and not yet finished,
        /// read and written only under tasksLockObject. The apply and terminate handlers return
        /// with a message while it is above zero, so they do not read a Clusters list that is still
        /// being built.
        /// </summary>
        private int runningTasks;

        private readonly object tasksLockObject = new object();
        /// <summary>
        /// Serialises Resources.Get&lt;Scenario&gt; calls, because several LoadClusters tasks can
        /// run at the same time when more than one clustering is highlighted.
        /// </summary>
        private readonly object scenarioLockObject = new object();
        /// <summary>
        /// One entry per scenario and cluster-set pair, filled once in the constructor and bound to
        /// listClusterings; the worker threads of every handler read the selection from it.
        /// </summary>
        private readonly IList<ScenarioClusterSetItem> clusteringItems = new List<ScenarioClusterSetItem>();

        public ClusteringBinManagementSynchronisationXUI() {
            this.InitializeComponent();

			// The apply and terminate buttons show for admins or for users without the sync-back
			// permission, while the sync-back button shows only with that permission. So a
			// non-admin who holds the permission sees only the sync-back button.
			applyToBinManagement.SetVisibility(Impl.Instance.UserIsAdmin || !Impl.Instance.IsUacAllowed("SpecialFunctions.GccSapSyncContainerPlansBack"));
			terminateBinManagement.SetVisibility(Impl.Instance.UserIsAdmin || !Impl.Instance.IsUacAllowed("SpecialFunctions.GccSapSyncContainerPlansBack"));
			syncContainerPlansBackToSap.SetVisibility(Impl.Instance.IsUacAllowed("SpecialFunctions.GccSapSyncContainerPlansBack"));

			// Each item starts unselected with Clusters null; clusters are loaded only when the
			// item is shown or selected.
			foreach (string scenarioName in Impl.Instance.Resources.GetAllNames<Scenario>(true)){
                foreach (string clusterSetName in Impl.Instance.Resources.GetClusterSetNamesForScenario(scenarioName)) {
                    ScenarioClusterSetItem item = new ScenarioClusterSetItem() {
                        IsSelected = false,
                        ClusterSetName = clusterSetName,
                        ScenarioName = scenarioName,
                    };

                    this.clusteringItems.Add(item);
                }
            }

            this.Dispatcher.Invoke(() => {
                listClusterings.ItemsSource = clusteringItems;
            });

        }

        /// <summary>
        /// Brings one collection point's open TourSequence for cluster.Tour in line with the
        /// cluster: pickup position, place in the route, intervals, and the bin and pickup texts.
        /// An open sequence (ValidUntil null or not yet past) is reused and keeps its validity
        /// range, and its key is removed from tourSequencesToSync so the caller will not end it.
        /// Otherwise a new sequence is created, valid from now and open-ended. This runs on the
        /// apply worker thread; only the final add to cp.TourSequences goes through the Dispatcher.
        /// </summary>
        private void UpdateTourAssignments(CollectionPoint cp, Cluster cluster, IDictionary<(int, int, int), TourSequence> tourSequencesToSync, bool copyBinInfo, bool copyBinChipnumbers, bool copyBinDescription, bool copyLocationInfo, bool copyPickupInfo, bool copyCollectionPointService) {
            // FirstOrDefault gives null when the cluster has no assignment for cp;
            // SelectedIntervalsText is then set to null further down.
            ClusterCollectionPointAssignment assignment = cluster.CollectionPointAssignments.FirstOrDefault(x => x.Point == cp);

            IList<ScenarioLink> links = cluster.Set.Scenario.GetLinks(cp);

            // The default pickup position is the centre of the box spanning every linked node; a
            // single node gives that node's own position.
            BoundingBox box = new BoundingBox();
            IEnumerable<ScenarioLink>  linksWithNode = links.Where(x => x.Node != null).ToList();

            if (linksWithNode.Any())
            {
                foreach (Node node in linksWithNode.Select(l => l.Node))
                {
                    box.Add(node.Position);
                }
            } else
            {
                // The exception ends the whole apply run through the worker's catch. Points
                // already handled keep their in-memory changes, but SaveMany is never reached.
                throw new Exception(string.Format("Die Adresse {0} hat im Projekt {1} keinen gültigen Abholpunkt. Bitte korrigieren Sie zuerst den Abholpunkt im Dialog 'Projekt bearbeiten'", cp.Address, cluster.Set.Scenario.Name));
            }
            

            LatLon position = box.Center;

            // When the cluster's route has a section for cp, the node of the link on that
            // section's arc replaces the box centre. If there is no such link, or it has no node,
            // the centre stays.
            if (cluster.Route != null){
                ArcRouteSection section = cluster.Route.GetSection(cp, cluster.Set.Scenario);
                if (section != null){
                    ScenarioLink link = links.FirstOrDefault(x => x.Arc == section.Arc);
                    if (link != null && link.Node != null)
                        position = link.Node.Position;
                }
            }           

            // Sequence is the 1-based position of cp in the route's point list. It is 0 when there
            // is no route, and also when cp is missing from the list, because IndexOf then returns
            // -1.
            int index = 0;
            if (cluster.Route != null){
                index = cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster).ToList().IndexOf(cp) + 1;
            }
            
            DateTime validFrom = DateTime.Now;
            DateTime? validUntil = null;
            
            string binInfo = GetBinInfo(cp, assignment, cluster.Tour.FirstFraction, copyBinInfo);
            string binChipNumbers = GetBinChipnumbers(cp, cluster.Tour.FirstFraction, copyBinChipnumbers);
            string binDescriptions = GetBinDescriptions(cp, cluster.Tour.FirstFraction, copyBinDescription);
            string pickupText = GetPickupInfo(cp, copyPickupInfo, copyLocationInfo, copyCollectionPointService);

            string binIds = null;

            // The parts are joined with single spaces and empty parts are skipped. For example,
            // "2x 120 wö" plus chip numbers "A1,B2" with no descriptions gives "2x 120 wö A1,B2".
            string combinedBinInfo = binInfo;
            if (!string.IsNullOrEmpty(binChipNumbers))
            {
                if (combinedBinInfo.Length > 0)
                {
                    combinedBinInfo += " ";
                }
                combinedBinInfo += binChipNumbers;
            }

            if (!string.IsNullOrEmpty(binDescriptions))
            {
                if (combinedBinInfo.Length > 0)
                {
                    combinedBinInfo += " ";
                }
                combinedBinInfo += binDescriptions;
            }

            // Only the tour and the open state are matched, so the first open sequence of this
            // tour is reused whatever its current Sequence value.
            TourSequence tourSequence = cp.TourSequences.FirstOrDefault(x => x.Tour == cluster.Tour && (x.ValidUntil == null || x.ValidUntil >= DateTime.Now));
            bool isNew = false;

            if (tourSequence == null){
                tourSequence = new TourSequence(cp);
                isNew = true;
            } else{
                validFrom = tourSequence.ValidFrom;
                validUntil = tourSequence.ValidUntil;

                // The key must be removed before Sequence is overwritten below, because the
                // caller's dictionary is keyed by (point id, tour id, old sequence).
                tourSequencesToSync.Remove((tourSequence.Point.Id, tourSequence.Tour.Id, tourSequence.Sequence));

            }

            tourSequence.Tour = cluster.Tour;
            tourSequence.SelectedIntervalsText = assignment?.SelectedIntervalsText;
            tourSequence.Sequence = index;
            tourSequence.PickupPosition = position;
            tourSequence.PickupPointDescription = pickupText;
            //in der Chipnummerspalte der Tourzuordnung stehen jetzt alle chipnummern der abgeholten Tonnen.
            tourSequence.BinInfo = combinedBinInfo;
            tourSequence.BinIds = binIds;
            // Reused sequences keep their stored range; new ones get now and an open end from the
            // defaults above.
            tourSequence.ValidFrom = validFrom;
            tourSequence.ValidUntil = validUntil;

            if (isNew){
                // A new sequence is added to the point only after all its fields are set, and the
                // add runs on the UI thread.
                this.Dispatcher.Invoke(() => cp.TourSequences.Add(tourSequence));
            }
        }

        /// <summary>
        /// Ends every open TourSequence of the tour of each selected cluster in selected items,
        /// then saves the changed points. The work runs on a new thread behind a wait dialog, and
        /// finally closes the dialog on success or failure.
        /// </summary>
        private void buttonTerminateBinManagement_MouseUp(object sender, MouseButtonEventArgs e) {

            WaitXUI wait = null;

            try {

                lock (tasksLockObject) {
                    if (runningTasks > 0) {
                        MessageBox.Show("Warten bis die Daten vollständig geladen wurden.");
                        return;
                    }
                }

                wait = WaitXUI.Create("Daten werden berechnet", this);
                wait.Show();

                var thread = new Thread(new ThreadStart(() => {
                    try {

                        statusbar.DisplayMessage("Tourzuordnungen werden beendet", false);
                        HashSet<CollectionPoint> changedPoints = new HashSet<CollectionPoint>();
                        // A single timestamp is used for the whole run, so every sequence ended
                        // here gets the same ValidUntil and the filter below compares against it.
                        DateTime terminationDateTime = DateTime.Now;

                        int count = 0;
                        int total = this.clusteringItems.Where(x => x.IsSelected).Sum(item => item.Clusters.Count());

                        foreach (var clusterItem in clusteringItems.Where(x => x.IsSelected)) {

                            foreach (var cluster in clusterItem.Clusters.Where(x => x.IsSelected)) {

                                // The Resources query gives the tour's open sequences. The end
                                // date is written to the matching entry in the point's own
                                // TourSequences (same tour, same sequence, still open), and the
                                // point is what SaveMany stores.
                                IEnumerable<TourSequence> tourSequencesToTerminate = Impl.Instance.Resources.GetTourSequences(cluster.Cluster.Tour).Where(ts => (ts.ValidUntil == null || ts.ValidUntil >= terminationDateTime));

                                foreach (TourSequence tourSequence in tourSequencesToTerminate){
                                    TourSequence cpTourSequence = tourSequence.Point.TourSequences.FirstOrDefault(cpt => cpt.Tour == tourSequence.Tour && cpt.Sequence == tourSequence.Sequence && (cpt.ValidUntil == null || cpt.ValidUntil >= DateTime.Now));
                                    if (cpTourSequence != null){
                                        cpTourSequence.ValidUntil = terminationDateTime;
                                        changedPoints.Add(tourSequence.Point);
                                    }
                                }

                                // count++ reports the value before it is incremented, so the first
                                // call reports 0.
                                statusbar.DisplayProgress(count++, total);
                            }

                        }

                        statusbar.DisplayMessage("Tourzuordnungen werden gespeichert", false);
                        // A single save covers all changed points after the loop; an exception
                        // earlier means nothing is saved.
                        Impl.Instance.Resources.SaveMany(changedPoints);

                        statusbar.DisplayMessage("Beenden abgeschlossen", false);
                        statusbar.DisplayProgress(100);

                        // The worker thread shows the message box through the Dispatcher.
                        this.Dispatcher.Invoke(() => {
                            MessageBox.Show("Beenden abgeschlossen");
                        });
                    } catch (Exception ex) {
                        ExceptionXUI.Show("Fehler", ex);
                    } finally {
                        wait.DoClose();
                    }
                }));

                thread.Start();

            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }

        }

        /// <summary>
        /// Copies the selected clusters into tour assignments. It collects, per tour and cluster,
        /// the points to assign and warns when a tour has more than one selected cluster. For each
        /// tour it updates or creates sequences for those points, then ends the tour's remaining
        /// open sequences for the synchronised fractions. Finally it calls
        /// TerminateOrphanTourSequences and saves all changed points at once.
        /// </summary>
        private void buttonApplyToBinManagement_MouseUp(object sender, MouseButtonEventArgs e) {

            WaitXUI wait = null;

            try {

                lock (tasksLockObject) {
                    if (runningTasks > 0) {
                        MessageBox.Show("Warten bis die Daten vollständig geladen wurden.");
                        return;
                    }
                }


                // The checkbox states are read on the UI thread before the worker starts; the
                // worker uses only these captured values.
                bool copyBinInfo = cbCopyBinInfo.IsChecked.GetValueOrDefault(false);
                bool copyBinChipnumbers = cbCopyBinChipnumbers.IsChecked.GetValueOrDefault(false);
                bool copyBinDescription = cbCopyBinDescription.IsChecked.GetValueOrDefault(false);
                bool copyLocationInfo = cbCopyLocationInfo.IsChecked.GetValueOrDefault(false);
                bool copyPickupInfo = cbCopyPickupInfo.IsChecked.GetValueOrDefault(false);
                bool copyCollectionPointService = cbCopyCollectionPointService.IsChecked.GetValueOrDefault(false);
                bool checkBinsForFraction = cbCheckBinsForFraction.IsChecked.GetValueOrDefault(false);


                Dictionary<string, string> options = new Dictionary<string, string>();
                options.Add("Behälterstand", copyBinInfo.ToString());
                options.Add("Feld 'Standortinfo' übernehmen", copyLocationInfo.ToString());
                options.Add("Feld 'Servicegrad/Beschreibung' übernehmen", copyCollectionPointService.ToString());
                options.Add("Feld 'Abholinfo (Fahrerhinweis)' übernehmen", copyPickupInfo.ToString());
                options.Add("Feld 'Behälter-Chipnummern' übernehmen", copyBinChipnumbers.ToString());
                options.Add("Feld 'Behälter-Beschreibung' übernehmen", copyBinDescription.ToString());

                statusbar.DisplayMessage("Tourzuordnungen werden berechnet", false);

                wait = WaitXUI.Create("Daten werden berechnet", this);
                wait.Show();

                var thread = new Thread(new ThreadStart(() => {
                    try {

                        // Maps tour to cluster to points. A tour with more than one cluster entry
                        // triggers the warning below.
                        Dictionary<Tour, Dictionary<Cluster, List<CollectionPoint>>> assignments = new Dictionary<Tour, Dictionary<Cluster, List<CollectionPoint>>>();
                        // Holds the first fraction of each selected cluster's tour. Only existing
                        // sequences of tours with one of these fractions are candidates for
                        // ending.
                        HashSet<zalnetec.awm.Waste.Fraction> fractionsToBeSynchronized = new HashSet<zalnetec.awm.Waste.Fraction>();

                        foreach (var clusterItem in clusteringItems.Where(x => x.IsSelected))
                        {
                            foreach (var selectedCluster in clusterItem.Clusters.Where(x => x.IsSelected))
                            {
                                var tour = selectedCluster.Cluster.Tour;

                                if (!assignments.ContainsKey(tour)){
                                    assignments.Add(tour, new Dictionary<Cluster, List<CollectionPoint>>());
                                }

                                var cluster = selectedCluster.Cluster;

                                if (!assignments[tour].ContainsKey(cluster)){
                                    assignments[tour].Add(cluster, new List<CollectionPoint>());
                                }

                                fractionsToBeSynchronized.Add(selectedCluster.Cluster.Tour.FirstFraction);

                                // Walks the scenario's points in scenario order and keeps those
                                // the cluster contains. With checkBinsForFraction, a point is
                                // skipped when none of its vats matches the tour's first fraction,
                                // and a point with no vats is skipped too, since All is true on an
                                // empty list.
                                foreach (var cp in selectedCluster.Cluster.Set.Scenario.CollectionPoints){
                                    if (checkBinsForFraction){
                                        if (cp.Vats.All(x => !FractionHelper.IsEqualOrInHierarchy(x.Fraction, selectedCluster.Cluster.Tour.FirstFraction)))
                                            continue;
                                    }

                                    if (selectedCluster.Cluster.CollectionPoints.Contains(cp)){
                                        assignments[tour][cluster].Add(cp);
                                    }
                                }
                            }
                        }

                        var multipleSelectTours = assignments.Where(kvp => kvp.Value.Count > 1).Select(kvp => kvp.Key).ToList();
                        if (multipleSelectTours.Any()){
                            var sb = new StringBuilder("Folgende Touren wurden mehrfach ausgewählt. Dies kann zu Inkonsistenzen bei der Adressliste für das Nachfahren mit dem Tablet führen:\r\n");
                            sb.AppendLine(multipleSelectTours.Select(x => x.Name).ToList().ToStringList(';'));
                            sb.AppendLine("Wollen Sie trotzdem fortfahren?");

                            // The default is Yes, and Dispatcher.Invoke blocks the worker until
                            // the user answers.
                            var result = MessageBoxResult.Yes;

                            this.Dispatcher.Invoke(() => {
                                result = MessageBox.Show(sb.ToString(), "Mehrfache Tourenauswahl erkannt!", MessageBoxButton.YesNo);
                            });

                            if (result == MessageBoxResult.No){
                                statusbar.DisplayMessage("Vorgang abgebrochen", false);
                                // Nothing has been changed yet at this point; finally still closes
                                // the wait dialog.
                                return;
                            }
                        }

                        statusbar.DisplayMessage("Tourzuordnungen werden auf Sammelstellen übertragen", false);
                        int count = 0;
                        HashSet<CollectionPoint> changedPoints = new HashSet<CollectionPoint>();

                        foreach (var kvp in assignments){
                            // Open sequences of this tour, keyed by (point id, tour id, sequence).
                            // UpdateTourAssignments removes every key it reuses, and ToDictionary
                            // throws if two sequences share a key.
                            var existingSequencesDict = Impl.Instance.Resources.GetTourSequences(kvp.Key)
                                .Where(ts => fractionsToBeSynchronized.Contains(ts.Tour.FirstFraction) && (ts.ValidUntil == null || ts.ValidUntil >= DateTime.Now))
                                .ToDictionary(x => (((IdObject)x.Point).Id, ((IdObject)x.Tour).Id, x.Sequence));

                            foreach (KeyValuePair<Cluster, List<CollectionPoint>> subKvp in kvp.Value){
                                foreach (CollectionPoint cp in subKvp.Value){
                                    UpdateTourAssignments(cp, subKvp.Key, existingSequencesDict, copyBinInfo, copyBinChipnumbers, copyBinDescription, copyLocationInfo, copyPickupInfo, copyCollectionPointService);
                                    changedPoints.Add(cp);
                                }
                            }

                            // What is left are open sequences of this tour that no assigned point
                            // reused. They are ended on the point's own matching entry, the same
                            // way as in the terminate handler.
                            foreach (TourSequence tourSequence in existingSequencesDict.Values){
                                TourSequence cpTourSequence = tourSequence.Point.TourSequences.FirstOrDefault(cpt => cpt.Tour == tourSequence.Tour && cpt.Sequence == tourSequence.Sequence && (cpt.ValidUntil == null || cpt.ValidUntil >= DateTime.Now));
                                if (cpTourSequence != null){
                                    cpTourSequence.ValidUntil = DateTime.Now;
                                    changedPoints.Add(tourSequence.Point);
                                }
                            }

                            // Progress counts tours, not points.
                            statusbar.DisplayProgress(count++, assignments.Keys.Count);
                        }

                        Impl.Instance.Resources.TerminateOrphanTourSequences();

                        statusbar.DisplayMessage("Tourzuordnungen werden gespeichert", false);
                        // All points touched by updates or endings are saved in a single call
                        // after every tour is done.
                        Impl.Instance.Resources.SaveMany(changedPoints);

                        statusbar.DisplayMessage("Synchronisation abgeschlossen", false);
                        statusbar.DisplayProgress(100);

                    } catch (Exception ex) {
                        ExceptionXUI.Show("Fehler", ex);
                    } finally {
                        wait.DoClose();
                    }
                }));

                thread.Start();

            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

		/// <summary>
		/// Sends the ids of the selected clusters in selected items to
		/// AwmWebService.SyncContainerPlansBackToSap on a thread-pool task. The button stays
		/// disabled and the wait dialog open until the call ends. Because the await resumes on the
		/// UI thread, the finally block can safely touch the button. An exception from the task is
		/// rethrown at the await and shown. The early return for an empty selection also passes
		/// through finally, which closes the dialog and re-enables the button.
		/// </summary>
		private async void buttonSyncContainerPlansBackToSap_MouseUp(object sender, MouseButtonEventArgs e)
		{
			WaitXUI wait = null;

			try
			{
				wait = WaitXUI.Create("Daten werden übertragen", this);
				wait.Show();

				syncContainerPlansBackToSap.IsEnabled = false;

				var clusterIds = clusteringItems
					.Where(x => x.IsSelected)
					.SelectMany(x => x.Clusters)
					.Where(x => x.IsSelected)
					.Select(x => x.Cluster.Id)
					.ToList()
				;

				if (clusterIds.Count == 0)
				{
					MessageBox.Show("Bitte mindestens ein Abfuhrgebiet auswählen.", "Keine Abfuhrgebiete ausgewählt", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}

				await System.Threading.Tasks.Task.Run(async () => {
					// The prefix switches between singular and plural text by count. For example,
					// 3 ids give "3 Abfuhrgebiete werden übertragen", and each step the service
					// reports is appended after a colon.
					var statusMessagePrefix = $"{clusterIds.Count} {(clusterIds.Count == 1 ? $"Abfuhrgebiet wird" : $"Abfuhrgebiete werden")} übertragen";

					statusbar.DisplayMessageAndProgress($"{statusMessagePrefix}…", 10);
					await new AwmWebService().SyncContainerPlansBackToSap(
						clusterIds,
						step => statusbar.DisplayMessage($"{statusMessagePrefix}: {step}", false)
					);
					statusbar.DisplayMessageAndProgress($"{clusterIds.Count} {(clusterIds.Count == 1 ? $"Abfuhrgebiet wurde" : $"Abfuhrgebiete wurden")} erfolgreich übertragen", 100);
				});

			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
				return;
			}
			finally
			{
				wait?.DoClose();

				syncContainerPlansBackToSap.IsEnabled = true;
			}

		}


		private void ExportProtocolFile(IEnumerable<CollectionPoint> changedPoints, IEnumerable<zalnetec.awm.Waste.Fraction> fractions, Dictionary<string, string> options, string filename) {
            
        }

        /// <summary>
        /// Joins the enabled parts with spaces in a fixed order: service description, location
        /// information, then pickup description. It returns an empty string when every option is
        /// off or every part is empty.
        /// </summary>
        private string GetPickupInfo(CollectionPoint cp, bool copyPickupInfo, bool copyLocationInfo, bool copyCollectionPointService){
            List<string> info = new List<string>();

            if (copyCollectionPointService && cp.Service != null){
                info.Add(cp.Service.Description);
            }

            if (copyLocationInfo && !string.IsNullOrEmpty(cp.LocationInformation)){
                info.Add(cp.LocationInformation);
            }

            if (copyPickupInfo && !string.IsNullOrEmpty(cp.PickupPointDescription)){
                info.Add(cp.PickupPointDescription);
            }

            return string.Join(" ", info);
        }

        /// <summary>
        /// Counts the point's vats that are not deleted or blocked, match the fraction, and fall in
        /// the assignment's selected intervals, grouped by volume and then by collections per year.
        /// Groups are listed in ascending volume, then ascending interval. For example, two 120
        /// vats at 52 and one 240 vat at 26 give "2x 120 wö,1x 240 14tg".
        /// </summary>
        private string GetBinInfo(CollectionPoint cp, ClusterCollectionPointAssignment assignment, zalnetec.awm.Waste.Fraction fraction, bool copyBinInfo){
            StringBuilder sb = new StringBuilder();

            // When the option is off, the result is an empty string, which the caller relies on
            // for combinedBinInfo.Length.
            if (!copyBinInfo)
                return sb.ToString();

            Dictionary<int, Dictionary<int, int>> containerCounts = new Dictionary<int, Dictionary<int, int>>();
            // An empty SelectedIntervals accepts every interval.
            foreach (CollectionVat vat in cp.Vats.Where(v => 
                (!assignment.SelectedIntervals.Any() || assignment.SelectedIntervals.Contains(v.CollectionsPerYear)) &&
                FractionHelper.IsEqualOrInHierarchy(v.Fraction, fraction) &&
                !v.IsDeleted && 
                !v.IsBlocked)
            ) {
                if (!containerCounts.ContainsKey(vat.Volume))
                    containerCounts.Add(vat.Volume, new Dictionary<int, int>());

                if (!containerCounts[vat.Volume].ContainsKey(vat.CollectionsPerYear))
                    containerCounts[vat.Volume].Add(vat.CollectionsPerYear, 0);

                containerCounts[vat.Volume][vat.CollectionsPerYear]++;
            }

            foreach (int size in containerCounts.Keys.OrderBy(x => x)) {
                foreach (int interval in containerCounts[size].Keys.OrderBy(x => x)) {
					// Values other than the listed ones get an empty label, so such an entry reads
					// like "1x 120 " before its comma.
					string intervalDescription = "";
                    switch (interval) {
						case 13:
							intervalDescription = "mntl.";
							break;
						case 26:
							intervalDescription = "14tg";
							break;
                        case 52:
                            intervalDescription = "wö";
                            break;
                        case 104:
                            intervalDescription = "2xwö";
                            break;
                        case 156:
                            intervalDescription = "3xwö";
                            break;
                        case 208:
                            intervalDescription = "4xwö";
                            break;
                        case 260:
                            intervalDescription = "5xwö";
                            break;
                    }

                    sb.AppendFormat("{0}x {1} {2},", containerCounts[size][interval], size, intervalDescription);
                }
            }


            // Removes the trailing comma left after the last entry.
            if (sb.Length > 0) {
                sb.Length--;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Chip numbers of matching vats that are not blocked or deleted, in vat order, joined with
        /// ToStringList and ','. Duplicates are kept, and the result is empty when the option is
        /// off.
        /// </summary>
        private string GetBinChipnumbers(CollectionPoint cp, zalnetec.awm.Waste.Fraction fraction, bool copyBinChipnumbers) {
			List<string> chipnumbers = new List<string>();
            if (copyBinChipnumbers){
                foreach (var vat in cp.Vats.Where(v => (FractionHelper.IsEqualOrInHierarchy(v.Fraction, fraction) && !v.IsBlocked && !v.IsDeleted))){
                    if (!string.IsNullOrEmpty(vat.Chipnumber)){
                        chipnumbers.Add(vat.Chipnumber);
                    }
                }
            }

			return chipnumbers.ToStringList(',');

        }

        /// <summary>
        /// Same vat filter as GetBinChipnumbers, but the HashSet drops repeated descriptions, so
        /// each text appears once; HashSet does not guarantee the order.
        /// </summary>
        private string GetBinDescriptions(CollectionPoint cp, zalnetec.awm.Waste.Fraction fraction, bool copyBinDescriptions) {
			HashSet<string> descriptions = new HashSet<string>();
            if (copyBinDescriptions){
                foreach (var vat in cp.Vats.Where(v => (FractionHelper.IsEqualOrInHierarchy(v.Fraction, fraction) && !v.IsBlocked && !v.IsDeleted))){
                    if (!string.IsNullOrEmpty(vat.Description)){
                        descriptions.Add(vat.Description);
                    }
                }
            }

			return descriptions.ToStringList(',');

        }


        /// <summary>
        /// Clears the cluster list at once, then loads the item's clusters on a background task and
        /// binds them through the Dispatcher. The task is counted in runningTasks so the apply and
        /// terminate handlers wait for it.
        /// </summary>
        private void listClusterings_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {

                this.listClusters.ItemsSource = null;
                object selectedItem = this.listClusterings.SelectedItem;

                if (selectedItem is ScenarioClusterSetItem scenarioClusterSet) {
                    Task.Factory.StartNew(() => {
                        lock (tasksLockObject) { runningTasks++; }
                        this.LoadClusters(scenarioClusterSet);
                        this.Dispatcher.Invoke(() => { this.listClusters.ItemsSource = scenarioClusterSet.Clusters; });
                        lock (tasksLockObject) { runningTasks--; }
                    });
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Builds an item's cluster list the first time it is needed; later calls only hide the
        /// wait label. Each cluster from the scenario's clusterings with this set name is wrapped
        /// with the item's current IsSelected and sorted by SequenceNumber. Assigning Clusters also
        /// wires the handler that keeps the item's flag in step. This runs on a worker thread, so
        /// the label is changed through the Dispatcher, and finally hides it in every case.
        /// </summary>
        private void LoadClusters(ScenarioClusterSetItem selectedItem) {
            try {
                if (selectedItem.Clusters == null) {
                    this.Dispatcher.Invoke(() => { this.waitLabel.Visibility = Visibility.Visible; });

                    Scenario scenario = null;
                    lock (scenarioLockObject) {
                        scenario = Impl.Instance.Resources.Get<Scenario>(selectedItem.ScenarioName);
                    }

                    var clusters = new List<SelectedCluster>();

                    foreach (Cluster cluster in scenario.Clusterings.Where(c => c.Name == selectedItem.ClusterSetName).SelectMany(x => x.Clusters)) {

                        SelectedCluster item = new SelectedCluster() {
                            Cluster = cluster,
                            IsSelected = selectedItem.IsSelected,
                        };

                        clusters.Add(item);
                    }

                    // The Clusters setter casts its value to BindingList, so a BindingList must be
                    // passed here.
                    selectedItem.Clusters = new BindingList<SelectedCluster>(clusters.OrderBy(x => x.Cluster.SequenceNumber).ToList());
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            } finally {
                this.Dispatcher.Invoke(() => { this.waitLabel.Visibility = Visibility.Collapsed; });
            }
        }

        private void buttonHideClusters_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                // Unchecks the highlighted clusters. Each change reaches the parent item through
                // its ListChanged handler, which recomputes the item's flag.
                this.listClusters.SelectedItems.Cast<SelectedCluster>().ToList().ForEach(c => c.IsSelected = false);
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void buttonSelectClusters_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                this.listClusters.SelectedItems.Cast<SelectedCluster>().ToList().ForEach(c => {
                    c.IsSelected = true;
                });
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// For each highlighted clustering, its clusters are loaded first so that setting
        /// IsSelected to false afterwards finds a list to push the value into.
        /// </summary>
        private void buttonHideClusterings_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                foreach (ScenarioClusterSetItem selectedClustering in this.listClusterings.SelectedItems.Cast<ScenarioClusterSetItem>()) {
                    Task.Factory.StartNew(() => {
                        lock (tasksLockObject) { this.runningTasks++; }
                        this.LoadClusters(selectedClustering);
                        selectedClustering.IsSelected = false;
                        this.Dispatcher.Invoke(() => { this.listClusters.ItemsSource = selectedClustering.Clusters; });
                        lock (tasksLockObject) { this.runningTasks--; }
                    });
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Same as the hide handler but checks the highlighted clusterings; after the tasks are
        /// started, the clusterings list is rebound to the same item list.
        /// </summary>
        private void buttonSelectClusterings_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                foreach (ScenarioClusterSetItem selectedClustering in this.listClusterings.SelectedItems.Cast<ScenarioClusterSetItem>()) {
                    Task.Factory.StartNew(() => {
                        lock (tasksLockObject) { this.runningTasks++; }
                        this.LoadClusters(selectedClustering);
                        selectedClustering.IsSelected = true;
                        this.Dispatcher.Invoke(() => { this.listClusters.ItemsSource = selectedClustering.Clusters; });
                        lock (tasksLockObject) { this.runningTasks--; }
                    });
                }
                this.Dispatcher.Invoke(() => { this.listClusterings.ItemsSource = this.clusteringItems; });
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Row of listClusterings. IsSelected is true when any of its loaded clusters is selected,
        /// and setting it selects or clears all of them.
        /// </summary>
        private class ScenarioClusterSetItem : PropertyChangedNotifier {

            private string clusterSetName = string.Empty;
            private string scenarioName = string.Empty;
            private BindingList<SelectedCluster> clusters;
            private bool isSelected;

            public string ClusterSetName {
                get => this.clusterSetName;
                set {
                    this.clusterSetName = value;
                    this.OnPropertyChanged(nameof(this.ClusterSetName));
                }
            }

            public string ScenarioName {
                get => this.scenarioName;
                set {
                    this.scenarioName = value;
                    this.OnPropertyChanged(nameof(this.ScenarioName));
                }
            }

            public IEnumerable<SelectedCluster> Clusters {
                get => this.clusters;
                set {
                    // Every assignment adds another ListChanged handler; LoadClusters assigns only
                    // once, while Clusters is null.
                    this.clusters = (BindingList<SelectedCluster>)value;
                    this.clusters.ListChanged += (object sender, ListChangedEventArgs args) => {
                        // The result is written to the field and not through the setter, which
                        // would push the value back down to every cluster. Only IsSelected changes
                        // of an item trigger the recount.
                        if (args.ListChangedType == ListChangedType.ItemChanged && args.PropertyDescriptor.Name == nameof(this.IsSelected)) {
                            this.isSelected = this.clusters.Any(x => x.IsSelected);
                            this.OnPropertyChanged(nameof(this.IsSelected));
                        }
                    };
                }
            }

            public bool IsSelected {
                get => this.isSelected;
                set {
                    this.isSelected = value;
                    if (this.clusters != null) {
                        // Each child's change fires the ListChanged handler, which recomputes the
                        // field from the children. After the loop it matches value whenever the
                        // list is not empty.
                        this.clusters.ForEach(x => x.IsSelected = value);
                    }
                    this.OnPropertyChanged(nameof(this.IsSelected));
                }
            }
        }

        /// <summary>
        /// Row of listClusters: a cluster plus its checkbox state, whose changes the parent
        /// ScenarioClusterSetItem listens to.
        /// </summary>
        private class SelectedCluster : PropertyChangedNotifier {
            private Cluster cluster;
            private bool isSelected;
            public Cluster Cluster {
                get => this.cluster;
                set {
                    this.cluster = value;
                    this.OnPropertyChanged(nameof(this.Cluster));
                }
            }
            public bool IsSelected {
                get => this.isSelected;
                set {
                    this.isSelected = value;
                    this.OnPropertyChanged(nameof(this.IsSelected));
                }
            }
        }
    }
}
