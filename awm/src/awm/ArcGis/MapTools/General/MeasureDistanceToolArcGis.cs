/*
 * Map tool that measures the straight distance between two clicked points. A plain click sets the
 * start point as the selected object; a create click computes the distance from that start to the
 * clicked point and draws it on the map, labeled in meters. Deactivating the tool removes the
 * drawn measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;

namespace zalnetec.awm.ArcGis.MapTools.General
{
    public class MeasureDistanceToolArcGis : PointObjectToolArcGis<PointObject>
    {
        /// <summary>
        /// Passes a click radius of 0 and null to the base tool; selecting and creating are both
        /// permitted and enabled from the start.
        /// </summary>
        public MeasureDistanceToolArcGis(EsriRenderingService renderingService) : base("Entfernung messen", renderingService, 0, null)
        {
            HasSelectUac = true;
            HasCreateUac = true;
            IsSelectEnabled = true;
            IsCreateEnabled = true;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            RenderingService.RemoveMeasurementInformation();
        }

        protected override void SelectImplementation(MapPoint p, IList<PointObject> candidates)
        {
            // Selects a new point object at the click position; the candidates are not consulted.
            OnSelected(new List<PointObject> { new PointObject(p) });
        }

        protected override void CreateImplementation(MapPoint p)
        {
            // Exactly one selected start point is required; otherwise an error is reported and
            // nothing is drawn.
            if (SelectedObjects.Count != 1)
            { 
                OnError("Wählen Sie zuerst einen Startpunkt aus!");
                return;
            }

            var distance = ArcGisHelper.Distance(SelectedObjects.First().Location, p);
            // The label rounds to two decimals, so a distance of 123.456 is shown as "123.46m".
            RenderingService.AddMeasurementInformation(SelectedObjects.First().Location, p, $"{Math.Round(distance, 2)}m");
            RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
        }

        protected override string GetHint()
        {
            // A non-empty startupHint takes precedence over the default hint.
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;
            return "Mit Klick Startpunkt setzen oder verschieben und mit Shift + Klick Endpunkt setzen";
        }
    }
}
