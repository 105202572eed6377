/*
 * Map tool for area objects that hit-tests a click against the outline polygon of each entry in
 * Candidates. A plain click selects and an Alt click deletes, each only when its Is*Enabled flag
 * is set and then only when the matching Has*Uac flag allows it. Selection is reported through
 * Selected. Deletion asks DeleteRequested subscribers first and removes the hits from Candidates
 * only when they agree. Both actions reuse the same selectedObjects list as their hit buffer.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Polygon = zalnetec.awm.ArcGis.Objects.Polygon;

namespace zalnetec.awm.ArcGis.MapTools
{
    /// <summary>
    /// T must be an AreaObject so that GetCoordinates can supply the outline used for hit-testing.
    /// </summary>
    public abstract class AreaObjectToolArcGis<T> : AbstractMapToolArcGis where T : AreaObject
    {
        public event DataEventHandler<ICollection<T>> Selected;
        public event GenericBooleanEventHandler<ICollection<T>> DeleteRequested;

        /// <summary>
        /// The setter turns null into an empty list and raises Selected even when the new list is
        /// empty.
        /// </summary>
        public List<T> SelectedObjects
        {
            get => selectedObjects;
            set
            {
                if (value == null) value = new List<T>();
                selectedObjects = value;
                OnSelected(selectedObjects);
            }
        }
        /// <summary>
        /// Objects that select and delete test against; a confirmed delete removes its hits from
        /// this list.
        /// </summary>
        public List<T> Candidates = new List<T>();

        /// <summary>
        /// The Is*Enabled flags decide whether a modifier combination is acted on at all, while the
        /// Has*Uac flags are checked afterwards and produce an error message instead of silently
        /// ignoring the click.
        /// </summary>
        public bool IsSelectEnabled { get; set; } = false;
        public bool IsDeleteEnabled { get; set; } = false;
        public bool HasSelectUac { get; set; } = false;
        public bool HasDeleteUac { get; set; } = false;

        private protected List<T> selectedObjects = new List<T>();

        /// <summary>
        /// Passes default(int), so ClickRadius is 0; this tool hits by containment, not by
        /// distance.
        /// </summary>
        protected AreaObjectToolArcGis(string name, EsriRenderingService renderingService) :
            base(name, renderingService, default(int))
        {
        }

        // ToolActions............

        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();

            // Reads the live Keyboard.Modifiers at handling time rather than e.Modifiers; the
            // match is exact, so combinations such as Ctrl+Alt fall through both branches.
            if (Keyboard.Modifiers == ModifierKeys.None && IsSelectEnabled)
            {
                Select(e.Location);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
            {
                Delete(e.Location);
            }
        }

        public override void Deactivate()
        {
            // Deactivated is raised before the reset below, so its handlers still see the old
            // selection.
            base.Deactivate();
            // Resets the field to an empty list, so a select or delete that runs after
            // deactivation without a new selection being assigned starts from an empty selection.
            selectedObjects = new List<T>();
        }


        // SELECT.............

        protected void OnSelected(IList<T> items)
        {
            // Subscribers get the tool's own list instance, which the next select or delete clears
            // and refills in place.
            Selected?.Invoke(this, items);
        }

        protected void Select(MapPoint p)
        {
            if (!HasSelectUac)
            {
                OnError($"Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Selektieren'.");
                return;
            }

            SelectImplementation(p);
        }
        protected virtual void SelectImplementation(MapPoint p)
        {
            // The old selection is dropped even if this click hits nothing.
            selectedObjects.Clear();

            foreach (T areaObject in Candidates)
            {
                List<MapPoint> points = new List<MapPoint>();
                // Latitude/longitude pairs become WGS84 points with longitude as X and latitude as
                // Y.
                areaObject.GetCoordinates().ForEach(latLon => points.Add(new MapPoint(latLon.Lon, latLon.Lat)));
                Polygon polygon = new Polygon(points);

                // Every containing candidate is added, so overlapping areas give a multi-object
                // selection.
                if (ArcGisHelper.Contains(polygon, p)) // point in polygon
                    selectedObjects.Add(areaObject);
            }

            // Selected fires only on at least one hit, so a click on empty map leaves the
            // selection empty without notifying anyone.
            if (selectedObjects.Count > 0)
                OnSelected(selectedObjects);
        }


        // DELETE.............

        protected bool OnDeleteRequested(IList<T> items)
        {
            // With no subscriber this returns false and nothing is deleted; with several
            // subscribers the multicast call returns the last handler's result.
            return DeleteRequested != null && DeleteRequested(this, items);
        }

        protected void Delete(MapPoint p)
        {
            if (!HasDeleteUac)
            {
                OnError($"Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Löschen'.");
                return;
            }

            DeleteImplementation(p);
        }

        protected virtual void DeleteImplementation(MapPoint p)
        {
            // Delete reuses selectedObjects as its hit buffer, so a delete click overwrites the
            // current selection without raising Selected.
            selectedObjects.Clear();

            foreach (T areaObject in Candidates)
            {
                List<MapPoint> points = new List<MapPoint>();
                areaObject.GetCoordinates().ForEach(latLon => points.Add(new PointObject(latLon).Location));
                Polygon polygon = new Polygon(points);

                if (ArcGisHelper.Contains(polygon, p)) // point in polygon
                    selectedObjects.Add(areaObject);
            }

            // Hits are removed from Candidates only when there is at least one and the request was
            // approved.
            if (selectedObjects.Count > 0 && OnDeleteRequested(selectedObjects))
                Candidates.RemoveRange(selectedObjects);
        }

        // HELP...............

        protected override string GetHint()
        {
            // An explicitly set startupHint always wins over the generated text.
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            string hint = string.Empty;

            if (IsSelectEnabled)
            {
                // The first enabled action starts with "Mit" and each later one is joined with "
                // und mit".
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Klick selektieren";
            }
            if (IsDeleteEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Alt + Klick löschen";
            }

            if (!string.IsNullOrEmpty(hint))
            {
                // Every " und" before the last one becomes a comma. With only two actions there is
                // a single "und", so "Mit Klick selektieren und mit Alt + Klick löschen" stays
                // unchanged.
                int pos = hint.LastIndexOf("und", StringComparison.Ordinal);

                if (pos >= 0)
                    hint = hint.Substring(0, pos).Replace(" und", ",") + hint.Substring(pos);
            }

            return hint;
        }
    }
}
