/*
 * Defines the values shared by contraction-hierarchy requests: a strategy and vehicle spec pair
 * naming one hierarchy, and a Cost holding distance, time, an abstract cost and a penalty. A
 * Cost's list of cost types decides which of those values it carries. When a type is absent, the
 * distance getter answers infinity and the time getter answers the maximum TimeSpan. ReadBinary
 * fills a Cost by letting each cost type read its own value from the stream, in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Util;
using NativeInterop;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// The setters are internal, so within this code only the assembly, such as the error decoder,
    /// fills these in.
    /// </summary>
    public struct CHParameters
    {
        private RoutingStrategy strategy;
        private VehicleSpec vehicleSpec;

        public RoutingStrategy Strategy
        {
            get { return strategy; }
            internal set { strategy = value; }
        }

        public VehicleSpec VehicleSpec
        {
            get { return vehicleSpec; }
            internal set { vehicleSpec = value; }
        }
    }

    public class Cost
    {
        internal double DistanceMeters;
        internal double TimeSeconds;
        // Cost is opaque - it is an arbitrary weighting value that should only be used to compare
        // the weight of a route between a particular network and profile to another route with the same network and profile.
        internal ulong AbstractCostValue;
        internal uint PenaltyValue;

        /// <summary>
        /// Decides which values are meaningful and sets the binary layout, whose order BinarySize
        /// and ReadBinary follow.
        /// </summary>
        private List<CostType> costTypes;

        internal IPenaltyTranscoder Transcoder = new NullPenaltyTranscoder();

        internal Cost(Cost cost)
        {
            // The copy shares the same list instance as the source, so a change to one list shows
            // in both costs.
            costTypes = cost.CostTypes;
            DistanceMeters = cost.DistanceMeters;
            TimeSeconds = cost.TimeSeconds;
            AbstractCostValue = cost.AbstractCostValue;
            PenaltyValue = cost.PenaltyValue;
            Transcoder = cost.Transcoder;
        }

        internal Cost(
            CostType[] newCostTypes,
            double distance,
            double time,
            ulong abstractCost,
            uint penaltyValue,
            IPenaltyTranscoder penaltyTranscoder
            )
        {
            costTypes = new List<CostType>(newCostTypes);
            this.DistanceMeters = distance;
            this.TimeSeconds = time;
            this.AbstractCostValue = abstractCost;
            this.PenaltyValue = penaltyValue;
            this.Transcoder = penaltyTranscoder;
        }

        internal Cost(params CostType[] newCostTypes)
        {
            // An empty argument list falls back to the default types; ReadBinary relies on this
            // when given no types.
            if(newCostTypes.Length==0)
                newCostTypes = CostType.Default;
            costTypes = new List<CostType>(newCostTypes);
        }

        public List<CostType> CostTypes { get { return costTypes; } }
        public double GetDistance(DistanceUnit unit)
        {
            // Without the Distance type, the stored meters are ignored and positive infinity is
            // returned; otherwise the meters are converted to the requested unit.
            return costTypes.Contains(CostType.Distance) ? MathUtil.ConvertUnits(DistanceMeters, DistanceUnit.METERS, unit) : double.PositiveInfinity;
        }
        public TimeSpan Time
        {
            get { return costTypes.Contains(CostType.Time) ? TimeSpan.FromSeconds(TimeSeconds) : TimeSpan.MaxValue; }
        }
        public ulong AbstractCost { get { return AbstractCostValue; } }
        public uint Penalty { get { return PenaltyValue; } }
        public IPenaltyTranscoder PenaltyTranscoder { get { return Transcoder; } }
        internal int BinarySize
        {
            get
            {
                // The per-cost byte size is the sum of each type's size, the same layout
                // ReadBinary consumes.
                int size = 0;
                foreach (var costType in costTypes)
                {
                    size += costType.BinarySize;
                }
                return size;
            }
        }
        internal static Cost ReadBinary(BinaryReader reader, CostType[] newCostTypes, IPenaltyTranscoder penaltyTranscoder)
        {
            var cost = new Cost(newCostTypes);
            cost.Transcoder = penaltyTranscoder;
            // Each type reads its value and writes it into the cost through the ref argument, in
            // list order, so the stream must hold values in that same order.
            foreach (var costType in cost.costTypes)
            {
                costType.ReadValueFromStream(reader, ref cost);
            }
            return cost;
        }
    }
}
