using zalnetec.awm.Maps.Tools.Geographic.Regions;
using Zalnetec.Library.Data.Collections;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zennetia.SyraLor;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Maps.Tools.Transport
{
    /// <summary>
    /// Removes all points of a <see cref="IPointBaseSequence{T}"/> in a certain region.
    /// Depending on <see cref="RemovableTypes"/> only special <see cref="PointBase"/> typed may been removed.
    /// </summary>
    public class RemovePointCloudTool<T> : DrawRegionTool where T : PointBase
    {
        private IPointBaseSequence<T> sequence;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemovePointCloudTool{T}"/> with the data <paramref name="sequence"/>.
        /// </summary>
        /// <param name="sequence"></param>
        public RemovePointCloudTool(IPointBaseSequence<T> sequence)
        {
            Name = "Punktwolken löschen";
            StartupHint = "Mit einzelnen Klicks die Region festlegen, in der Wegpunkte gelöscht werden sollen. Mit Alt + Klick die Region abschließen";
            // An empty list means every point inside the region is removed.
            RemovableTypes = new List<PointBaseType>();
            this.sequence = sequence;
            if (typeof(T) == typeof(TrackingWaypoint))
                HelpPage = "Aufzeichnung_bearbeiten#Punktwolken_löschen";
            else if (typeof(T) == typeof(PointRoutePoint))
                HelpPage = "Route_zum_Nachfahren_bearbeiten#Punktwolken_löschen";
        }

        /// <summary>
        /// Gets or sets the list of <see cref="PointBaseType"/>.
        /// Only <see cref="PointBase"/> with a type in <see cref="RemovableTypes"/> will been removed.
        /// If <see cref="RemovableTypes"/>.Count is 0, all points with in the region will be removed.
        /// </summary>
        public List<PointBaseType> RemovableTypes { get; set; }

        /// <summary>
        /// Uses Alt + Klick to close the region and remove the selected points.
        /// Sets a hint as status message if no Alt is pressed.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Alt))
            {
                try
                {
                    // CloseRegion comes first because the region used below is only complete after
                    // the closing click.
                    CloseRegion(c); //region geschlossen
                    List<T> removables = new List<T>();
                    foreach (T item in sequence)
                    {
                        if (region.Contains(item.Position))
                        {
                            // Points are gathered first and removed in one call afterwards, so the
                            // sequence is not changed while it is being enumerated.
                            if (RemovableTypes.Count == 0 || RemovableTypes.Contains(item.Type))
                                removables.Add(item);
                        }
                    }
                    sequence.Remove(removables);
                    OnFinished("Die Punkte innerhalb der Region wurden gelöscht");
                }
                catch (Exception e)
                {
                    // Errors, including those from CloseRegion, are shown as status messages and
                    // the tool does not finish.
                    OnError(e);
                }
            }
            else OnError("Verwenden Sie Alt + Klick zum Löschen der Wegpunkte in der Region");
        }
    }
}
