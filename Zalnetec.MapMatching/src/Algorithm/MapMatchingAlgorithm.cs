using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zalnetec.MapMatching.Domain;
using Zalnetec.MapMatching.GIS;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Algorithm
{
    
    /// <summary>
    /// Base for the matching algorithms. MapMatch times the concrete Match, and MatchStepByStep
    /// allows incremental matching.
    /// </summary>
    public abstract class MapMatchingAlgorithm : MessageProvider
    {
        protected StreetQueryHelper streetQueryHelper;
        protected MapMatchingHelper mmHelper;

        /// <summary>
        /// The matching loop checks this flag once per waypoint and returns the partial state.
        /// </summary>
        public bool Abort;

        public MapMatchingAlgorithm(string algorithmName) : base(false)
        {
            this.AlgorithmName = algorithmName;
            this.streetQueryHelper = new StreetQueryHelper();
            this.mmHelper = new MapMatchingHelper(streetQueryHelper);
        }

        /// <summary>
        /// Specifies the name of the algorithm for reference
        /// </summary>
        public string AlgorithmName { get; set; }

        /// <summary>
        /// Specifies the duration that was needed to run the algorithm
        /// </summary>
        public TimeSpan Duration { get; set; }

        public List<IMapMatchingPoint> SourceTracking { get; set; }

        /// <summary>
        /// If true, the given tracking will be matched against the MapLoader StreetNetwork
        /// If false, the given tracking will be matched against the given StreetNetwork (may or may not be loaded as a roadnetwork in a MapLoader object)
        /// </summary>
        public bool MatchToRoadNetwork { get; set; }

        /// <summary>
        /// Collection of streetlinks from a RoadNetwork which is used to verify a map match against
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<IMapMatchingLink> RoadNetwork { get; set; }

        private MapMatchingResult matchingResult;

        public MapMatchingResult MatchingResult
        {
            get { return matchingResult; }
            set { matchingResult = value; }
        }

        public abstract MapMatchingState MatchStepByStep(MapMatchingState matchingState, double stepSize);

        /// <summary>
        /// Duration covers only Match. It is written to the console in milliseconds.
        /// </summary>
        public virtual void MapMatch()
        {
            Stopwatch sw = Stopwatch.StartNew();
            Match();
            sw.Stop();
            Duration = sw.Elapsed;

            Console.WriteLine("MapMatching abgeschlossen in " + Duration.TotalMilliseconds.ToString() + "ms");
        }

        protected abstract void Match();


    }
}
