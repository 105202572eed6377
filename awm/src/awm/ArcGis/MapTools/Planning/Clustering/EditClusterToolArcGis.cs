/*
 * Turns modifier-clicks on the map into edits of waste-collection clusters made of collection
 * points. MapClick sends each click to a select, add-point, move, delete or drawing action. The
 * drawing actions build a polygon in the shared region field one vertex at a time and show a
 * running summary. The polygon is finished in one of three ways: its points are added to the
 * single selected cluster, removed from it, or moved into a new cluster built from a tour supplied
 * by an event. SelectedClusters must be set from outside before most actions. After each change,
 * every distinct cluster set in allClusters is redrawn.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Esri.ArcGISRuntime.Geometry;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using MapPoint = zalnetec.awm.ArcGis.Objects.MapPoint;

namespace zalnetec.awm.ArcGis.MapTools.Planning.Clustering
{
	public class EditClusterToolArcGis : PointObjectToolArcGis<CollectionPoint>
	{
		/// <summary>
		/// Receives every cluster from allClusters that contains the selected collection point,
		/// together with that point.
		/// </summary>
		public delegate void ClustersFoundHandler(EditClusterToolArcGis sender, ICollection<Cluster> foundClusters, CollectionPoint selectedCollectionPoint);

		/// <summary>
		/// Caller's list, used to report which clusters hold a selected point, for deleting from
		/// all clusters, as the "other clusters" when a region is closed, and to find the cluster
		/// sets to redraw.
		/// </summary>
		private readonly List<Cluster> allClusters;

		/// <summary>
		/// Die Region, die vom Nutzer gezeichnet wird.
		/// An ihr merkt sich das Tool auch, welche Sammelstellen gerade drin sind/hinzugefügt wurden.
		/// </summary>
		private GeographicRegion region;
		/// <summary>
		/// Asked what to do with points already held by other clusters; its tuple gives the mode,
		/// the other clusters to keep and whether to remember the mode.
		/// </summary>
		private readonly ClusterAssignmentModeRequestedEventHandler assignmentModeRequestedEventHandler;

		public ClusteringController ClusteringController { get; set; }

		public ICollection<Cluster> SelectedClusters { get; set; }

		public bool ArcCategoryCanBeEmpty { get; set; }

		public EditClusterToolArcGis(EsriRenderingService renderingService, int clickRadius, List<Cluster> allClusters, bool arcCategoryCanBeEmpty,
			 ClusterAssignmentModeRequestedEventHandler assignmentHandler) : base("Abfuhrgebiet bearbeiten", renderingService, clickRadius)
		{
			// Selecting is always allowed, while the other rights come from permission checks;
			// moving and drawing share the same change permission.
			HasSelectUac = true;

			HasCreateUac = Impl.Instance.IsUacAllowed("Clustering.Create");
			HasMoveUac = Impl.Instance.IsUacAllowed("Clustering.Change");
			HasDeleteUac = Impl.Instance.IsUacAllowed("Clustering.Delete");
			HasDrawUac = Impl.Instance.IsUacAllowed("Clustering.Change");

			this.allClusters = allClusters;

			this.assignmentModeRequestedEventHandler = assignmentHandler;
			this.ArcCategoryCanBeEmpty = arcCategoryCanBeEmpty;
		}

		public override void Deactivate()
		{
			// The drawn polygon and its summary text are map overlays owned by this tool, so they
			// are cleared when the tool is switched off.
			base.Deactivate();

			// die gezeichnete Region nehmen wir wieder weg
			RenderingService.RemoveLayerItem(region);

			// den Text zur Fläche auch
			RenderingService.RemoveTextInformation();
		}

		/// <summary>
		/// Branches are tested in order, so a plain, Shift, Ctrl or Alt click reaches a drawing
		/// action only when the matching edit action is disabled.
		/// </summary>
		public override void MapClick(GeoViewTappedEventArgs e)
		{
			ShowHint();

			if (e.Modifiers == ModifierKeys.None && IsSelectEnabled)
			{
				Select(e.Location);
			}
			else if (e.Modifiers == ModifierKeys.Shift && IsCreateEnabled)
			{
				Create(e.Location);
			}
			else if (e.Modifiers == ModifierKeys.Control && IsMoveEnabled)
			{
				Move(e.Location);
			}
			else if (e.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
			{
				Delete(e.Location, false);
			}
			else if (e.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) && IsDeleteEnabled)
			{
				Delete(e.Location, true);
			}
			// Bereich zeichnen
			else if (e.Modifiers == ModifierKeys.None && IsDrawEnabled)
			{
				Add(e.Location);
			}
			else if (e.Modifiers == ModifierKeys.Shift && IsDrawEnabled)
			{
				Close(e.Location);
			}
			else if (e.Modifiers == ModifierKeys.Alt && IsDrawEnabled)
			{
				Remove(e.Location);
			}
			else if (e.Modifiers == ModifierKeys.Control && IsDrawEnabled)
			{
				Extract(e.Location);
			}
		}

		protected void FireClustersFound(ICollection<Cluster> clusters, CollectionPoint selectedCollectionPoint)
		{
			if (OnClustersFound != null)
			{
				OnClustersFound(this, clusters, selectedCollectionPoint);
			}
		}

		/// <summary>
		/// After the base class picks the nearest object, only the first selected point is used,
		/// and the clusters containing it are reported through the event and a message.
		/// </summary>
		protected override void SelectImplementation(MapPoint p, IList<CollectionPoint> candidates)
		{
			base.SelectImplementation(p, candidates);

			// Wurde eine Sammelstelle gefunden, ...
			if (SelectedObjects.Any())
			{
				var selectedObject = SelectedObjects.First();

				// ... ermittle alle Objekte, die zu der Sammelstelle gehören, ...
				var clusters = allClusters.Where(cluster => cluster.Contains(selectedObject)).ToList();

				// .. falls die Sammelstelle in mindestens einem Gebiet enthalten ist
				if (clusters.Count > 0)
				{
					// ... feuere den Event...
					FireClustersFound(clusters, selectedObject);

					// ...und lass noch einen Text ausgeben
					if (clusters.Count == 1)
					{
						OnMessage("Die Sammelstelle '" + selectedObject.Address + "' ist in der Tour " + clusters.First().Name + " enthalten.");
					}
					else
					{
						OnMessage("Die Sammelstelle '" + selectedObject.Address + "' ist in  " + clusters.Count + " Touren enthalten.");
					}
				}
				else
				{
					OnError("Diese Sammelstelle '" + selectedObject.Address + "' ist keiner Tour zugeordnet.");
				}
			}
		}

		/// <summary>
		/// Adds the nearest addable collection point of the scenario to each selected cluster that
		/// accepts it, asking the user how to handle points that other clusters already hold.
		/// </summary>
		protected override void CreateImplementation(MapPoint p)
		{
			if (SelectedClusters == null || !SelectedClusters.Any())
			{
				OnError("Es wurde kein Abfuhrgebiet ausgewählt!");
				return;
			}

			// Counts selected clusters that already hold, or would refuse, the nearest point they
			// contain; this tells "already in all clusters" apart from "nothing nearby".
			int clusterCountWithPoint = 0;

			var collectionPoints = SelectedClusters
				.SelectMany(x => x.CollectionPoints)
				.Distinct().ToList();


			// Nearest point already inside a selected cluster, within ClickRadius; it is only used
			// for feedback when nothing addable is found.
			var collectionPoint = ArcGisHelper.GetNearestPoint(p, collectionPoints, ClickRadius).Item1;

			//finde die nächste Sammelstelle außerhalb Schnittmenge allerCollectionPointsInClustersScenario x selectedClusters
			List<CollectionPoint> filteredCollectionPointsInClusters = new List<CollectionPoint>();
			foreach (var cluster in SelectedClusters)
			{
				// Candidates are scenario points not yet in this cluster that CanAdd accepts; they
				// are gathered over all selected clusters and de-duplicated below.
				var collectionPointsInClusterScenario = cluster.Set.Scenario.CollectionPoints.Except(cluster.CollectionPoints);
				var validCollectionPointsInClusterScenario = collectionPointsInClusterScenario.Where(cp => ClusterHelper.CanAdd(cp, cluster, true, ArcCategoryCanBeEmpty)).ToList();
				filteredCollectionPointsInClusters.AddRange(validCollectionPointsInClusterScenario);

				if (collectionPoint != null)
				{
					if (cluster.CollectionPoints.Contains(collectionPoint) || !ClusterHelper.CanAdd(collectionPoint, cluster, true, ArcCategoryCanBeEmpty))
					{
						clusterCountWithPoint++;
					}
				}
			}

			filteredCollectionPointsInClusters = filteredCollectionPointsInClusters.Distinct().ToList();

			var selectedCollectionPoint = ArcGisHelper.GetNearestPoint(p, filteredCollectionPointsInClusters, ClickRadius).Item1;

			if (selectedCollectionPoint == null)
			{
				if (collectionPoint != null)
				{
					OnSelected(new List<CollectionPoint> { collectionPoint });
				}

				// Example: two clusters are selected, both already hold the clicked point, and no
				// other addable point is near, so the count is 2 == 2 and the "already contained"
				// error is shown.
				if (clusterCountWithPoint == SelectedClusters.Count)
				{
					OnError("Alle ausgewählten Abfuhrgebiete enthalten die Sammelstelle bereits!");
				}
				else
				{
					OnError(string.Format("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden!", ClickRadius));
				}

				return;
			}

			OnSelected(new List<CollectionPoint> { selectedCollectionPoint });

			foreach (var cluster in SelectedClusters)
			{
				// Prüfe, ob eine Sammelstelle an der Position gefunden wurde und die Sammelstelle nicht bereits in diesem Cluster
				if (ClusterHelper.CanAdd(selectedCollectionPoint, cluster, true, ArcCategoryCanBeEmpty))
				{
					// Ermittle Sammelstellen, die in anderen Clustern des Clustersets enthalten sind
					var otherClusters = cluster.Set.Clusters.Except(SelectedClusters).ToList();
					// Only clusters of the same set that are not themselves selected count as
					// conflicts; the result's keys are shown to the handler.
					var pointsInClusters = ClusterHelper.GetPointsInClusters(otherClusters, new List<CollectionPoint>() { selectedCollectionPoint });

					//Wenn der Selected Cluster ein gültiges Intervall hat, sollen die SStellen dem kleinsten Cluster, dem intervall enspricht, hinzugefügt werden.
					List<int> intervals;
					// The point is added only if the cluster's interval selection is valid; the
					// intervals it returns are passed on to the assignment.
					if (ClusterHelper.IsValidIntervalSelection(cluster, new List<CollectionPoint> { selectedCollectionPoint }, out intervals))
					{

						if (pointsInClusters.Any())
						{
							// Cancel stands for "not decided yet". Any other remembered mode is
							// reused without asking, and in that case no other clusters are passed
							// to keep.
							var selectedMode = this.rememberedAssignmentMode;

							var otherClustersToStore = new List<Cluster>();

							if (selectedMode == ClusterAssignmentMode.Cancel)
							{
								// Rufe den Event des Handlers auf, der die Auswahl zum Umgang mit doppelten Punkten trifft
								var result = this.assignmentModeRequestedEventHandler("Die Sammelstelle ist bereits in anderen Abfuhrgebieten bzw. Touren enthalten!", pointsInClusters.Keys);

								// The answer is remembered only when the handler's third value is
								// true; otherwise the next conflict asks again.
								this.rememberedAssignmentMode =
									(result.Item3
									? result.Item1
									: ClusterAssignmentMode.Cancel);

								selectedMode = result.Item1;
								otherClustersToStore = result.Item2.ToList();
							}

							ClusterHelper.FilterAndAssignPoints(selectedMode, cluster, new List<CollectionPoint>() { selectedCollectionPoint }, pointsInClusters, otherClustersToStore, intervals);
						}
						else
						{
							cluster.Add(selectedCollectionPoint, intervals);
						}
					}
				}
			}

			// Several clusters may share one set, so each set is redrawn once.
			allClusters
				.Select(c => c.Set)
				.Distinct()
				.ForEach(clusterSet => RenderingService.UpdateLayerItem(clusterSet, true));
		}

		/// <summary>
		/// Löscht eine Sammelstelle aus einem Abfuhrgebiet.
		/// </summary>
		/// <param name="p">der Punkt, der als Definition für "wo ist die Sammelstelle" benutzt wird.</param>
		/// <param name="deleteFromAllClusters">True, wenn nicht nur im ausgewählten Abfuhrgebiet nach der Sammelstelle gesucht
		/// werden soll, sondern alles Abfuhrgebiete gemäß der Definition von allClusters.</param>
		private void Delete(MapPoint p, bool deleteFromAllClusters)
		{
			// Both Alt and Ctrl+Alt clicks come through here, so the permission is checked before
			// either deletion.
			if (!HasDeleteUac)
			{
				OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Löschen'.");
				return;
			}

			DeleteImplementation(p, deleteFromAllClusters);
		}

		/// <summary>
		/// Löscht eine Sammelstelle aus einem Abfuhrgebiet.
		/// </summary>
		/// <param name="p">der Punkt, der als Definition für "wo ist die Sammelstelle" benutzt wird.</param>
		/// <param name="deleteFromAllClusters">True, wenn nicht nur im ausgewählten Abfuhrgebiet nach der Sammelstelle gesucht
		/// werden soll, sondern alles Abfuhrgebiete gemäß der Definition von allClusters.</param>
		private void DeleteImplementation(MapPoint p, bool deleteFromAllClusters)
		{
			// A selected cluster is required even when deleting from all clusters.
			if (SelectedClusters == null || !SelectedClusters.Any())
			{
				OnError("Es wurde kein Abfuhrgebiet ausgewählt!");
				return;
			}


			var searchedClusters = deleteFromAllClusters ? allClusters : SelectedClusters;

			// The nearest point within ClickRadius is searched among the points of the searched
			// clusters only, not among the whole scenario.
			var collectionPoint = ArcGisHelper.GetNearestPoint(p,
				searchedClusters
					.SelectMany(x => x.CollectionPoints)
					.Distinct().ToList(), ClickRadius).Item1;

			if (collectionPoint != null)
			{
				OnSelected(new List<CollectionPoint> { collectionPoint });

				// The found point is removed from every searched cluster, whether or not that
				// cluster holds it.
				foreach (Cluster cluster in searchedClusters)
				{
					cluster.Remove(collectionPoint);
				}
			}

			allClusters
				.Select(c => c.Set)
				.Distinct()
				.ForEach(clusterSet => RenderingService.UpdateLayerItem(clusterSet, true));
		}

		/// <summary>
		/// Adds one polygon vertex and shows how much the enclosed points would add to the single
		/// selected cluster, plus the totals that would result.
		/// </summary>
		protected override void AddImplementation(MapPoint p)
		{
			if (SelectedClusters == null || SelectedClusters.Count != 1)
			{
				OnError("Es muss genau ein Abfuhrgebiet ausgewählt sein!");
				return;
			}

			if (this.region == null)
			{
				// The polygon is created on the first vertex and takes the cluster's colour with
				// alpha 100, so it stays see-through.
				this.region = new GeographicRegion
				{
					IsActive = true,
					Color = System.Drawing.Color.FromArgb(100, this.SelectedClusters.First().Color),
					IgnoreUserConfiguration = true
				};
			}

			// LatLon takes latitude first, so the map point's Y comes before X.
			this.region.Add(new LatLon(p.Y, p.X));

			var textPosition = new MapPoint(region.Extent.GetCenter());

			if (!textPosition.IsEmpty)
			{
				StringBuilder text = new StringBuilder();

				var cluster = SelectedClusters.First();
				// The empty copy works as a scratch cluster. It first holds only the enclosed
				// points for the "+" line, then also the cluster's current points for the "="
				// line, and the real cluster is never touched.
				var newSubcluster = cluster.CreateEmptyCopy(true);

				newSubcluster.Add(GetCollectionPointsInRegion());

				var additionalBins = newSubcluster.GetBins(cluster.Set.EffectiveDate, false).Count;
				// Weight and volume are divided by 1000 for the t and m³ labels; for example, 2500
				// gives 2.5.
				var additionalWeight = newSubcluster.FirstFractionWeight / 1000.0;
				var additionalVolume = newSubcluster.FirstFractionVolume / 1000.0;

				text.AppendFormat("+{0} Behälter {1} t {2} m³", additionalBins, additionalWeight.ToInvariantString(2), additionalVolume.ToInvariantString(2));

				if (newSubcluster.NormalizedWorkloadPerCollectionServiceAndLoader.Any())
				{
					foreach (var workloadPerCollectionService in newSubcluster.NormalizedWorkloadPerCollectionServiceAndLoader)
					{
						var collectionService = workloadPerCollectionService.Key;
						// Each group holds one service's normalized workload values, which are
						// summed into one line for that service.
						var totalNormalizedWorkload = workloadPerCollectionService.Select(x => x).Sum();

						text.AppendFormat("\r\n   {0} {1:0.00} LW", collectionService?.Name ?? "<KEIN SERVICE>", totalNormalizedWorkload);
					}
				}

				newSubcluster.Add(cluster.CollectionPoints);

				var totalBins = newSubcluster.GetBins(cluster.Set.EffectiveDate, false).Count;
				var totalWeight = newSubcluster.FirstFractionWeight / 1000.0;
				var totalVolume = newSubcluster.FirstFractionVolume / 1000.0;

				text.AppendFormat("\r\n={0} Behälter {1} t {2} m³", totalBins, totalWeight.ToInvariantString(2), totalVolume.ToInvariantString(2));

				if (newSubcluster.NormalizedWorkloadPerCollectionServiceAndLoader.Any())
				{
					var normalizedWorkloadPerLoader = newSubcluster.NormalizedWorkloadPerLoader;
					text.AppendFormat(" {0:0.00} LW", normalizedWorkloadPerLoader);
				}

				// Only one summary text is shown at a time, so the previous text is removed before
				// the new one is placed at the polygon's centre.
				RenderingService.RemoveTextInformation();
				RenderingService.AddTextInformation(textPosition, text.ToString());
			}

			RenderingService.UpdateLayerItem(this.region, true);
		}

		protected override void CloseImplementation(MapPoint p)
		{
			if (SelectedClusters == null || SelectedClusters.Count != 1)
			{
				OnError("Es muss genau ein Abfuhrgebiet ausgewählt sein!");
				return;
			}

			// Closing needs two existing vertices; the click itself adds a third, so the closed
			// area has at least three corners.
			if (region == null || region.Count < 2)
			{
				OnError("Es müssen mindestens zwei Punkte vorhanden sein, um den Bereich abzuschließen.");
				return;
			}

			AddImplementation(p);

			// Übernehme die Punkte. Sind welche doppelt, muss der Nutzer entscheiden
			var cluster = SelectedClusters.First();
			var stops = GetCollectionPointsInRegion();

			List<int> intervals;
			if (ClusterHelper.IsValidIntervalSelection(cluster, stops.ToList(), out intervals))
			{

				// Ermittle Sammelstellen, die in anderen Clustern des Clustersets enthalten sind
				var otherClusters = new List<Cluster>(allClusters);
				otherClusters.Remove(cluster);

				var pointsInClusters = ClusterHelper.GetPointsInClusters(otherClusters, stops);

				if (pointsInClusters.Count > 0)
				{
					var result =
						this.assignmentModeRequestedEventHandler("Einige Sammelstellen sind bereits in anderen Abfuhrgebieten vorhanden", pointsInClusters.Keys);

					var selectedMode = result.Item1;
					var otherClustersToStore = result.Item2.ToList();

					ClusterHelper.FilterAndAssignPoints(selectedMode, cluster, stops, pointsInClusters, otherClustersToStore, intervals);
				}
				else
				{
					cluster.Add(stops, intervals);
				}
			}

			OnFinished(region);

			allClusters
				.Select(c => c.Set)
				.Distinct()
				.ForEach(clusterSet => RenderingService.UpdateLayerItem(clusterSet, true));

			// setze die gezeichnete Region zurück
			region = null;
		}

		protected override void RemoveImplementation(MapPoint p)
		{
			if (SelectedClusters == null || SelectedClusters.Count != 1)
			{
				OnError("Es muss genau ein Abfuhrgebiet ausgewählt sein!");
				return;
			}

			// At least one vertex must exist; with the click added, the area then has two or more
			// vertices.
			if (region == null || !region.Any())
			{
				OnError("Es sind keine Punkte zum Entfernen vorhanden.");
				return;
			}

			AddImplementation(p);

			DoRemove();

			OnFinished(region);

			allClusters
				.Select(c => c.Set)
				.Distinct()
				.ForEach(clusterSet => RenderingService.UpdateLayerItem(clusterSet, true));

			// setze die gezeichnete Region zurück
			region = null;
		}

		/// <summary>
		/// Removes from the selected cluster every point whose position lies in the polygon. No
		/// CanAdd check is made here, and the removed points are returned so Extract can move them.
		/// </summary>
		private List<CollectionPoint> DoRemove()
		{
			var cluster = SelectedClusters.First();

			// Points are collected first and removed afterwards, so the cluster's collection is
			// not changed while it is being enumerated.
			var collectionPointsToRemove = new List<CollectionPoint>();
			foreach (var cp in cluster.CollectionPoints)
			{
				if (region.Contains(cp.Position))
				{
					collectionPointsToRemove.Add(cp);
				}
			}

			cluster.Remove(collectionPointsToRemove);

			return collectionPointsToRemove;
		}


		public delegate Tour ClusterExtractedEventHandler();

		/// <summary>
		/// Holds the user's remembered answer for the tool's lifetime; only the single-point add
		/// reads it.
		/// </summary>
		private ClusterAssignmentMode rememberedAssignmentMode = ClusterAssignmentMode.Cancel;

		public event ClustersFoundHandler OnClustersFound;

		/// <summary>
		/// With several subscribers, invoking the delegate returns the last subscriber's tour.
		/// </summary>
		public event ClusterExtractedEventHandler ClusterExtracting;

		public event Action ClusterCreated;

		private void Extract(MapPoint p)
		{
			if (!HasDrawUac)
			{
				OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Extrahieren'.");
				return;
			}

			ExtractImplementation(p);
		}

		/// <summary>
		/// Cuts the enclosed points out of the selected cluster and puts them into a new cluster
		/// created from a tour supplied through ClusterExtracting.
		/// </summary>
		protected virtual void ExtractImplementation(MapPoint p)
		{
			if (SelectedClusters == null || SelectedClusters.Count != 1)
			{
				OnError("Es muss genau ein Abfuhrgebiet ausgewählt sein!");
				return;
			}

			if (ClusterExtracting == null)
			{
				OnError("Diese Funktion steht derzeit nicht zur Verfügung.");
				return;
			}

			if (region == null || region.Count < 2)
			{
				OnError("Es müssen mindestens zwei Punkte vorhanden sein, um den Bereich abzuschließen.");
				return;
			}

			AddImplementation(p);

			// If no tour comes back, the method returns before anything is removed and the polygon
			// is kept, so the user can try again.
			var tour = ClusterExtracting?.Invoke();
			if (tour == null)
			{
				OnError("Es wurde keine gültige Tour übergeben!");
				return;
			}

			var removedCollectionPoints = DoRemove();

			var originalCluster = SelectedClusters.First();
			// The new cluster takes over the original's first-fraction settings and collections
			// per year before it is made active and given the removed points.
			var createdCluster = ClusteringController.CreateCluster(tour, null, false, true, false);

			createdCluster.FirstFraction = originalCluster.FirstFraction;
			createdCluster.FirstFractionWeightCalculationType = originalCluster.FirstFractionWeightCalculationType;
			createdCluster.FirstFractionStaticWeight = originalCluster.FirstFractionStaticWeight;

			createdCluster.CollectionsPerYear = originalCluster.CollectionsPerYear;
			createdCluster.IsActive = true;
			createdCluster.Add(removedCollectionPoints);

			if (ClusterCreated != null)
			{
				ClusterCreated();
			}

			OnFinished();

			allClusters
				.Select(c => c.Set)
				.Distinct()
				.ForEach(clusterSet => RenderingService.UpdateLayerItem(clusterSet, true));

			// setze die gezeichnete Region zurück
			region = null;
		}

		/// <summary>
		/// Requires a polygon and exactly one selected cluster. The scenario's points are tested in
		/// parallel, so a ConcurrentBag collects the results and their order is not fixed.
		/// </summary>
		private IReadOnlyCollection<CollectionPoint> GetCollectionPointsInRegion()
		{
			var cluster = SelectedClusters.First();

			var points = new ConcurrentBag<CollectionPoint>();

			Parallel.ForEach(cluster.Set.Scenario.CollectionPoints, cp =>
				{
					if (region.Contains(cp.Position) && ClusterHelper.CanAdd(cp, cluster, true, ArcCategoryCanBeEmpty))
					{
						points.Add(cp);
					}
				}
			);
			return points;
		}

		protected override string GetHint()
		{
			// A startup hint, when one is set, replaces the generated text.
			if (!string.IsNullOrEmpty(startupHint))
			{
				return startupHint;
			}

			var hint = string.Empty;

			if (IsSelectEnabled)
			{
				hint += hint == string.Empty ? "Mit" : " und mit";
				hint += " Klick selektieren";
			}
			if (IsCreateEnabled)
			{
				hint += hint == string.Empty ? "Mit" : " und mit";
				hint += " Shift + Klick hinzufügen";
			}
			if (IsMoveEnabled)
			{
				hint += hint == string.Empty ? "Mit" : " und mit";
				hint += " Strg + Klick verschieben";
			}
			if (IsDeleteEnabled)
			{
				hint += hint == string.Empty ? "Mit" : " und mit";
				hint += " Alt + Klick löschen und mit Strg + Alt + Klick aus allen Abfuhrgebieten löschen";
			}
			if (IsDrawEnabled)
			{
				hint += hint == string.Empty ? "Mit" : " und mit";
				hint += " Klick erstellen " +
						"und mit Shift + Klick zu Abfuhrgebiet hinzufügen " +
						"und mit Alt + Klick aus Abfuhrgebiet löschen " +
						"und mit Strg + Klick aus Abfuhrgebiet ausschneiden und als neues Abfuhrgebiet erstellen";
			}

			if (!string.IsNullOrEmpty(hint))
			{
				// Every " und" before the last "und" becomes a comma. For example, "Mit Klick
				// selektieren und mit Shift + Klick hinzufügen und mit Strg + Klick verschieben"
				// becomes "Mit Klick selektieren, mit Shift + Klick hinzufügen und mit Strg +
				// Klick verschieben".
				var last = hint.LastIndexOf("und", StringComparison.Ordinal);

				if (last >= 0)
				{
					hint = hint.Substring(0, last).Replace(" und", ",") + hint.Substring(last);
				}
			}

			return hint;
		}
	}
}
