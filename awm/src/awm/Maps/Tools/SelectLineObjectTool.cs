/*
 * Lets the user pick a line object from a candidate list by clicking near it on the map. A click
 * searches the candidates within ClickRadius, stores the hit in SelectedObject and raises
 * Selected, or raises an error when nothing is close enough. When RenderSelected is on, the
 * selected line is drawn by a SelectedLineRenderer during map rendering.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools
{
    public class SelectLineObjectTool<T> : MapTool where T : LineObject
    {
        private SelectedLineRenderer renderer = new SelectedLineRenderer();

        public SelectLineObjectTool(IList<T> candidates) : this(candidates, "Streckenabschnitt auswählen")
        {
        }

        public SelectLineObjectTool(IList<T> candidates, string name)
            : base(name)
        {
            this.StartupHint = "Wählen Sie mit einem Klick den gewünschten Streckenabschnitt auf der Karte";
            this.Candidates = candidates;
            // By default the search is not set to first-hit mode; RenderSelected stays false, so
            // nothing is highlighted unless a caller turns it on.
            this.UseFirstHit = false;
            this.IsSelectEnabled = true;
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            Select(c);
        }

        public bool UseFirstHit { get; set; }
        public IList<T> Candidates { get; set; }
        public bool RenderSelected { get; set; }

        #region Select

        public bool IsSelectEnabled { get; set; }

        public T SelectedObject { get; set; }

        public event DataEventHandler<T> Selected;

        protected void OnSelected(T item)
        {
            if (Selected != null)
                Selected(this, item);
        }

        protected virtual void Select(LatLon c)
        {
            if (IsSelectEnabled == false)
                throw new Exception("Sie haben keine ausreichende Berechtigung um die Funktion 'Suchen bzw. Auswählen' zu verwenden!");

            // Assigned even when nothing is found, so a miss clears the earlier selection, and
            // Selected is not raised in that case.
            SelectedObject = GetNearestLine(c);

            if (SelectedObject != null)
            {
                OnSelected(SelectedObject);
            }
            else
            {
                this.OnError("Es konnte kein Punkt im Umkreis von {0} Metern gefunden werden", this.ClickRadius);
            }
        }

        #endregion

        #region GetNearest

        protected T GetNearestLine(LatLon position)
        {
            // UseFirstHit is inverted for the last argument, so the default false passes true.
            return GisExtensions.GetNearestLine<T>(position, Candidates, ClickRadius, null, !UseFirstHit);
        }

        protected IReadOnlyCollection<T> GetLinesInRange(LatLon position, double maxDistance)
        {
            // Uses the given distance instead of ClickRadius.
            return GisExtensions.GetLineNeighbours<T>(position, Candidates, maxDistance);
        }

        #endregion

        #region Render

        public override void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
            if (RenderSelected && SelectedObject != null)
                this.renderer.Render(graphics, rc, this.SelectedObject);
        }

        #endregion
    }
}
