using zalnetec.awm.Maps.Tools.Geographic.Regions;
using Zalnetec.Library.Data.Collections;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zennetia.SyraLor;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Maps.Tools.Transport.Trackings
{
    /// <summary>
    /// Removes all waypoints which are not within a certain region.
    /// </summary>
    public class RemoveWaypointsOutsideRegionTool<T> : DrawRegionTool where T : PointBase
    {
        private IPointBaseSequence<T> candidates;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveWaypointsOutsideRegionTool{T}"/> class with the <see cref="IPointBaseSequence{T}"/> <paramref name="candidates"/> to check.
        /// </summary>
        /// <param name="candidates">The <see cref="IPointBaseSequence{T}"/> to check.</param>
        public RemoveWaypointsOutsideRegionTool(IPointBaseSequence<T> candidates)
        {
            this.candidates = candidates;
            Name = "Wegpunkte außerhalb einer Region löschen";
            HelpPage = "Wegpunkte außerhalb einer Region löschen";
            StartupHint = "Wählen Sie die Region mit einzelnen Klicks. Verwenden Sie Alt + Klick zum Löschen aller Wegpunkte außerhalb der Region";
        }

        /// <summary>
        /// Uses Alt + Click to close the region and delete all <see cref="PointBase"/>s, which are not within that region.
        /// Sets a hint as status message in all other cases.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Alt))
            {
                // Points are gathered first and removed afterwards, so the sequence is not changed
                // during enumeration; an empty region list removes nothing and reports 0.
                CloseRegion(c); //region geschlossen
                List<T> removePoints = new List<T>();
                foreach (T item in candidates)
                {
                    if (!region.Contains(item.Position))
                        removePoints.Add(item);
                }
                candidates.Remove(removePoints);
                OnMessage("{0} Wegpunkte wurden gelöscht.", removePoints.Count);
                OnFinished();
            }
            else OnError("Verwenden Sie Alt + Klick zum Löschen der Wegpunkte außerhalb der Region");
        }
    }
}
