/*
 * Holds the scenario of a simulation as a data-layer object, and declares a delegate for showing a
 * tracking and the choice of speed calculation. The Scenario setter reports the change to the
 * layer base before storing the new value, then raises a property notification.
 */
using zalnetec.awm.Maps;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Protocols;
using zalnetec.awm.Simulations.Calculators;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using log4net;
using System.Windows;
using zalnetec.awm.Waste.Management;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace zalnetec.awm.Simulations
{
    public delegate void ShowTrackingHandler(zalnetec.awm.Transport.Trackings.Tracking tracking);

    /// <summary>
    /// Art der Berechnung der Simulationsgeschwindigkeiten.
    /// </summary>
    public enum SpeedCalculationMethod
    {
        /// <summary>
        /// This is the only member and its value is 0, so every unset value means AverageValues.
        /// </summary>
        AverageValues = 0
    }

    /// <summary>
    /// Simulation eines Planungsprojekts (Tabelle simulation, über id_scenario mit dem Szenario verknüpft).
    /// </summary>
    [Zalnetec.Library.Data.FriendlyName("Die", "Simulation", "Die", "Simulationen")]
    public class Simulation : Zalnetec.Library.Data.Layers.LayerObject
    {
        private Scenario scenario;

        public Scenario Scenario
        {
            get { return scenario; }
            // SetDirty receives both the old and the new value, so it must run before the field is
            // overwritten. The notification fires on every set, even when the value is unchanged.
            set { SetDirty(scenario, value); scenario = value; OnPropertyChanged(nameof(Scenario)); }
        }
    }
}
