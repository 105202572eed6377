using zalnetec.awm.Gis.Geocoding.Services;
using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Gis.Geocoding
{
    /// <summary>
    /// Verschiebeoptionen.
    /// </summary>
    public enum PositionShiftMode
    {
        #region Keine Verschiebung

        /// <summary>
        /// Keine Verschiebung.
        /// </summary>
        [Description("")]
        None = -1,

        #endregion Keine Verschiebung

        /// <summary>
        /// nach links.
        /// </summary>
        [Description("nach links")]
        Left = 270,

        /// <summary>
        /// nach rechts.
        /// </summary>
        [Description("nach rechts")]
        Right = 90,

        /// <summary>
        /// nach oben.
        /// </summary>
        [Description("nach oben")]
        Up = 0,

        /// <summary>
        /// nach unten.
        /// </summary>
        [Description("nach unten")]
        Down = 180,
    }
}
