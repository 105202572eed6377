/*
 * On a keyed click, whatever keys are held, toggles the nearest waypoint of one tracking between
 * BEIDSEITIG and RECHTSSEITIG. Waypoints of any other type are never candidates.
 */
using System;
using System.Linq;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Maps.Tools.Transport.Trackings
{
	public class TrackingChangeCollectionSideTool : SelectPointObjectTool<TrackingWaypoint>
	{
		Tracking tracking;

		public TrackingChangeCollectionSideTool (Tracking t) : base("Sammelseite ändern")
		{
			this.tracking = t;
		}

		public override void KeyLeftMouseClick(System.Drawing.Point p, Zennetia.SyraLor.LatLon c, System.Windows.Forms.Keys k)
		{
			// Candidates is rebuilt on every click, because the base constructor used here sets
			// none and waypoint types change between clicks.
			Candidates = tracking.Where (w => w.Type == PointBaseType.BEIDSEITIG || w.Type == PointBaseType.RECHTSSEITIG).ToList ();
			TrackingWaypoint nearestPoint = GetNearestPoint (c);
			if (nearestPoint != null) {
				if (nearestPoint.Type == PointBaseType.RECHTSSEITIG) {
					nearestPoint.Type = PointBaseType.BEIDSEITIG;
				} else if (nearestPoint.Type == PointBaseType.BEIDSEITIG) {
					nearestPoint.Type = PointBaseType.RECHTSSEITIG;
				}
			}
			OnUpdateMap ();
		}
	}
}
