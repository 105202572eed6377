/*
 * An abstract base that holds one waypoint render setting, defaulting to a blue, size-4 waypoint.
 * It raises a change notification when that setting is replaced.
 */
using System.Drawing;
using Zalnetec.Library.Configuration;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Configuration
{
    public abstract class PointBaseConfiguration : ConfigurationBase
    {
        PointBaseRenderConfiguration waypointRendering = new PointBaseRenderConfiguration(PointBaseType.WEGPUNKT, 4, Color.Blue);

        public PointBaseRenderConfiguration WaypointRendering
        {
            get
            {
                return waypointRendering;
            }
            set
            {
                waypointRendering = value;
                // This fires only on replacement, not on changes made inside the existing render
                // object.
                OnPropertyChanged("WaypointRendering");
            }
        }
    }
}
