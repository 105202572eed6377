/*
 * Map tool that finds which tours contain a clicked collection point. A click picks the nearest
 * point through the base tool and collects every cluster of the set that contains it. It then
 * raises FoundCluster with that list and whether Shift was held, and reports either the single
 * tour by name or the number of tours found. If no point is near enough, or the point is in no
 * cluster, it shows an error instead.
 */
using zalnetec.awm.Data;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Planning.Clustering.Tools
{
    public class SearchClusterTool : SelectPointObjectTool<CollectionPoint>
    {
        private KDTree<CollectionPoint> tree;
        private ClusterSet set;
        public SearchClusterTool(ClusterSet set, int clickRadius) : base("Tourzuordnung suchen", set.Scenario.CollectionPoints)
        {
            Name = "Abfuhrgebiet auwählen";
            StartupHint = "Klicken Sie auf eine Sammelstellen in der Karte um die entsprechende Tour in der Liste auszuwählen";
            this.set = set;
        }

        /// <summary>
        /// Holds the point from the last click, or null when none was found within the click
        /// radius.
        /// </summary>
        public CollectionPoint NearestPoint { get; private set; }

        public event Action<IReadOnlyCollection<Cluster>, bool> FoundCluster;

        protected void OnFoundCluster(IReadOnlyCollection<Cluster> clusters, bool activateEditTool)
        {
            if (this.FoundCluster != null)
            {
                this.FoundCluster(clusters, activateEditTool);
            }
        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            // Shift is passed to subscribers as activateEditTool; a plain left click comes through
            // LeftMouseClick with Keys.None and so never sets it.
            bool activateEditTool = this.IsKeyPressed(k, Keys.Shift);
            this.NearestPoint = this.GetNearestPoint(c);
            if (this.NearestPoint != null)
            {
                List<Cluster> clusters = this.set.Clusters.Where(cl => cl.Contains(this.NearestPoint)).ToList();
                if (clusters.Count > 0)
                {
                    // Subscribers are notified before the message and receive every matching
                    // cluster, since a point may belong to several tours.
                    this.OnFoundCluster(clusters, activateEditTool);
                    if (clusters.Count == 1)
                    {
                        this.OnMessage("Die Sammelstelle '{0}' ist in der Tour " + clusters.First().Name + " enthalten", this.NearestPoint.Address.ToString());
                    }
                    else
                    {
                        this.OnMessage("Es wurden {0} Touren gefunden", clusters.Count);
                    }
                }
                else
                {
                    this.OnError("Diese Sammelstelle '{0}' ist in keiner Tour zugeordnet", this.NearestPoint.Address.ToString());
                }
            }
            else
            {
                this.OnError("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden", this.ClickRadius);
            }
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            this.KeyLeftMouseClick(p, c, Keys.None);
        }
    }
}
