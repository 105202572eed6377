/*
 * Configures how intersection points are drawn, reusing the waypoint render setting inherited from
 * the point base configuration. Size and color are exposed as separate XML-ignored properties.
 * Each setter replaces the whole render object with a new intersection-typed one and carries over
 * the other value. Rendering gives read-only access to the current render object.
 */
using System.Xml.Serialization;
using zalnetec.awm.Transport;
using Drawing = System.Drawing;

namespace zalnetec.awm.Configuration
{
    public class IntersectionConfiguration : PointBaseConfiguration
    {
        private int intersectionDistance = 25;

        public IntersectionConfiguration()
            : base()
        {
            // The constructor overrides the field's initial 25, so a new instance starts at 5.
            IntersectionDistance = 5;
            // This replaces the base default of a blue waypoint with a red, size-4 intersection
            // point.
            WaypointRendering = new PointBaseRenderConfiguration(PointBaseType.KREUZUNG, 4, Drawing.Color.Red);
        }

        /// <summary>
        /// Gets or sets the intersection distance, which tolerance measured in meters.
        /// </summary>
        /// <value>The distance.</value>
        public int IntersectionDistance
        {
            get
            {
                return intersectionDistance;
            }
            set
            {
                intersectionDistance = value;
                OnPropertyChanged("IntersectionDistance");
            }
        }

        [XmlIgnore()]
        public int IntersectionPointSize
        {
            get
            {
                return WaypointRendering.Size;
            }
            set
            {
                Drawing.Color color = WaypointRendering.Color;
                // Replacing the object rather than changing Size in place also raises the base
                // WaypointRendering notification.
                WaypointRendering = new PointBaseRenderConfiguration(PointBaseType.KREUZUNG, value, color);
                OnPropertyChanged("IntersectionPointSize");
            }
        }

        [XmlIgnore()]
        public Drawing.Color IntersectionPointColor
        {
            get
            {
                return WaypointRendering.Color;
            }
            set
            {
                int size = WaypointRendering.Size;
                // The size is carried over, e.g. setting Green on a red size-4 point yields a
                // green size-4 point.
                WaypointRendering = new PointBaseRenderConfiguration(PointBaseType.KREUZUNG, size, value);
                OnPropertyChanged("IntersectionPointColor");
            }
        }

        public PointBaseRenderConfiguration Rendering
        {
            get
            {
                return WaypointRendering;
            }
        }

        public override void Validate()
        {
        }
    }
}
