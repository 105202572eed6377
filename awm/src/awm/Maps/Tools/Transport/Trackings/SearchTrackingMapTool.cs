/*
 * Finds which tracking a clicked waypoint belongs to. The constructor maps every waypoint to its
 * tracking and builds a KDTree over those waypoints. A Ctrl-click queries the tree within
 * ClickRadius and reports the tracking and the waypoint through OnFinished. The index is built
 * only once, so changes made to the trackings later are not reflected.
 */
using zalnetec.awm.Data;
using Zalnetec.Library.Data.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Zennetia.SyraLor;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Maps.Tools.Transport.Trackings
{
    /// <summary>
    /// Tool to search a <see cref="Tracking"/> with a map click.
    /// The result is a nearest waypoint with its containing tracking.
    /// The search radius is determined by <see cref="MapTool.ClickRadius"/>.
    /// </summary>
    public class SearchTrackingMapTool : MapTool
    {
        KDTree<TrackingWaypoint> tree;
        Dictionary<TrackingWaypoint, Tracking> waypoints;

        public SearchTrackingMapTool(IEnumerable<Tracking> candidates) : base("Aufzeichnung suchen")
        {
            HelpPage = "Aufzeichnung_suchen";
            StartupHint = "Verwenden Sie Strg + Klick um eine Aufzeichnung anhand eines Wegpunktes auf der Karte zu öffnen";
            waypoints = new Dictionary<TrackingWaypoint, Tracking>();
            {
                foreach (Tracking t in candidates)
                {
                    foreach (TrackingWaypoint w in t)
                        waypoints.Add(w, t);
                }
            }
            tree = KDTree<TrackingWaypoint>.Construct(waypoints.Keys);
        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                // The dictionary lookup below cannot miss, because the tree was built from exactly
                // the dictionary's keys.
                TrackingWaypoint found = tree.FindNearestNeighbor(c, true, ClickRadius);
                if (found != null)
                {
                    Tracking tracking = waypoints[found];
                    OnMessage("Wegpunkt {0} aus Aufzeichnung {1} gefunden!", tracking.IndexOf(found), tracking.Name);
                    ValuePair<Tracking, TrackingWaypoint> result = new ValuePair<Tracking, TrackingWaypoint>();
                    result.First = tracking;
                    result.Second = found;
                    OnFinished(result);
                }
                else
                    OnError("Es wurde kein Wegpunkt im Umkreis von {0} Metern gefunden!", ClickRadius);
            }
            else
                OnError(StartupHint);
        }
    }
}
