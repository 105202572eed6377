/*
 * Mirrors the native cost-model structs in CostModelData_gen.h. CostModelDataStreetLinks nests
 * five factor groups inline: functional class, route type, lane category, preferred and controlled
 * access. Each group has its own PeripheralFactor, and peripheral radius limits sit beside them.
 * CostModelDataGeneral holds penalties, times and switches, and CostModelDataUTurn holds the
 * U-turn rules. Field order and field types define the native layout, so they must stay in step
 * with the header.
 */
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataControlledAccess")]
    internal struct CostModelDataControlledAccess
    {
        public double ControlledAccessFactor;
        public double NonControlledAccessFactor;
        public double PeripheralFactor;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataFuncClass")]
    internal struct CostModelDataFuncClass
    {
        /// <summary>
        /// FCCount sets the inline length of both arrays. ByValArray embeds them in the struct, so
        /// the native side sees five doubles, then the peripheral factor, then five uints.
        /// </summary>
        public const int FCCount = 5;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FCCount)]
        public double[] FcFactors;

        public double PeripheralFactor;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FCCount)]
        public uint[] FcThresholds;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataGeneral")]
    internal struct CostModelDataGeneral
    {
        public uint EnterRampPenalty;
        public uint IntersectionSurfaceStreetCost;
        public uint IntersectionFuncClassCost;
        public uint IntersectionCost;
        public uint MultiLinkConstraintPenaltyKiloSeconds;
        public uint EnterRoundaboutPenalty;
        public float ExtraProcessingRatio;

        /// <summary>
        /// Each bool is marshalled with MarshalAs I1 so it takes one byte, matching native bool.
        /// The default BOOL marshalling would use four bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool PenalizePrivateRoads;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool StopsOnlyConnectToVehiclesAllowedLinks;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool EnhanceShortestRouting;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool EnableConstraints;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool UseTollRoads;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool PreemptiveConstraintLoading;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool BlackboxConstraints;

        [MarshalAs(UnmanagedType.I1)]
        public bool UseRtreeIndexForConstraints;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool EnableConstraintBoxes;

        /// <summary>
        /// The nine one-byte bools begin at offset 28 and end at 37. Under natural alignment, this
        /// uint therefore starts at 40, after three padding bytes.
        /// </summary>
        public uint TurningFuncClassChangeTime;
        public uint EnterOrLeaveStreetTime;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataLaneCategory")]
    internal struct CostModelDataLaneCategory
    {
        public double Lc3Factor;
        public double Lc2Factor;
        public double Lc1Factor;
        public double PeripheralFactor;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataPreferred")]
    internal struct CostModelDataPreferred
    {
        public double PreferredFactor;
        public double NonPreferredFactor;
        public double PeripheralFactor;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataRouteType")]
    internal struct CostModelDataRouteType
    {
        public double Rt1Factor;
        public double Rt2Factor;
        public double Rt3Factor;
        public double Rt4Factor;
        public double Rt5Factor;
        public double Rt6Factor;
        public double RtNaFactor;
        public double PeripheralFactor;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataStreetLinks")]
    internal struct CostModelDataStreetLinks
    {
        public double PeripheralRadiusRatio;
        public double PeripheralRadiusMaxKm;
        public double PeripheralRadiusMinKm;
        /// <summary>
        /// Nested structs are laid out inline in this order, matching the native members.
        /// </summary>
        public CostModelDataFuncClass FuncClassFactors;
        public CostModelDataRouteType RouteTypeFactors;
        public CostModelDataLaneCategory LaneCategoryFactors;
        public CostModelDataPreferred PreferredFactors;
        public CostModelDataControlledAccess ControlledAccessFactors;
        public double PeripheralNonpenalizedRadiusKm;
        public uint OnRampCostPercentage;
        public uint UnPavedCostPerBimeter;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool ObeyPreferredConstraints;
    }

    [MakeNativeStruct("CostModelData_gen.h", "CostModelDataUTurn")]
    internal struct CostModelDataUTurn
    {
        public uint UTurnPenalty;

        [MarshalAs(UnmanagedType.I1)]
        [CustomNativeType("bool")]
        public bool AllowUTurns;

        /// <summary>
        /// DeadendUTurnBehavior is int-backed, so this field takes four bytes.
        /// </summary>
        public DeadendUTurnBehavior AllowUTurnsAtDeadend;
    }
}
