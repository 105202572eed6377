/*
 * Merges two collection points of the same fraction. A plain click selects the first point through
 * the base selection logic. A Ctrl + click on a second point merges the first into it after a
 * yes/no confirmation and then deletes the first. The selection lives in the inherited
 * selectedObject field between the two clicks and is cleared after a merge. Every rejected step is
 * reported through OnError instead of throwing.
 */
using System.Collections.Generic;
using System.Drawing;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Logging;
using System;
using System.Windows.Forms;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using zalnetec.awm.Data;

namespace zalnetec.awm.Maps.Tools.Waste.CollectionPoints
{
    /// <summary>
    /// Tool for reduction of collection point positions
    /// </summary>
    public class MergeCollectionPointsTool : SelectPointObjectTool<zalnetec.awm.Waste.CollectionPoints.CollectionPoint>
    {
        #region Constructor

        /// <summary>
        /// candidates are the points the base tool can select from; RenderSelected is turned on for
        /// the chosen first point.
        /// </summary>
        public MergeCollectionPointsTool(IList<zalnetec.awm.Waste.CollectionPoints.CollectionPoint> candidates, ResourceManager resources) : base("Sammelstellen vereinen", candidates)
        {
            StartupHint = "Klicken Sie in die Nähe einer Sammelstelle um sie mit einer weiteren zu vereinen";
            HelpPage = "Sammelstellen_vereinen";
            this.resources = resources;
            RenderSelected = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// After the base selection, the user is told either to Ctrl + click the second point or
        /// that no point lies within ClickRadius metres.
        /// </summary>
        protected override void SelectImplementation(Zennetia.SyraLor.LatLon c)
        {
            base.SelectImplementation(c);

            if (selectedObject != null)
            {
                OnMessage("Klicken Sie mit Strg auf die zweite, zu vereinende Sammelstelle");
            }
            else
            {
                OnError("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden!", ClickRadius);
            }
        }

        #region Mouse Events

        public override void KeyLeftMouseClick(Point p, Zennetia.SyraLor.LatLon c, System.Windows.Forms.Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                var nearest = GetNearestPoint(c);
                

                if (nearest != null)
                {
                    // A merge needs a selected first point that differs from the clicked one, so
                    // clicking the selected point again is rejected.
                    if (selectedObject == null || selectedObject == nearest)
                    {
                        OnError("Wählen Sie zuerst ohne Strg eine andere Sammelstelle aus!");
                        return;
                    }

                    // Both fractions are checked for null before Equals is called on the first
                    // one.
                    if(selectedObject.Fraction == null || nearest.Fraction == null)
                    {
                        OnError("Beide Sammelstellen benötigen eine Fraktion damit sie vereint werden können!");
                        return;
                    }

                    if (!selectedObject.Fraction.Equals(nearest.Fraction))
                    {
                        OnError("Die Sammelstellen gehören nicht zur selben Fraktion!");
                        return;
                    }

                    if (MessageBox.Show(String.Format("Sind Sie sicher, dass Sie die Sammelstelle {0}\r\n mit der Sammelstelle {1}\r\n vereinen wollen?\r\nDie Sammelstelle {0} wird anschließend gelöscht!", selectedObject.ToString(), nearest.ToString()), "Sammelstellen vereinen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // selectedObject is merged into nearest with cumulative data merging and
                        // no position merge; nearest is kept, matching the confirmation text.
                        CollectionPointMerger.Merge(selectedObject, nearest, DataMergeStrategy.Cummulative, PositionMergeStrategy<CollectionPoint>.None, true);
                        selectedObject.Delete();
                        // Clearing the selection means the next Ctrl + click is rejected until a
                        // new point is picked; answering No keeps the selection for another
                        // attempt.
                        selectedObject = null;
                        return;
                    }
                }
                else
                {
                    OnError("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden!", ClickRadius);
                }
            }
            else
            {
                OnError("Verwenden Sie Strg + Klick zum Vereinen!");
            }
        }

        #endregion

        #endregion
    }
}
