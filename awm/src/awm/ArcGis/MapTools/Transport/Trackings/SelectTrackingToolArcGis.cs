using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Data.Collections;
using System.Collections.Generic;

namespace  zalnetec.awm.ArcGis.MapTools.Transport.Trackings
{
    /// <summary>
    ///     Kartentool, um Trackings zu selektieren
    /// </summary>
    public class SelectTrackingToolArcGis : LineObjectToolArcGis<Tracking>
    {
        #region Members

        /// <summary>
        /// Tree over all waypoints of all trackings, for nearest-point search within the click
        /// radius.
        /// </summary>
        private readonly zalnetec.awm.Data.KDTree<TrackingWaypoint> tree;
        /// <summary>
        /// Maps each waypoint back to its tracking. Add throws if the same waypoint object appears
        /// twice.
        /// </summary>
        private readonly Dictionary<TrackingWaypoint, Tracking> waypoints; 

        #endregion

        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="name">Anzeigename des Tools</param>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        /// <param name="trackings">Aufzeichnungen, die zur Auswahl stehen</param>
        public SelectTrackingToolArcGis(string name, EsriRenderingService renderingService, int clickRadius, IEnumerable<Tracking> trackings) : base(name, renderingService, clickRadius)
        {
            HelpPage = "Aufzeichnung_suchen";
            HasSelectUac = true;

            waypoints = new Dictionary<TrackingWaypoint, Tracking>();

            foreach (Tracking trk in trackings)
            {
                foreach (TrackingWaypoint w in trk)
                {
                    waypoints.Add(w, trk);
                }
            }

            tree = zalnetec.awm.Data.KDTree<TrackingWaypoint>.Construct(waypoints.Keys);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Führt das Selektieren im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected override void SelectImplementation(MapPoint p)
        {
            // A miss returns null, which is reported as an error instead of a selection.
            TrackingWaypoint waypoint = tree.FindNearestNeighbor(new PointObject(p).Position,true, ClickRadius);

            if (waypoint == null)
            {
                OnError("Es wurde kein Wegpunkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            Tracking tracking = waypoints[waypoint];

            // The result carries both the tracking and the waypoint that was hit.
            ValuePair<Tracking, TrackingWaypoint> result = new ValuePair<Tracking, TrackingWaypoint> { First = tracking, Second = waypoint };
            OnFinished(result);
        }

        #endregion
    }
}
