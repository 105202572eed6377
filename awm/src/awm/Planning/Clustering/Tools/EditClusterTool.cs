/*
 * A map tool that edits which collection points belong to a working set of clusters. A plain click
 * finds the clusters of the cluster set that contain the nearest collection point, makes them the
 * working set and raises FoundCluster. Alt+click removes the nearest point of the working clusters
 * from each of them. Shift+click adds the nearest eligible point to each working cluster that
 * accepts it. If that point already belongs to other clusters, the assignment-mode handler is
 * asked how to proceed, and its answer can be remembered for later clicks.
 */
using zalnetec.awm.Gis;
using Zalnetec.Library;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Planning.Clustering.Tools
{
    public class EditClusterTool : SelectPointObjectTool<CollectionPoint>
    {
        ClusterSet clustering;

        /// <summary>
        /// Asked when a point to add already belongs to other clusters. It returns the chosen mode,
        /// the dependent clusters, and whether to keep the mode for later clicks.
        /// </summary>
        ClusterAssignmentModeRequestedEventHandler assignmentModeRequestedEventHandler;

        public bool ArcCategoryCanBeEmpty { get; set; }

        Scenario scenario;
        /// <summary>
        /// The working set that Alt and Shift clicks edit. It starts as the clusters passed in and
        /// is replaced by every plain click that finds clusters.
        /// </summary>
        IEnumerable<Cluster> clusters;

        public EditClusterTool(Scenario scenario, ClusterSet clustering, IEnumerable<Cluster> selectedClusters, ClusterAssignmentModeRequestedEventHandler assignmentHandler, int clickRadius, bool arcCategoryCanBeEmpty)
            : base("Sammelstellen zu Abfuhrgebiet hinzufügen oder entfernen", scenario.CollectionPoints)
        {
            clusters = selectedClusters;
            this.scenario = scenario;
            assignmentModeRequestedEventHandler = assignmentHandler;
            StartupHint = "Shift+Klick zum Hinzufügen, Alt+Klick zum Entfernen";
            ArcCategoryCanBeEmpty = arcCategoryCanBeEmpty;
            this.clustering = clustering;
        }

        /// <summary>
        /// Cancel stands for "no mode remembered yet", so the handler is asked again.
        /// </summary>
        ClusterAssignmentMode rememberedAssignmentMode = ClusterAssignmentMode.Cancel;

        public event Action<ICollection<Cluster>> FoundCluster;

        /// <summary>
        /// Looks up which clusters of this cluster set contain the nearest collection point and
        /// makes them the working set.
        /// </summary>
        public override void LeftMouseClick(Point p, Zennetia.SyraLor.LatLon c)
        {
            CollectionPoint nearestCollectionPoint = GetNearestPoint(c);
            if (nearestCollectionPoint != null)
            {
                var list = clustering.Clusters.Where(cl => cl.Contains(nearestCollectionPoint)).ToList();
                if (list.Count > 0)
                {
                    OnFoundCluster(list);
                    clusters = list;
                    if (list.Count == 1) OnMessage("Die Sammelstelle '{0}' ist in der Tour " + list.First().Name + " enthalten", nearestCollectionPoint.Address);
                    else                 OnMessage("Es wurden {0} Touren gefunden", list.Count);
                }
                else OnError("Diese Sammelstelle '{0}' ist in keiner Tour zugeordnet", nearestCollectionPoint.Address);

            }
            else OnError("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden", ClickRadius);
        }

        protected void OnFoundCluster(ICollection<Cluster> clusters)
        {
            if (FoundCluster != null) FoundCluster(clusters);
        }

        /// <summary>
        /// Alt is checked first, so Alt+Shift removes; a click with neither key does nothing.
        /// </summary>
        public override void KeyLeftMouseClick(Point p, Zennetia.SyraLor.LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Alt))
            {
                HandleRemovePoint(c);
            }
            else if (IsKeyPressed(k, Keys.Shift))
            {
                HandleAddPoint(c);
            }
        }

        private void HandleRemovePoint(Zennetia.SyraLor.LatLon c)
        {
            // Only points already in a working cluster are candidates. Distinct counts a point
            // shared by several clusters once, and that point is then removed from each of them.
            var nearest = GisExtensions.GetNearestPoint(c, clusters.SelectMany(x => x.CollectionPoints).Distinct(), ClickRadius);
            if (nearest != null)
            {
                foreach (var cluster in clusters)
                {
                    cluster.Remove(nearest);
                }
            }
        }

        private void HandleAddPoint(Zennetia.SyraLor.LatLon c)
        {
            List<CollectionPoint> nearestPoints = new List<CollectionPoint>();
            foreach (var cluster in clusters)
            {
                // Candidates are scenario points not yet in the cluster that ClusterHelper.CanAdd
                // accepts, pooled over all working clusters.
                List<CollectionPoint> near = cluster.Set.Scenario.CollectionPoints.Except(cluster.CollectionPoints).Where(cp => ClusterHelper.CanAdd(cp,cluster,true,ArcCategoryCanBeEmpty)).ToList();
                nearestPoints.AddRange(near);
            }
            nearestPoints = nearestPoints.Distinct().ToList();

            var nearest = GisExtensions.GetNearestPoint(c, nearestPoints, ClickRadius);

            // The exception leaves the working clusters unchanged.
            if (nearest == null) throw new Exception($"Keine Sammelstelle im Umkreis von {ClickRadius} Metern gefunden!");

            foreach (var cluster in clusters)
            {
                // Checked again for each cluster, because the chosen point may be acceptable for
                // only some of them.
                if (ClusterHelper.CanAdd(nearest, cluster,true,ArcCategoryCanBeEmpty))
                {
                    // Looks only at clusters of the same set that are outside the working set.
                    var pointsInClusters = ClusterHelper.GetPointsInClusters(cluster.Set.Clusters.Except(clusters).ToList(), new List<CollectionPoint> { nearest });
                    List<int> selectedIntervals;
                    if (ClusterHelper.IsValidIntervalSelection(cluster, new List<CollectionPoint> { nearest }, out selectedIntervals))
                    {
                        if (pointsInClusters.Count > 0)
                        {
                            var mode = rememberedAssignmentMode;
                            var dependentClusters = new List<Cluster>();

                            // With a remembered mode, no question is asked and the dependent
                            // cluster list stays empty. Otherwise the handler is asked, which can
                            // happen once per cluster in this loop.
                            if (mode == ClusterAssignmentMode.Cancel)
                            {
                                var result = assignmentModeRequestedEventHandler("Die Sammelstelle ist bereits in anderen Abfuhrgebieten bzw. Touren enthalten!", pointsInClusters.Keys);
                                if(result.Item3)
                                    rememberedAssignmentMode = result.Item1;
                                else
                                    rememberedAssignmentMode = ClusterAssignmentMode.Cancel;

                                mode = result.Item1;
                                dependentClusters = result.Item2.ToList();
                            }


                            ClusterHelper.FilterAndAssignPoints(mode, cluster, new List<CollectionPoint> { nearest }, pointsInClusters, dependentClusters, selectedIntervals);
                        }
                        else
                        {
                            cluster.Add(nearest, selectedIntervals);
                        }
                    }
                }
            }
        }
    }
}
