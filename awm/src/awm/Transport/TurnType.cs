using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Transport
{
    /// <summary>
    /// Abbiegetypen
    /// </summary>
    public enum TurnType
    {
        /// <summary>
        /// No turn information; never stored for an arc connection.
        /// </summary>
        NONE = -1,

        /// <summary>
        /// Straight ahead is zero and therefore the default turn type.
        /// </summary>
        STRAIGHT_AHEAD = 0,

        LEFT = 1,

        RIGHT = 2,

        UTURN = 3
    }
}
