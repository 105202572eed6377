/*
 * Map tool for pairing a selected collection point with a reference collection point. A plain
 * click selects a candidate through the base class. A following Ctrl+click finds the nearest
 * reference point through a KD tree and raises MappingCreated with the pair (candidate,
 * reference). Any other modified click only reports an error.
 */
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Controllers;
using zalnetec.awm.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Waste.CollectionPoints
{
    public class CollectionPointReferenceTool : SelectPointObjectTool<CollectionPoint>
    {
        private IEnumerable<CollectionPoint> references;
        private KDTree<CollectionPoint> tree;

        public CollectionPointReferenceTool(IEnumerable<CollectionPoint> candidates, IReadOnlyCollection<CollectionPoint> references) : base("Verknüpfung manuell wählen", candidates)
        {
            this.references = references;

            // The tree is built once from the references given to the constructor and is not
            // rebuilt, so later changes to that collection are not searched.
            tree = KDTree<CollectionPoint>.Construct(references);
            // Keeps the chosen candidate highlighted until a reference is picked.
            this.RenderSelected = true;
        }
        public event DataEventHandler<KeyValuePair<CollectionPoint, CollectionPoint>> MappingCreated;
        protected void OnMappingCreated(CollectionPoint candidate, CollectionPoint reference)
        {
            if (MappingCreated != null)
                MappingCreated(this, new KeyValuePair<CollectionPoint, CollectionPoint>(candidate, reference));
        }
        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            // A candidate must already be selected; this check comes before the modifier test.
            if (selectedObject == null)
            {
                OnError("Wählen Sie zuerst mit einem Klick eine Sammelstelle auf der Karte aus!");
                return;
            }

            if (IsKeyPressed(k, Keys.Control))
            {
                // Searches only the reference points, within ClickRadius of the click.
                CollectionPoint reference = tree.FindNearestNeighbor(c, false, ClickRadius);
                if (reference != null)
                {
                    // The selection is kept, so several Ctrl+clicks can raise several mappings for
                    // the same candidate.
                    OnMappingCreated(selectedObject, reference);
                }
                else
                {
                    OnError("Es wurde kein Referenzpunkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                }
            }
            else
            {
                OnError("Verwenden Sie Strg-Klick für eine Zuweisung");
            }
        }
    }
}
