using System;

namespace zalnetec.awm.Planning
{
    /// <summary>
    /// Die Exception wird dann geworfen, wenn die Rhythmen nicht zueinander passen
    /// </summary>
    public class RhythmDoesNotMatchException : Exception
    {
        /// <summary>
        /// Only a message is passed on; no inner exception or rhythm values are kept.
        /// </summary>
        public RhythmDoesNotMatchException(string message) : base(message) {}
    }
}
