/*
 * Keeps a name index for each ClusterSet next to the base layer's own storage, so a cluster name
 * only has to be unique within its set and not across the whole layer. Clusters enter the index
 * through AddItem or when the database cache reports added items, and leave it through RemoveItem
 * or cache removals. On entry each cluster gets two callbacks bound to this layer: one checks a
 * proposed name and one moves the index entry after a rename. The inner dictionary for a set is
 * created the first time a cluster of that set arrives.
 */
using System;
using System.Collections.Generic;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Planning.Clustering;

namespace zalnetec.awm.Data.Layers
{
    public class ClusterLayer : DefaultLayer<Cluster>
    {
        /// <summary>
        /// The outer key is the cluster's Set and the inner key is its Name. A name may occur once
        /// per set, and a second Add of the same name in one set throws ArgumentException.
        /// </summary>
        private Dictionary<ClusterSet, Dictionary<string, Cluster>> clusterLayers = new Dictionary<ClusterSet, Dictionary<string, Cluster>>();

        /// <summary>
        /// A name counts as unique when the item's set has no index yet or its index has no entry
        /// under that name. The item's own current name therefore counts as taken.
        /// </summary>
        private bool IsNameUnique(Cluster item, string newName)
        {
            Dictionary<string, Cluster> clusterLayer;
            if (this.clusterLayers.TryGetValue(item.Set, out clusterLayer) && clusterLayer.ContainsKey(newName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This runs after the rename, so item.Name already holds the new name. The entry is
        /// re-added under that name only if the old name was found and removed; otherwise the index
        /// is left unchanged.
        /// </summary>
        private void HandleRename(Cluster item, string oldName)
        {
            Dictionary<string, Cluster> clusterLayer;
            if (this.clusterLayers.TryGetValue(item.Set, out clusterLayer))
            {
                if (clusterLayer.Remove(oldName))
                {
                    clusterLayer.Add(item.Name, item);
                }
            }
        }

        /// <summary>
        /// Both lambdas capture the item and read item.Set only when they are called. They are set
        /// to null again when the item leaves the index.
        /// </summary>
        public void RegisterUniqueNameEvents(Cluster item)
        {
            item.IsNameUnique = (newName) => IsNameUnique(item, newName);
            item.RenamedIdNameObject = (oldName) => HandleRename(item, oldName);
        }

        protected override void AddItem(Cluster item)
        {
            // A cluster without a set has no index to go into, so it is rejected before the base
            // layer sees it.
            if (item.Set == null)
            {
                throw new ArgumentException(
                    "Der Cluster wurde noch nicht zu einer Planungsvariante hinzugefügt und kann daher nicht zum Layer hinzugefügt werden!");
            }

            if (!this.clusterLayers.ContainsKey(item.Set))
            {
                this.clusterLayers[item.Set] = new Dictionary<string,Cluster>();  
            }

            // This throws if the set already holds a cluster with this name, so the callbacks are
            // not attached and base.AddItem is not reached.
            this.clusterLayers[item.Set].Add(item.Name, item);

            RegisterUniqueNameEvents(item);
            base.AddItem(item);
        }

        public override int AddMany(IReadOnlyCollection<Cluster> items)
        {
            return base.AddMany(items);
        }

        /// <summary>
        /// Repeats the index step of AddItem for items arriving from the database cache, after the
        /// base handler has processed them.
        /// </summary>
        protected override void Handle_DatabaseCache_ItemsAdded(IReadOnlyCollection<Cluster> items)
        {
            base.Handle_DatabaseCache_ItemsAdded(items);

            foreach (var item in items)
            {
                if (!this.clusterLayers.ContainsKey(item.Set))
                {
                    this.clusterLayers[item.Set] = new Dictionary<string, Cluster>();
                }

                this.clusterLayers[item.Set].Add(item.Name, item);
                RegisterUniqueNameEvents(item);
            }
        }

        /// <summary>
        /// Items whose set has no index keep their callbacks.
        /// </summary>
        protected override void Handle_DatabaseCache_ItemsRemoved(IReadOnlyCollection<Cluster> items)
        {
            base.Handle_DatabaseCache_ItemsRemoved(items);

            foreach (var item in items)
            {
                Dictionary<string, Cluster> clusterLayer;
                if (this.clusterLayers.TryGetValue(item.Set, out clusterLayer))
                {
                    clusterLayer.Remove(item.Name);
                    item.IsNameUnique = null;
                    item.RenamedIdNameObject = null;
                }
            }
        }

        /// <summary>
        /// Names are unique only within a set, so a lookup by name alone across the layer is
        /// refused.
        /// </summary>
        public override bool Exists(string name)
        {
            throw new NotSupportedException("Exists is not supported in the Cluster-Layer");
        }

        /// <summary>
        /// The index entry and callbacks are cleared before the base removal runs, whatever that
        /// removal returns.
        /// </summary>
        protected override bool RemoveItem(Cluster item)
        {
            if (clusterLayers.ContainsKey(item.Set))
            {
                clusterLayers[item.Set].Remove(item.Name);
                item.IsNameUnique = null;
                item.RenamedIdNameObject = null;
            }

            return base.RemoveItem(item);
        }
    }
}
