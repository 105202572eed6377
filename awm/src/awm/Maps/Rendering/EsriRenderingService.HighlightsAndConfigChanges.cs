/*
 * Keeps highlight graphics for line and point objects on one shared highlight overlay, and redraws
 * overlays when configuration events fire. Highlights are stored as owner object, then colour,
 * then element, mapped to its Graphic. Add calls reuse or create a graphic per element, restyle it
 * through UpdateHighlightedOverlay, append only the new graphics under lockObject and then bring
 * the overlay to the front. Remove and clear calls take graphics off the overlay and drop colour
 * and owner entries once they are emptied. Config handlers pick overlays by key type and re-render
 * them with UpdateOverlay in parallel, or pass road network keys to UpdateLayerItems.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Clustering;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Vehicles;
using System.Drawing;
using zalnetec.awm.Gis;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Maps.Rendering
{
	public partial class EsriRenderingService
    {
		/// <summary>
		/// The owner key groups highlights so one caller can clear its own set without touching
		/// another's, and the same element highlighted in two colours gets two separate graphics. A
		/// second call with an element and colour already stored reuses that graphic and only
		/// restyles it.
		/// </summary>
		public void AddOrUpdateHighlightedLines<T>(object businessObject, ICollection<T> addHighlight, Color color, double? thickness = default, bool renderArrows = true) where T : LineObject
		{
			// Colour is a dictionary key, so an empty colour is rejected rather than stored.
			if (businessObject is null || addHighlight is null || addHighlight.Count == 0 || color.IsEmpty)
				return;

			if (!highlightedLineObjects.TryGetValue(businessObject, out var highlightAll))
			{
				highlightAll = new Dictionary<Color, Dictionary<LineObject, Graphic>>();
				highlightedLineObjects[businessObject] = highlightAll;
			}
			if (!highlightAll.TryGetValue(color, out var highlight))
			{
				highlight = new Dictionary<LineObject, Graphic>();
				highlightAll[color] = highlight;
			}

			// New graphics are gathered here so they are added to the overlay in a single locked
			// AddRange.
			var addedGraphics = new List<Graphic>();

			foreach (var element in addHighlight)
            {
				if (element is not null)
                {
					// Reusing the stored graphic stops repeated calls from stacking duplicate
					// graphics on the overlay.
					if (!highlight.TryGetValue(element, out var graphic))
					{
						graphic = new Graphic();
						highlight[element] = graphic;

						addedGraphics.Add(graphic);
					}

					// Existing graphics are restyled too, so calling again with another thickness
					// or arrow setting updates them in place; thickness defaults to 6.
					UpdateHighlightedOverlay(element, graphic, color, thickness ?? 6, renderArrows);
				}
            }

			// Only the overlay's graphics list is changed under the lock; the nested dictionaries
			// are changed outside it.
			lock (lockObject)
				highlightedOverlay.Graphics.AddRange(addedGraphics);

			// Raises the overlay so highlights are drawn above the other overlays.
			BringToFront(highlightedOverlay);
		}

		/// <summary>
		/// Removes only the listed elements for this owner and colour; null elements and elements
		/// not stored here are skipped.
		/// </summary>
		public void RemoveHighlightedLines<T>(object businessObject, ICollection<T> removeHighlight, Color color) where T : LineObject
		{
			if (businessObject is null || removeHighlight is null || removeHighlight.Count == 0 || color.IsEmpty)
				return;

			if (highlightedLineObjects.TryGetValue(businessObject, out var highlightAll) && highlightAll.TryGetValue(color, out var highlight))
			{
				var removedGraphics = new List<Graphic>();

                foreach (var element in removeHighlight)
                {
                    if (element is not null && highlight.TryGetValue(element, out var graphic))
                    {
						highlight.Remove(element);
						removedGraphics.Add(graphic);
					}
                }

				lock (lockObject)
					highlightedOverlay.Graphics.RemoveRange(removedGraphics);

				// Pruning empty maps lets a later add or clear for this owner start from a clean
				// state.
				if (highlight.Count == 0)
				{
					highlightAll.Remove(color);
					if (highlightAll.Count == 0)
						highlightedLineObjects.Remove(businessObject);
				}
            }
		}

		/// <summary>
		/// Drops every graphic of one colour for the owner, leaving its other colours in place.
		/// </summary>
		public void RemoveHighlightedLines(object businessObject, Color color)
		{
			if (businessObject is null || color.IsEmpty)
				return;

			if (highlightedLineObjects.TryGetValue(businessObject, out var highlightAll) &&
				highlightAll.TryGetValue(color, out var highlight))
			{
				lock (lockObject)
					highlightedOverlay.Graphics.RemoveRange(highlight.Values);

				highlightAll.Remove(color);
				if (highlightAll.Count == 0)
					highlightedLineObjects.Remove(businessObject);
            }
		}

		/// <summary>
		/// Removes the owner's graphics in all colours at once.
		/// </summary>
		public void ClearHighlightedLines(object businessObject)
		{
			if (businessObject is null)
				return;

			if (highlightedLineObjects.TryGetValue(businessObject, out var highlightAll))
			{
				// Flattens colour maps into one list so a single locked RemoveRange covers them
				// all.
				var existingGraphics = highlightAll.Values.SelectMany(kvp => kvp.Values).ToList();
				lock (lockObject)
					highlightedOverlay.Graphics.RemoveRange(existingGraphics);

				highlightedLineObjects.Remove(businessObject);
			}
		}

		/// <summary>
		/// Selection highlight in the default colour (black, as the other selection highlights).
		/// </summary>
		public void SetHighlightedPoints<T>(object businessObject, ICollection<T> highlight) where T : PointObject
		{
			SetHighlightedPoints(businessObject, highlight, Color.Black);
		}

		/// <summary>
		/// Replace semantics: every graphic of this colour for the owner is removed first, so
		/// elements missing from the new collection lose their highlight. An empty collection just
		/// clears, because the add call returns early.
		/// </summary>
		public void SetHighlightedPoints<T>(object businessObject, ICollection<T> highlight, Color color, double? diameter = default, double? thickness = default) where T : PointObject
		{
			RemoveHighlightedPoints(businessObject, color);
			AddOrUpdateHighlightedPoints(businessObject, highlight, color, diameter, thickness);
		}

		/// <summary>
		/// Mirrors the line version, with the same reuse of stored graphics and the same pruning
		/// rules in the matching removes.
		/// </summary>
		public void AddOrUpdateHighlightedPoints<T>(object businessObject, ICollection<T> addHighlight, Color color, double? diameter = default, double? thickness = default) where T : PointObject
		{
			if (businessObject is null || addHighlight is null || addHighlight.Count == 0 || color.IsEmpty)
				return;

			if (!highlightedPointObjects.TryGetValue(businessObject, out var highlightAll))
			{
				highlightAll = new Dictionary<Color, Dictionary<PointObject, Graphic>>();
				highlightedPointObjects[businessObject] = highlightAll;
			}
			if (!highlightAll.TryGetValue(color, out var highlight))
			{
				highlight = new Dictionary<PointObject, Graphic>();
				highlightAll[color] = highlight;
			}

			var addedGraphics = new List<Graphic>();

			foreach(var element in addHighlight)
            {
				if (element is not null)
				{
					if (!highlight.TryGetValue(element, out var graphic))
					{
						graphic = new Graphic();
						highlight[element] = graphic;
						addedGraphics.Add(graphic);
					}

					// Diameter defaults to 20 and ring thickness to 3 when not given.
					UpdateHighlightedOverlay(element, graphic, color, diameter ?? 20, thickness ?? 3);
				}
			}

			lock (lockObject)
				highlightedOverlay.Graphics.AddRange(addedGraphics);

			BringToFront(highlightedOverlay);
		}

		/// <summary>
		/// Same behaviour as the line removal: unknown or null elements are ignored, and emptied
		/// maps are pruned.
		/// </summary>
		public void RemoveHighlightedPoints<T>(object businessObject, ICollection<T> removeHighlight, Color color) where T : PointObject
		{
			if (businessObject is null || removeHighlight is null || removeHighlight.Count == 0 || color.IsEmpty)
				return;

			if (highlightedPointObjects.TryGetValue(businessObject, out var highlightAll) && highlightAll.TryGetValue(color, out var highlight))
			{
				var removedGraphics = new List<Graphic>();

                foreach (var element in removeHighlight)
                {
					if (element is not null && highlight.TryGetValue(element, out var graphic))
                    {
						highlight.Remove(element);
						removedGraphics.Add(graphic);
					}

				}

				lock (lockObject)
					highlightedOverlay.Graphics.RemoveRange(removedGraphics);

				if (highlight.Count == 0)
				{
					highlightAll.Remove(color);
					if (highlightAll.Count == 0)
						highlightedPointObjects.Remove(businessObject);
				}
			}
		}

		/// <summary>
		/// Removes all point graphics of one colour for the owner and keeps the other colours.
		/// </summary>
		public void RemoveHighlightedPoints(object businessObject, Color color)
		{
			if (businessObject is null || color.IsEmpty)
				return;

			if (highlightedPointObjects.TryGetValue(businessObject, out var highlightAll) && 
				highlightAll.TryGetValue(color, out var highlight))
			{
				lock (lockObject)
					highlightedOverlay.Graphics.RemoveRange(highlight.Values);

				highlightAll.Remove(color);
				if (highlightAll.Count == 0)
					highlightedPointObjects.Remove(businessObject);
			}
		}

		/// <summary>
		/// Clears the owner's point highlights in every colour.
		/// </summary>
		public void ClearHighlightedPoints(object businessObject)
		{
			if (businessObject is null)
				return;

			if (highlightedPointObjects.TryGetValue(businessObject, out var highlightAll))
			{
				var existingGraphics = highlightAll.Values.SelectMany(kvp => kvp.Values).ToList();
				lock (lockObject)
					highlightedOverlay.Graphics.RemoveRange(existingGraphics);

				highlightedPointObjects.Remove(businessObject);
			}
		}

		/// <summary>
		/// The property name is not used, so any type change re-renders every collection point
		/// overlay.
		/// </summary>
		private void HandleCollectionPointTypeChanged(object sender, string propertyName)
		{
			// UpdateOverlay runs concurrently, once for each matching overlay key and its overlay.
			Parallel.ForEach(overlays.Where(k => k.Key is CollectionPointCollection), kvp => UpdateOverlay(kvp.Key, kvp.Value));
		}

		private void HandleCollectionPointConfigChanged(object sender, PropertyChangedEventArgs args)
        {
			// Collection point settings also reach cluster sets and scenarios; the three passes
			// run one after another, each in parallel.
			Parallel.ForEach(overlays.Where(k => k.Key is CollectionPointCollection), kvp => UpdateOverlay(kvp.Key, kvp.Value));
			Parallel.ForEach(overlays.Where(k => k.Key is ClusterSet), kvp => UpdateOverlay(kvp.Key, kvp.Value));
			Parallel.ForEach(overlays.Where(k => k.Key is Scenario), kvp => UpdateOverlay(kvp.Key, kvp.Value));
		}

		private void HandleNoteConfigChanged(object sender, PropertyChangedEventArgs args)
        {
			Parallel.ForEach(overlays.Where(k => k.Key is Note), kvp => UpdateOverlay(kvp.Key, kvp.Value));
		}

		private void HandleRegionConfigChanged(object sender, PropertyChangedEventArgs args)
		{
			Parallel.ForEach(overlays.Where(k => k.Key is GeographicRegion || k.Key is DumpLocation), kvp => UpdateOverlay(kvp.Key, kvp.Value));
		}

		private void HandleRoadNetworkConfigChanged(object sender, PropertyChangedEventArgs args)
		{
			// Properties listed in configPropertiesWithoutRedrawing need no redraw, so the change
			// is ignored.
			if (configPropertiesWithoutRedrawing.Contains(args.PropertyName))
				return;

			// The keys are copied to a list before being handed to UpdateLayerItems.
			UpdateLayerItems(overlays.Keys.Where(k => k is Transport.RoadNetworks.RoadNetwork).ToList(), true);
		}

		private void HandleIntersectionConfigChanged(object sender, PropertyChangedEventArgs args)
		{
			if (configPropertiesWithoutRedrawing.Contains(args.PropertyName))
				return;

			// Intersection changes also redraw road networks alongside intersection collections.
			UpdateLayerItems(overlays.Keys.Where(k => k is IntersectionCollection || k is Transport.RoadNetworks.RoadNetwork).ToList(), true);
		}

		private void HandleVehicleFleetConfigChanged(object sender, PropertyChangedEventArgs e)
		{
			// Fleet settings re-render every vehicle overlay.
			Parallel.ForEach(overlays.Where(k => k.Key is Vehicle), kvp => UpdateOverlay(kvp.Key, kvp.Value));
		}

		private void HandleScenarioConfigChanged(object sender, PropertyChangedEventArgs args)
		{
			// Scenario settings re-render cluster sets first, then scenarios.
			Parallel.ForEach(overlays.Where(k => k.Key is ClusterSet), kvp => UpdateOverlay(kvp.Key, kvp.Value));
			Parallel.ForEach(overlays.Where(k => k.Key is Scenario), kvp => UpdateOverlay(kvp.Key, kvp.Value));
		}
	}
}
