/*
 * Map tool that edits the points of an existing region in place. A plain click selects the point
 * nearest the click and remembers it with its index. A Control+click then moves that index to the
 * new coordinate and clears the selection, so every move needs a selection first. Shift+click
 * inserts a point on the nearest edge and selects it, Alt+click removes a point, and Render
 * circles the selected point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps.Rendering;
using Zennetia.SyraLor;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;

namespace zalnetec.awm.Maps.Tools.Geographic.Regions
{
    public class EditRegionTool : MapTool
    {
        private GeographicRegion region;
        /// <summary>
        /// Set by a plain click or an insert and cleared by Move. An index of -1 means no point is
        /// selected, and Move refuses to act then.
        /// </summary>
        private LatLon selectedPoint;
        private int selectedIndex = -1;

        public EditRegionTool(GeographicRegion region):base("Region bearbeiten")
        {
            this.region = region;
            HelpPage = "Regionen#Region_bearbeiten";
            StartupHint = "Punkte mit Strg + Klick verschieben, mit Shift + Klick hinzufügen, mit Alt + Klick Punkte löschen";

        }
    
        public override void LeftMouseClick(Point p, LatLon c)
        {
            // If no point lies within the radius, the index is -1 and Move will later report that
            // nothing is selected.
            selectedPoint = SyralorHelper.GetNearest(c, region, ClickRadius);
            selectedIndex = region.IndexOf(selectedPoint);
            if (selectedIndex == -1) 
            {
                if (region.Count < 2)
                {
                    OnMessage("Es wurde kein Punkt zur Korrektur gefunden");
                    return;
                }
            }
            else
            {
                OnMessage("Punkt ausgewählt, wählen Sie jetzt die neue Position");
            }  
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {                
            // Modifiers are checked in the order Shift, Control, Alt, and the first match wins. A
            // click with none of them does nothing.
            if(IsKeyPressed(k, Keys.Shift) ) //Region erweitern
                Create(c);
            else if (IsKeyPressed(k, Keys.Control) ) //Punkt verschieben
                Move(c);
            else if (IsKeyPressed(k, Keys.Alt))
                Delete(c);
        }

        private void Create(LatLon c)
        {
            double distance = 0;
            List<LatLon> latLonList= new List<LatLon>( region);
            // The first point is appended to a copy of the points so the closing edge from the
            // last point back to the first is also a candidate. The region itself is unchanged.
            latLonList.Add(region[0]);
            ValuePair<LatLon, LatLon> segment = SyralorHelper.GetNearestSegment(c, latLonList, out distance);
            if (distance <= ClickRadius)
            {
                // The new point is the point on the segment closest to the click, so it lies on
                // the existing edge rather than at the click.
                LatLon newPoint = MathUtil.ClosestPoint(c, segment.First, segment.Second);
                // For a segment from index 2 to 3 the point is inserted at 3, between them. For
                // the closing edge from the last index, say 4, back to 0, the else branch inserts
                // at 4 + 1 = 5, which is the end.
                if(region.IndexOf(segment.First) < region.IndexOf(segment.Second))
                    region.Insert(region.IndexOf(segment.Second), newPoint);
                else
                    region.Insert(region.IndexOf(segment.First)+1, newPoint);


                selectedPoint = newPoint;
                selectedIndex = region.IndexOf(newPoint);
                OnMessage("Es wurde ein neuer Punkt eingefügt");
            }
            else
                OnError("Es wurde kein Segment im Umkreis von {0} Metern gefunden, in dem ein neuer Punkt erstellt werden kann!", ClickRadius);
            
        }

        private void Move(LatLon c)
        {
            if (selectedPoint == LatLon.Empty || selectedIndex ==-1)
            {
                OnError("Wählen Sie zuerst einen Punkt zum Verschieben aus!");
                return;
            }
            
            // The point at the stored index is replaced by a new LatLon built from the click's
            // latitude and longitude.
            region[selectedIndex] = new LatLon(c.Lat, c.Lon); 
            OnMessage("Der Punkt wurde verschoben");
            selectedPoint = LatLon.Empty;
            selectedIndex = -1;

        }

        private void Delete(LatLon c)
        {
            // With two points or fewer deletion is refused, so the region always keeps at least
            // two.
            if (region.Count <= 2)
            {
                OnError("Eine Region muss aus mindestens zwei Koordinaten bestehen!");
                return;
            }

            LatLon point = SyralorHelper.GetNearest(c, region, ClickRadius);
            int index = region.IndexOf(point);
            if(index != -1 )
            {
                region.RemoveAt(index);
				selectedPoint = LatLon.Empty;
				OnMessage("Die Koordinate wurde aus der Region entfernt.");
            }
            else
            {
                OnError("Es wurde kein Punkt zum Löschen im Umkreis von {0} Metern gefunden", ClickRadius);
            }
            
        }

        public override void Render(Graphics graphics, RenderContext rc)
        {

            // render selected node
            if (selectedPoint.IsReallyValid())
            {
                // The selected point is converted to screen pixels and circled with a red ring 10
                // pixels across, centred on it.
                int x = 0, y = 0;
                rc.Map.LatLontoXY(out x, out y, selectedPoint);
                graphics.DrawEllipse(new Pen(Brushes.Red, 2), x - 5, y - 5, 10, 10);
            }

        }

    }
}
