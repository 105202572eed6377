using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Punktarten
    /// </summary>
    public enum GeoceptPointType
    {
        /// <summary>
        /// GPS-Punkt
        /// </summary>
        GPS = 0,
        
        /// <summary>
        /// Container
        /// </summary>
        CONTAINER = 1, 

        /// <summary>
        /// Start der Sammelstrecke
        /// </summary>
        SECTION_START = 10,

        /// <summary>
        /// Ende der Sammelstrecke
        /// </summary>
        SECTION_END = 11, 

        /// <summary>
        /// Start der beidseitigen Sammelstrecke
        /// </summary>
        BOTHSIDES_START = 13, 

        /// <summary>
        /// Ende der beidseitigen Sammelstrecke
        /// </summary>
        BOTHSIDES_END = 14, 

        /// <summary>
        /// Vorwärts
        /// </summary>
        DRIVE_FORWARD = 15, 

        /// <summary>
        /// Rückwärts
        /// </summary>
        DRIVE_BACKWARD = 16, 

        /// <summary>
        /// Wenden
        /// </summary>
        DRIVE_UTURN = 17, 

        /// <summary>
        /// Rechts abbiegen
        /// </summary>
        TURN_RIGHT = 18, 

        /// <summary>
        /// Links abbiegen
        /// </summary>
        TURN_LEFT = 19, 

        /// <summary>
        /// Infopunkt
        /// </summary>
        INFO = 20,

        /// <summary>
        /// Start der rechtsseitigen Sammelstrecke
        /// </summary>
        RIGHTSIDE_START = 25, 

        /// <summary>
        /// Ende der rechtsseitigen Sammelstrecke
        /// </summary>
        RIGHTSIDE_END = 26, 
    }
}
