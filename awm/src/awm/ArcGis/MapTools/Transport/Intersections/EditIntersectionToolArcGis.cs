/*
 * Edits intersections on the map by routing creation, moves and deletion through an
 * IntersectionController instead of setting positions directly. Selection is always permitted,
 * while create, move and delete follow the user's rights. Drawing stays off because HasDrawUac
 * keeps its default false. Each successful edit updates Candidates and the highlighted selection
 * the same way the base class does.
 */
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Intersections
{
    /// <summary>
    /// Provides Functionality to work with Intersections.
    /// </summary>
    public class EditIntersectionToolArcGis : PointObjectToolArcGis<Intersection>
    {
        private readonly IntersectionController controller;

        public EditIntersectionToolArcGis(EsriRenderingService renderingService, int clickRadius) : base("Kreuzungen bearbeiten", renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasMoveUac = Impl.Instance.IsUacAllowed("Intersections.Change");
            HasCreateUac = Impl.Instance.IsUacAllowed("Intersections.Create");
            HasDeleteUac = Impl.Instance.IsUacAllowed("Intersections.Delete");

            // The controller is created once here and shared by the create, move and delete
            // overrides.
            controller = new IntersectionController(Impl.Instance.Resources);
        }

        /// <inheritdoc />
        protected override void CreateImplementation(MapPoint p)
        {
            // The controller reports a nearby intersection through tooClose; in that case the
            // returned object is not used.
            var intersection = controller.AddIntersection(new PointObject(p).Position, ClickRadius, true, out var tooClose);

            if (tooClose)
            {
                OnError($"Es existiert bereits eine Kreuzung im Umkreis von {ClickRadius} Metern!");
                return;
            }

            // Marking it active and adding it to Candidates lets later clicks pick it; OnCreated
            // then makes it the sole selection.
            intersection.IsActive = true;
            Candidates.Add(intersection);
            OnCreated(intersection);
        }

        /// <inheritdoc />
        protected override void MoveImplementation(MapPoint p)
        {
            if (!SelectedObjects.Any())
            {
                OnError("Wählen Sie zuerst eine Kreuzung zum Verschieben aus!");
                return;
            }

            // Map updates are paused while the moves run; an exception here would leave them
            // disabled.
            RenderingService.MapUpdateDisabled = true;
            // Every selected intersection is sent to the same clicked position, and the controller
            // also receives ClickRadius.
            SelectedObjects.ForEach(obj =>
            {
                controller.MoveIntersection(obj, new PointObject(p).Position, ClickRadius);
            });
            RenderingService.MapUpdateDisabled = false;

            OnMoved(SelectedObjects);
        }

        /// <inheritdoc />
        protected override void DeleteImplementation(MapPoint p, IList<Intersection> candidates)
        {
            // Only unused intersections can be deleted, so the candidates argument is ignored.
            var (obj, _, _) = ArcGisHelper.GetNearestPoint(p, controller.GetUnusedIntersections().ToList(), ClickRadius);
            
            if (obj == null)
            {
                OnError($"Es wurde keine unbenutzte Kreuzung im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // Candidates and the highlight change only when the controller reports success;
            // otherwise the selection stays and no error is shown.
            if (controller.RemoveIntersection(obj, true))
            {
                // This removes from Candidates, not from the ignored candidates argument.
                Candidates.Remove(obj);
                selectedObjects = new LinkedList<Intersection>();
                RenderingService.RemoveHighlightedPoints(Owner ?? this, selectedColor);
            }
        }
    }
}
