/*
 * Wraps a FastRouteMatrix that is configured and built inside the constructor, so every later
 * query reads an already computed matrix. The shorter constructors chain down to the full one.
 * Where an argument is not given, they use one thread per processor, no persistence, an infinite
 * maximum cost, the fastest strategy and no extra locations. Queries go either by a pair of
 * locations or by slot number; GetTime scales times, and distances pass through unchanged.
 */
using System;
using System.Linq;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    public class MultiThreadMatrix
    {
        FastRouteMatrix fastRouteMatrix;

        public MultiThreadMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy)
            : this(InitialStops, Strategy, Environment.ProcessorCount, false)
        {

        }

        public MultiThreadMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, LatLon[] locationsToCalculate)
            : this(InitialStops, Strategy, locationsToCalculate, Environment.ProcessorCount, false, LinkCost.Infinite)
        {

        }

        public MultiThreadMatrix(RouteStop[] InitialStops)
            : this(InitialStops, new RoutingStrategyFastest(), Environment.ProcessorCount, false)
        {

        }

        public MultiThreadMatrix(RouteStop[] InitialStops, LinkCost MaxCost)
            : this(InitialStops, new RoutingStrategyFastest(), Environment.ProcessorCount, false, MaxCost)
        {

        }

        public MultiThreadMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, int NumThreads, bool persist)
            : this(InitialStops, Strategy, NumThreads, persist, LinkCost.Infinite)
        {

        }

        public MultiThreadMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, int NumThreads, bool persist, LinkCost MaxCost)
            : this(InitialStops, Strategy, null, NumThreads, persist, MaxCost)
        {

        }

        public MultiThreadMatrix(RouteStop[] InitialStops, RoutingStrategy Strategy, LatLon[] locationsToCalculate, int NumThreads, bool persist, LinkCost MaxCost)
        {
            // A persisted matrix may start with fewer than two stops; otherwise zero or one stop
            // throws NotEnoughStopsException before anything is built.
            if (!persist && InitialStops.Length < 2)
                throw new NotEnoughStopsException("Must have two or more different stops to route");

            // An empty CostType array is passed and the matrix is always kept in memory; all other
            // options come from the arguments.
            fastRouteMatrix = new FastRouteMatrix(InitialStops, new CostType[0])
            {
                // Configure route options
                Strategy = Strategy,
                NumThreads = NumThreads,
                MaxCost = MaxCost,
                KeepInMemory = true,
                Persist = persist,
                LocationsToCalculate = locationsToCalculate,
            };
            // Builds the matrix now, so the constructor returns only after the build and any
            // exception from it propagates to the caller.
            fastRouteMatrix.Create();
        }

        public int GetSlot(LatLon location)
        {
            return fastRouteMatrix.GetSlot(location);
        }

        public double GetTime(LatLon from, LatLon to)
        {
            // The matrix value is multiplied by 60, so 2.5 becomes 150.
            return fastRouteMatrix.GetTime(from, to) * 60; //seconds
        }

        public double GetDistance(LatLon from, LatLon to)
        {
            return fastRouteMatrix.GetDistance(from, to);
        }

        /// <summary>
        /// Returns the matrix row for a slot without the factor of 60 that GetTime applies.
        /// </summary>
        public double[] Times(int slotNo)
        {
            return fastRouteMatrix.Times(slotNo);
        }

        public double[] Distances(int slotNo)
        {
            return fastRouteMatrix.Distances(slotNo);
        }

        [Obsolete("Please set the CustomRoutingAccessKeys on the RoutingStrategy instead.")]
        public string[] CustomRoutingAccessKeys
        {
            // Writes replace the strategy's key set with a new Set built from the array; reads
            // turn that set back into an array.
            set
            {
                fastRouteMatrix.Strategy.CustomRoutingAccessKeys = new Zennetia.SyraLor.Set<string>(value);
            }
            get
            {
                return fastRouteMatrix.Strategy.CustomRoutingAccessKeys.ToArray();
            }
        }
    }
}
