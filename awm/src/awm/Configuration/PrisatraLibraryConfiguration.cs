/*
 * Holds the process-wide configuration as one instance reached through Instance, with one
 * sub-object per area (maps, search, analysis, routes, fleet and more) plus a default country
 * code. The instance is created on the first read of Instance unless a caller has assigned one
 * first, so a loaded configuration can replace the defaults. After loading, Migration rewrites
 * outdated stored values and Initialize prepares the render settings of four sections. Both
 * methods read the sections directly and expect them to be non-null.
 */
using System;

namespace zalnetec.awm.Configuration
{
    public class PrisatraLibraryConfiguration
    {
        /// <summary>
        /// Stays null until Instance is first read or assigned.
        /// </summary>
        private static PrisatraLibraryConfiguration instance;

        /// <summary>
        /// Private, so new instances come only from the Instance getter. Every section gets a fresh
        /// default object and the country code is "AT"; StartupEnvironment is not set here and
        /// starts as null.
        /// </summary>
        private PrisatraLibraryConfiguration()
        {
            DefaultCountryCode = "AT";

            Maps = new MapConfiguration();
            Search = new SearchConfiguration();
            Analysis = new AnalysisConfiguration();
            Clustering = new ClusteringConfiguration();
            RoadNetworks = new RoadNetworkConfiguration();
            ArcRoutes = new ArcRouteConfiguration();
            Intersections = new IntersectionConfiguration();
            Simulations = new SimulationConfiguration();
            Optimizations = new OptimizationConfiguration();
            Scenarios = new ScenarioConfiguration();
            Developer = new DeveloperConfiguration();
            Regions = new RegionsConfiguration();
            Notes = new NotesConfiguration();
            Locations = new LocationConfiguration();
            PointRoutes = new PointRouteConfiguration();
            Trackings = new TrackingConfiguration();
            CollectionPoints = new CollectionPointsConfiguration();
            CollectionVats = new CollectionVatsConfiguration();
            VehicleFleet = new VehicleFleetConfiguration();
        }

        public static PrisatraLibraryConfiguration Instance
        {
            get
            {
                // Lazy creation: the first read builds the defaults, and later reads return the
                // same object until the setter replaces it.
                if (instance == null)
                {
                    instance = new PrisatraLibraryConfiguration();
                }

                return instance;
            }
            set
            {
                // Assigning null makes the next read build a fresh default instance.
                instance = value;
            }
        }

        /// <summary>
        /// Tracking configuration
        /// </summary>
        public TrackingConfiguration Trackings { get; set; }
        /// <summary>
        /// PointRoute configuration
        /// </summary>
        public PointRouteConfiguration PointRoutes { get; set; }
        /// <summary>
        /// ArcRoute configuration
        /// </summary>
        public ArcRouteConfiguration ArcRoutes { get; set; }
        /// <summary>
        /// Notes Configuration
        /// </summary>
        public NotesConfiguration Notes { get; set; }

        /// <summary>
        /// Road Network configuration
        /// </summary>
        public RoadNetworkConfiguration RoadNetworks { get; set; }
        /// <summary>
        /// clustering configuration
        /// </summary>
        public ClusteringConfiguration Clustering { get; set; }
        /// <summary>
        /// intersection configuration
        /// </summary>
        public IntersectionConfiguration Intersections { get; set; }
        /// <summary>
        /// collection points configuration
        /// </summary>
        public CollectionPointsConfiguration CollectionPoints { get; set; }
        /// <summary>
        /// collection vats configuration
        /// </summary>
        public CollectionVatsConfiguration CollectionVats { get; set; }
        /// <summary>
        /// Search configuration
        /// </summary>
        public SearchConfiguration Search { get; set; }
        /// <summary>
        /// analysis stuff
        /// </summary>
        public AnalysisConfiguration Analysis { get; set; }
        /// <summary>
        /// geographic regions
        /// </summary>
        public RegionsConfiguration Regions { get; set; }
        /// <summary>
        /// vehicles
        /// </summary>
        public VehicleFleetConfiguration VehicleFleet { get; set; }
        /// <summary>
        /// Map configuration
        /// </summary>
        public MapConfiguration Maps { get; set; }
        /// <summary>
        /// Simulation configuration
        /// </summary>
        public SimulationConfiguration Simulations { get; set; }
        /// <summary>
        /// Optimization configuration
        /// </summary>
        public OptimizationConfiguration Optimizations { get; set; }
        /// <summary>
        /// scenario configuration
        /// </summary>
        public ScenarioConfiguration Scenarios { get; set; }
        /// <summary>
        /// developer configuration
        /// </summary>
        public DeveloperConfiguration Developer { get; set; }
        /// <summary>
        /// Locations
        /// </summary>
        public LocationConfiguration Locations { get; set; }
        /// <summary>
        /// startup environment
        /// </summary>
        public StartupEnvironment StartupEnvironment { get; set; }
        /// <summary>
        /// default ISO country code
        /// </summary>
        public string DefaultCountryCode { get; set; }

        /// <summary>
        /// initialisiert verschiedene sachen
        /// </summary>
        public void Initialize()
        {
            // Runs this initialization only on the tracking, point route, fleet and arc route
            // sections. A section left null by a loaded configuration makes this throw.
            Trackings.InitializePointBaseRenderConfigurations();
            PointRoutes.InitializePointBaseRenderConfigurations();
            VehicleFleet.InitializePointBaseRenderConfigurations();
            ArcRoutes.InitializePointBaseRenderConfigurations();
        }

        /// <summary>
        /// führt alle notwendigen Migration der Konfigurationsobjekte durch
        /// </summary>
        public void Migration()
        {
            // A stored coordinate of exactly 0 counts as unset, so longitude and latitude are each
            // filled from InitialMapPosition; a genuine 0 is overwritten the same way.
            if (Maps.InitialMapLongitude == 0)
            {
                Maps.InitialMapLongitude = Maps.InitialMapPosition.Lon;
            }
            if (Maps.InitialMapLatitude == 0)
            {
                Maps.InitialMapLatitude = Maps.InitialMapPosition.Lat;
            }
            // Only a non-empty value is parsed, because new Uri throws on an empty string; a value
            // that is not an absolute URI also throws here. A geocoding address on the old host is
            // replaced as a whole, path included.
            if (!string.IsNullOrEmpty(Maps.GeocodingWebServiceApi) && new Uri(Maps.GeocodingWebServiceApi).Host == "services.vendor.example")
            {
                Maps.GeocodingWebServiceApi = "https://geocoding.vendor.example/api";
            }
            if (!string.IsNullOrEmpty(Developer.AwmWebServiceUrl) && new Uri(Developer.AwmWebServiceUrl).Host == "services.vendor.example")
            {
                Developer.AwmWebServiceUrl = "https://awm.vendor.example/api/awm-desktop";
            }
            // These slash steps run after the host rewrites above, so the replacement service
            // address, which has no trailing slash, gets one from the next step. After one run
            // both addresses end with '/', and running Migration again changes nothing further.
            if (!string.IsNullOrEmpty(Developer.AwmWebDownloadUrl) && !Developer.AwmWebDownloadUrl.EndsWith("/"))
            {
                Developer.AwmWebDownloadUrl += "/";
            }
            if (!string.IsNullOrEmpty(Developer.AwmWebServiceUrl) && !Developer.AwmWebServiceUrl.EndsWith("/"))
            {
                Developer.AwmWebServiceUrl += "/";
            }
        }
    }
}
