using System;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Simulations
{
    /// <summary>
    /// Pause eines Simulationselements: Uhrzeit des Beginns und Dauer.
    /// </summary>
    [FriendlyName("Die", "Pause", "Die", "Pausen")]
    public class SimulationBreak : IdObject
    {
        private TimeSpan start;
        public TimeSpan Start
        {
            get { return start; }
            set { SetDirty(start, value); start = value; OnPropertyChanged(nameof(Start)); }
        }

        private TimeSpan duration;
        public TimeSpan Duration
        {
            get { return duration; }
            set { SetDirty(duration, value); duration = value; OnPropertyChanged(nameof(Duration)); }
        }
    }
}
