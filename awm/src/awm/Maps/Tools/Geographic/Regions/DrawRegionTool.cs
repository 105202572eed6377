/*
 * Map tool that draws a new region point by point. Each plain click appends the coordinate to a
 * region that is created on the first click. A click with the closing key appends one last point
 * and reports the region through OnFinished. An Alt+click removes the nearest point within the
 * click radius, and Render draws the points so far.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Waste.DumpLocations;
using Zennetia.SyraLor;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using zalnetec.awm.Geographic.Addresses;

namespace zalnetec.awm.Maps.Tools.Geographic.Regions
{
    public class DrawRegionTool : MapTool
    {
		private RegionRenderer renderer = new RegionRenderer();
		protected GeographicRegion region;

		public DrawRegionTool() : this(Keys.Shift) { }

        public DrawRegionTool(Keys closeRegionKey):base("Region erstellen")
        {
			// Alt is refused because KeyLeftMouseClick tests the closing key before Alt, so an Alt
			// closing key would close the region instead of deleting a point.
			if (closeRegionKey == Keys.Alt)
				throw new Exception("Die Taste ALT kann nicht zum Abschließen des Regionswerkzeugs verwendet werden, da diese Taste zum Löschen reserviert ist.");
			CloseRegionKey = closeRegionKey;
            StartupHint = "Mit einzelnen Klicks die Eckpunkte der Region erstellen. Mit " + CloseRegionKey.ToString() + " Klick die Region abschließen";
            HelpPage = "Regionen#Region_erstellen";
        }

		public Keys CloseRegionKey { get; set; }

		/// <summary>
		/// The first point creates the region with a default name and the active flag; later points
		/// are appended in click order.
		/// </summary>
		protected void AddToRegion(LatLon position)
		{
            if (region == null)
            {
                region = new GeographicRegion();
                region.Name = "Neue Region";
                region.IsActive = true;
            }

            region.Add(position);
        }

		protected void CloseRegion(LatLon position)
		{
			if(region== null)	
				throw new ValidationException("Die Region kann nicht abgeschlossen werden da keine Region erstellt wurde");

			// Two existing points are required, so with the closing point a finished region has at
			// least three; for example, two clicks and then a Shift+click give three.
			if (region.Count < 2)
				throw new ValidationException("Die Region muss mindestens 2 Punkte haben um abgeschlossen zu werden");
				
			region.Add(position);
		}

        public override void LeftMouseClick(Point p, LatLon c)
        {
            AddToRegion(c);
            OnMessage(StartupHint);
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            

            try
            {
                // The closing key is tested before Alt. A ValidationException from CloseRegion
                // becomes an error message, and the region is not finished.
                if (IsKeyPressed(k, CloseRegionKey))
                {
                    CloseRegion(c);
                    OnFinished(region);
                }
                else if (IsKeyPressed(k, Keys.Alt))
                {
                    Delete(c);
                }
                else
                {
                    OnError(StartupHint);
                }
            }
            catch (ValidationException ex)
            {
                OnError(ex.Message);
            }
            
        }

        private void Delete(LatLon c)
        {
            // Deletion needs more than two points, so the region never drops below two; with
            // exactly two points nothing is removed.
            if (region == null || region.Count <= 2)
            {
                OnError("Eine Region muss aus mindestens zwei Koordinaten bestehen!");
                return;
            }

            // GetNearest searches within ClickRadius. If its result is not among the region's
            // points, the index is -1 and the not-found message names the radius.
            LatLon point = SyralorHelper.GetNearest(c, region, ClickRadius);
            int index = region.IndexOf(point);
            if (index != -1)
            {
                region.RemoveAt(index);
                OnMessage("Die Koordinate wurde aus der Region entfernt.");
            }
            else
            {
                OnError("Es wurde kein Punkt zum Löschen im Umkreis von {0} Metern gefunden", ClickRadius);
            }

        }

        public override void Render(Graphics graphics, RenderContext rc)
        {
            if (region != null)
                renderer.Render(region, graphics, rc);
        }

     }
}
