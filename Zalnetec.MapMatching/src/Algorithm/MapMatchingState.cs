/*
 * Holds the progress shared by step-wise matchers. NextWaypoint starts at 0 as the tracking index
 * where the next step begins, and MatchingCompleted starts false.
 */
using System;
using System.Collections.Generic;

namespace Zalnetec.MapMatching.Algorithm
{
    public abstract class MapMatchingState
    {
        public MapMatchingState()
        {
            NextWaypoint = 0;
            MatchingCompleted = false;
            MatchStepPoints = new List<Tuple<int, double>>();
        }

        public int NextWaypoint { get; set; }

        public bool MatchingCompleted { get; set; }

        public double MaxMatchingDistance { get; set; }

        public int AtLeastUntilPointIndex { get; set; }

        public List<Tuple<int, double>> MatchStepPoints { get; set; }
    }
}
