using System;
using zalnetec.awm.Geographic.Locations;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Simulations
{
    /// <summary>
    /// Entladung eines Simulationselements: Standort der Entladestelle und Dauer der Entladung.
    /// </summary>
    [FriendlyName("Die", "Entladestelle", "Die", "Entladestellen")]
    public class SimulationDump : IdObject
    {
        private Location location;
        public Location Location
        {
            get { return location; }
            set { SetDirty(location, value); location = value; OnPropertyChanged(nameof(Location)); }
        }

        private TimeSpan duration;
        public TimeSpan Duration
        {
            get { return duration; }
            set { SetDirty(duration, value); duration = value; OnPropertyChanged(nameof(Duration)); }
        }
    }
}
