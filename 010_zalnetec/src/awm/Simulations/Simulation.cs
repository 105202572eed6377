using zalnetec.awm.Config;
using zalnetec.awm.Maps;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Import;
using zalnetec.awm.Planning.Crews;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Scenarios.Areas;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Planning.Validations;
using zalnetec.awm.Protocols;
using zalnetec.awm.Simulations.Calculators;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Simulations.Factories;
using zalnetec.awm.Simulations.Factories.Trackings;
using zalnetec.awm.Simulations.Filters;
using zalnetec.awm.Simulations.ResultData;
using zalnetec.awm.Simulations.ResultReports;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.DistanceTransition;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Services;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.Calendar;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.Library.Routes.Creation;
using zalnetec.Library.Visuals.Controls.Rows;
using zalnetec.Library.Visuals.UserFeedback.Loading;
using zalnetec.Library.Visuals.UserFeedback.Mediator;
using log4net;
using System.Windows;
using zalnetec.awm.Waste.Management;
using zalnetec.Library.Visuals.UserFeedback;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using zalnetec.awm.Visuals.Simulation;

namespace zalnetec.awm.Simulations
{
    /// <summary>
    /// Called to show a single tracking.
    /// </summary>
    public delegate void ShowTrackingHandler(zalnetec.awm.Transport.Trackings.Tracking tracking);

    /// <summary>
    /// Art der Berechnung der Simulationsgeschwindigkeiten.
    /// </summary>
    public enum SpeedCalculationMethod
    {
        /// <summary>
        /// This is the only member, and as zero it is also the default.
        /// </summary>
        AverageValues = 0
    }
}
