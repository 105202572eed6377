using System.Windows;
using System.Windows.Media;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Management;
using System.Windows.Threading;
using Esri.ArcGISRuntime.UI.Controls;
using System.Runtime.InteropServices;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Locations;

namespace zalnetec.awm.Maps.Rendering
{
    public partial class EsriRenderingService
    {
        /// <summary>
        /// Rebuilds the map from scratch while keeping what is drawn: overlays, highlights and text
        /// labels are captured first, the map overlays are emptied, and everything is then
        /// re-added.
        /// </summary>
        public void Clear()
        {
            // Keys are copied before the dictionary is cleared so that UpdateLayerItems below
            // finds no overlay for them and creates fresh ones.
            List<LayerObject> overlayKeys = overlays.Keys.ToList();
            List<GraphicsOverlay> oldOverlays = overlays.Values.ToList();
            this.overlays.Clear();

            // clear existing items
            this.ClusterSetGraphics.Clear();
            this.CollectionPointGraphics.Clear();
            this.RoadNetworkGraphics.Clear();
            this.IntersectionGraphics.Clear();
            this.ScenarioGraphics.Clear();
            this.TrackingGraphics.Clear();

            // clear highlighted items
            var lineObjects = highlightedLineObjects.ToDictionary(x => x.Key, x => x.Value);
            var pointObjects = highlightedPointObjects.ToDictionary(x => x.Key, x => x.Value);
            this.highlightedLineObjects.Clear();
            this.highlightedPointObjects.Clear();

            // temp store text graphics to re-add later on
            var textGraphics = this.textOverlay.Graphics.Select(x => ((MapPoint)x.Geometry, (string)x.Attributes["display"])).ToList();

            if (MapView.GraphicsOverlays != null)
            {
                foreach (var overlay in MapView.GraphicsOverlays)
                {
                    overlay.Graphics.Clear();
                }

                foreach (var oldOverlay in oldOverlays)
                {
                    MapView.GraphicsOverlays.Remove(oldOverlay);
                }
            }
            
            // delegater for layer items
            UpdateLayerItems(overlayKeys, false);

            // update highlighted items
            foreach (var lineObjectList in lineObjects)
            {
                foreach (var item in lineObjectList.Value)
                {
                    // AddOrUpdateHighlightedLines restyles every line it is given, so the
                    // highlights are redrawn in full.
                    AddOrUpdateHighlightedLines(lineObjectList.Key, item.Value.Keys, item.Key);
                }
            }

            foreach (var pointObjectList in pointObjects)
            {
                foreach (var item in pointObjectList.Value)
                {
                    AddOrUpdateHighlightedPoints(pointObjectList.Key, item.Value.Keys, item.Key);
                }
            }

            // re-add text graphics
            foreach (var textGraphic in textGraphics)
            {
                this.AddTextInformation(textGraphic.Item1, textGraphic.Item2);
            }
        }

        /// <summary>
        /// The layer event handlers all go through the debounced paths, so a burst of events is
        /// drawn in one batch.
        /// </summary>
        private void Layer_ItemsAdded(ILayer sender, IEnumerable<LayerObject> addedItems)
        {
            UpdateLayerItems(addedItems.ToList(), false);
        }

        private void Layer_ItemPropertyChanged(LayerObject obj, string propertyName)
        {
            // Listed properties change nothing visible, so a redraw is skipped.
            if (this.propertiesWithoutRedrawing.Contains(propertyName)) { return; }
            this.UpdateLayerItems(new List<LayerObject> { obj }, false);
        }

        private void Layer_ItemsIsActiveChanged(IEnumerable<LayerObject> objects)
        {
            this.UpdateLayerItems(objects.ToList(), false);
        }

        private void Layer_ItemsRemoved(ILayer sender, IEnumerable<LayerObject> removedItems)
        {
            this.RemoveLayerItems(removedItems.ToList());
        }

        /// <summary>
        /// Add or update a layer to the graphics service, which maps all layer objects (e.g. <see cref="TourLocation"/>) to
        /// corresponding graphics that can be displayed on the map.
        /// </summary>
        /// <param name="obj">The layer object that should be added or updated.</param>
        /// <param name="forceUpdate">True, if the layer object should update independent of its visibility.</param>
        public void UpdateLayerItem<T>(T obj, bool forceUpdate = true) where T : LayerObject
        {
            this.UpdateLayerItems(new List<T> { obj }, forceUpdate);
        }

        /// <summary>
        /// Add or update multiple layer items. This method will batch updates and apply changes after a
        /// short delay. If you need to apply updates directly, use <see cref="Update(ICollection{LayerObject}, ParallelOptions, bool)"/> instead.
        /// </summary>
        /// <param name="objects">The layer objects that should be updated.</param>
        /// <param name="forceUpdate">True, if the layer object should update independent of its visibility.</param>
        public void UpdateLayerItems<T>(ICollection<T> objects, bool forceUpdate = true) where T : LayerObject
        {
            if (objects == null || !objects.Any()) { return; }
            // Null or empty input is ignored; otherwise the update is only queued, so graphics
            // appear after the debounce delay.
            this.DoDebounce(objects.ToList<LayerObject>(), forceUpdate);
        }

        /// <summary>
        /// The first element decides the kind of the whole batch.
        /// </summary>
        private void DoDebounce(ICollection<LayerObject> objects, bool forceUpdate)
        {
            if (objects.FirstOrDefault() is CollectionPoint)
            {
                // All collection points share one collection instance and so one overlay. Points
                // are only added here, so the collection keeps points from earlier batches until
                // they are removed.
                var coll = CollectionPointCollection.GetInstance();
                foreach (CollectionPoint cp in objects.Cast<CollectionPoint>())
                {
                    coll.CollectionPoints.Add(cp);
                }
                objects = new List<LayerObject> { coll };
            }
            else if (objects.FirstOrDefault() is Intersection)
            {
                var coll = IntersectionCollection.GetInstance();
                // Unlike collection points, intersections are cleared first, so the shared
                // collection holds only the latest batch.
                coll.Intersections.Clear();
                foreach (Intersection intersection in objects.Cast<Intersection>())
                {
                    coll.Intersections.Add(intersection);
                }
                objects = new List<LayerObject> { coll };
            }
            else if (objects.FirstOrDefault() is Cluster)
            {
                // Clusters are drawn through their sets; Distinct makes a set with several changed
                // clusters redraw once.
                objects = objects.Select(o => ((Cluster)o).Set).Distinct().Cast<LayerObject>().ToList();
            }

            // accumulate merges pending requests. Items are grouped by their force flag so forced
            // and unforced objects each update with their own setting.
            this.objectDebouncer.Debounce(
                (items, options) => Parallel.ForEach(
                    items.GroupBy(kvp => kvp.Value, kvp => kvp.Key),
                    options,
                    group => this.Update(group.ToList(), options, group.Key)),
                objects, forceUpdate, actionIsUpdate: true);
        }

        /// <summary>
        /// Add or update a list of layer items that share the same update mode. 
        /// This method will apply changes instantly and therefore does not use batching, which should be used instead if possible.
        /// </summary>
        /// <param name="objects">The layer objects that should be updated.</param>
        /// <param name="forceUpdate">True, if the layer items should update independent of their visibility.</param>
        private void Update(ICollection<LayerObject> objects, ParallelOptions options, bool forceUpdate = true)
        {
            // Every object gets its own overlay, keyed by the object in the overlays dictionary.
            Parallel.ForEach(objects, options, obj =>
            {
                if (obj == null) { return; }

                overlays.TryGetValue(obj, out var overlay);
                if (overlay == null)
                {
                    overlay = new GraphicsOverlay();

                    // add overlay to map
                    this.dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.MapView.GraphicsOverlays?.Add(overlay);
                        // New overlays go to the back so existing drawings stay on top.
                        this.BringToBack(overlay);
                    }));

                    // keep reference to overlay
                    this.overlays.TryAdd(obj, overlay);
                }

                // The overlay is created before this check, so it exists once map updates are
                // enabled again.
                if (!forceUpdate && MapUpdateDisabled) return;
                
                // update overlay
                this.UpdateOverlay(obj, overlay, forceUpdate, options);
            });
        }

        /// <summary>
        /// Remove a layer object graphics from the map display.
        /// </summary>
        /// <param name="obj">The layer object that should be removed.</param>
        public void RemoveLayerItem<T>(T obj) where T : LayerObject
        {
            this.RemoveLayerItems(new List<LayerObject> { obj });
        }

        /// <summary>
        /// Remove multiple layer object graphics from the map display.
        /// </summary>
        /// <param name="objects">A collection of layer objects that should be removed.</param>
        public void RemoveLayerItems<T>(ICollection<T> objects) where T : LayerObject
        {
            if (objects == null || !objects.Any()) { return; }

            // actionIsUpdate is false for removals; forceAction is false, so removal follows the
            // MapUpdateDisabled check in Remove.
            this.objectDebouncer.Debounce(
                (items, options) => Remove(items.Keys, options),
                objects, forceAction: false, actionIsUpdate: false);
        }

        /// <summary>
        /// Remove a list of layer items from the map rendering service,
        /// in case they don't have the active state anymore.
        /// </summary>
        /// <param name="objects">The layer objects that should be removed.</param>
        public void Remove(ICollection<LayerObject> objects, ParallelOptions options)
        {
            // While map updates are disabled, removals are dropped, not deferred.
            if (this.MapUpdateDisabled) return;

            if (objects.FirstOrDefault() is CollectionPoint)
            {
                // Collection points share one overlay, so removing the overlay would erase all of
                // them; instead the point leaves the collection and its graphics are hidden.
                var coll = this.overlays.Keys.FirstOrDefault(k => k is CollectionPointCollection) as CollectionPointCollection;
                foreach (CollectionPoint cp in objects.Cast<CollectionPoint>())
                {
                    if (coll != null && coll.CollectionPoints.Contains(cp))
                    {
                        coll.CollectionPoints.Remove(cp);
                    }

                    if (this.CollectionPointGraphics.TryRemove(cp, out var graphics))
                    {
                        graphics.ForEach(g => g.IsVisible = false);
                    }
                }
            }
            else if (objects.FirstOrDefault() is Intersection)
            {
                // Intersections share one overlay as well; only the single removed intersection is
                // taken out and hidden.
                var coll = this.overlays.Keys.FirstOrDefault(k => k is IntersectionCollection) as IntersectionCollection;
                foreach (Intersection intersection in objects.Cast<Intersection>())
                {
                    if (coll != null && coll.Intersections.Contains(intersection))
                    {
                        coll.Intersections.Remove(intersection);
                    }

                    if (this.IntersectionGraphics.TryRemove(intersection, out var graphics))
                    {
                        graphics.IsVisible = false;
                    }
                }
            }
            else
            {
                // Other objects own their overlay, so it is dropped from the dictionary and then
                // from the map on the UI thread.
                Parallel.ForEach(objects, options, obj =>
                {
                    // remove reference to overlay
                    if (obj != null && overlays.TryRemove(obj, out var overlay))
                    {
                        // remove overlay from map
                        this.dispatcher.BeginInvoke(new Action(() => MapView.GraphicsOverlays?.Remove(overlay)));
                    }
                });
            }
        }

        /// <summary>
        /// Update graphics overlay by converting the corresponding layer object 
        /// to one or multiple graphics.
        /// </summary>
        /// <param name="obj">The layer object for which the graphics representation should be updated.</param>
        /// <param name="overlay">The graphics overlay on which all graphics for the given layer object are stored on.</param>
        /// <param name="forceUpdate">True, if the layer items should update independent of their visibility.</param>
        private void UpdateOverlay(LayerObject obj, GraphicsOverlay overlay, bool forceUpdate = false, ParallelOptions options = null)
        {
            if (overlay == null) return;

            // For example, a Vehicle with Id 42 yields the overlay Id "Vehicle_42".
            overlay.Id = $"{obj.GetType().Name}_{obj.Id}";
            // Visibility always follows IsActive, even when no redraw happens below.
            overlay.IsVisible = obj.IsActive;

            // Inactive objects are redrawn only when forced, and nothing is drawn until the map
            // view has a valid measure.
            if ((forceUpdate || overlay.IsVisible) && this.MapView.IsMeasureValid)
            {
                // Some overloads take parallel options, so a default is made when the caller
                // passed none.
                if (options == null) options = new ParallelOptions();
                // Types not listed here keep an empty overlay.
                switch (obj)
                {
                    case ArcRoute arcRoute:
                        this.UpdateOverlay(arcRoute, overlay);
                        break;

                    case ClusterSet clusterSet:
                        this.UpdateOverlay(clusterSet, overlay, options);
                        break;

                    case CollectionPointCollection collectionPoints:
                        this.UpdateOverlay(collectionPoints, overlay, forceUpdate);
                        break;

                    case Waste.DumpLocations.DumpLocation dumpLocation:
                        this.UpdateOverlay(dumpLocation, overlay);
                        break;

                    case Geographic.Regions.GeographicRegion region:
                        this.UpdateOverlay(region, overlay);
                        break;

                    case IntersectionCollection intersections:
                        this.UpdateOverlay(intersections, overlay, forceUpdate);
                        break;

                    case Geographic.Notes.Note note:
                        this.UpdateOverlay(note, overlay);
                        break;

                    case PointRoute pointRoute:
                        this.UpdateOverlay(pointRoute, overlay);
                        break;

                    case RoadNetwork roadNetwork:
                        this.UpdateOverlay(roadNetwork, overlay, forceUpdate);
                        break;

                    case Scenario scenario:
                        this.UpdateOverlay(scenario, overlay);
                        break;

                    case TourLocation location:
                        this.UpdateOverlay(location, overlay);
                        break;

                    case Tracking tracking:
                        this.UpdateOverlay(tracking, overlay);
                        break;

                    case Vehicle vehicle:
                        this.UpdateOverlay(vehicle, overlay);
                        break;
                }
            }
        }
    }

}
