using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Analysis.Statistics
{
    /// <summary>
    /// Calculates collection point distance statistics.
    /// </summary>
    public class CollectionPointDistanceStatistics
    {
        /// <summary>
        /// Calculates sequence of collecton point distances by a given 
        /// serie of distance classes.
        /// </summary>
        /// <param name="sequence">The sequence of points.</param>
        /// <param name="classes">The list of distance classes in meters.</param>
        /// <returns>Returns a histogram representing coll. point distances grouped by classes.</returns>
        public Histogram Calculate<T>(IList<T> sequence, List<Tuple<Double, Double>> classes) where T: PointBase
        {
            // Splits the path between collection points into segments and measures each one.
            var traveledPath = new List<T>();
            var collPointDistances = new List<Double>();
            
            // First and Last throw if the sequence has no collection point.
            int collPointStart = sequence.IndexOf(sequence.First(p => p.IsCollectionPoint));
            int collPointEnd = sequence.IndexOf(sequence.Last(p => p.IsCollectionPoint));

            // GetRange takes both indices inclusive: the first collection point to the last.
            foreach (T p in sequence.GetRange(collPointStart, collPointEnd))
            {
                traveledPath.Add(p);

                if (p.IsCollectionPoint && traveledPath.Count > 1)
                {
                    /// Calculate the distance traveled in meters.
                    collPointDistances.Add(traveledPath.Distance(DistanceUnit.Meter, false));
                    // A segment ends at a collection point, and that point starts the next
                    // segment, so no distance between points is lost.
                    traveledPath.Clear();
                    traveledPath.Add(p);
                }
            }

            /// Group collection point distances in classes and build the relative frequency distribution.
            return Histogram.CreateFrom(collPointDistances, classes, "m");
        }
    }
}
