using System;
using zalnetec.awm.Geographic.Locations;

namespace zalnetec.awm.Optimizations.Solutions
{
    /// <summary>
    /// Beschreibung des Ergebnisses einer Optimierung
    /// </summary>

    [Serializable]
    public abstract class Solution
    {
        /// <summary>
        /// Every subclass must also be Serializable, since results travel inside ResultMessage.
        /// </summary>
        public TimeSpan Duration { get; set; }
    }
}
