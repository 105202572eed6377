using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using Zalnetec.Library;
using Zalnetec.Library.Configuration;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Validate checks nothing, so factors of zero or negative factors are stored as given.
    /// </summary>
    public class SimulationConfiguration : ConfigurationBase
    {
        public override void Validate()
        {
        }

        // Properties
        /// <summary>
        /// Standardeinstellungen für den Export der Simulationsergebnisse.
        /// </summary>
        public ClusterRouteSimulationResultSerializer.ClusterRouteSimulationResultExportConfiguration DefaultSimulationResultExportConfiguration { get; set; } = new ClusterRouteSimulationResultSerializer.ClusterRouteSimulationResultExportConfiguration();

        /// <summary>
        /// Congestion-Faktor für die Fahrt zum Standort.
        /// </summary>
        public double SimulationCongestionFactor { get; set; } = 1.0;

        /// <summary>
        /// Faktor der Fahrzeug-Richtgeschwindigkeit für die Fahrt zum Standort der im Fall einer Leerung gefahren wird.
        /// </summary>
        public double FactorMaxSpeedCollection { get; set; } = 3.0;

        /// <summary>
        /// Faktor der Fahrzeug-Richtgeschwindigkeit für die Fahrt zum Standort der im Fall 'keiner Leerung' gefahren wird.
        /// </summary>
        public double FactorMaxSpeedNoCollection { get; set; } = 5.0;

        /// <summary>
        /// Mindestgeschwindigkeit mit der Außerorts gefahren werden kann.
        /// </summary>
        public double MinSpeed { get; set; } = 1.0;

        /// <summary>
        /// Wenn ein 2. Lader dabei ist, dann wird die gesamte Fahrzeit für die Entladung um diesen Faktor gekürzt.
        /// </summary>
        public double SecondLoaderSavingRate { get; set; } = 0.75;

        /// <summary>
        /// Wenn ein 2. Lader dabei ist und das Sammelfahrzeug geteilt ist, dann ist die Zeitersparnis pro Entladestelle um diesen Faktor größer als mit nur einem Lader.
        /// </summary>
        public double SecondLoaderDividedCollectorSavingRate { get; set; } = 0.5;

        /// <summary>
        /// Legt fest, wie wichtig die Einhaltung von SJV-Fahrzeugeinsatzkosten für große und kleine Behälter im Vergleich zu anderen Faktoren ist.
        /// Default: 1
        /// </summary>
        public double SmallLargeVatEffortEvaluationFactor { get; set; } = 1.0;

        /// <summary>
        /// Tells whether or not the simulation is going to find the shortest route in terms of distance and time,
        /// or if it will rely strongly on the attributes of the roadnetwork. (e.g. 3 way bises are more 
        /// costly than 2 way bises, so when using intelligent routing, less 3-way bises will be driven and
        /// the routes will be designed to drive as much 2-way bises as possible. (without exceeding
        /// outer dimensions of bin lifters or predefined bins on bin lifters)
        /// </summary>
        public bool UseIntelligentRouting { get; set; } = true;
    }
}
