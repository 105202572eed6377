/*
 * Holds routing settings in a layout meant for native code: driving side, speed unit, unit system,
 * fixed arrays of 8 speed limits and 48 speeds, and a pointer to an unmanaged routing profile.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
namespace Zennetia.SyraLor
{
    /// <exclude/>
    [MakeNativeStruct("RepositoryRoutingManifest_gen.h", "RepositoryRoutingManifest", pack = 8)]
    internal struct RepositoryRoutingManifest
    {
        public DrivingSide Side;
        /// <summary>
        /// These enum fields are marked as a plain int on the native side.
        /// </summary>
        [CustomNativeType("int")]
        public SpeedUnit SpeedUnit;
        [CustomNativeType("int")]
        public UnitSystem UnitSystem;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
        [CustomNativeArray("double", 8)]
        public SpeedLimitBuffer SpeedLimits;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst=48)]
        [CustomNativeArray("double", 48)]
        public SpeedBuffer Speeds;

        [CustomNativeType("RoutingProfile*")]
        public IntPtr UnmanagedProfile;
        #region Nested type: SpeedBuffer
        /// <summary>
        /// Size reserves 48 * 8 = 384 bytes while only First is declared, so the other 47 doubles
        /// occupy the space directly after it.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Size = 48 * sizeof( double ) ), 
         UnsafeValueType]
        public struct SpeedBuffer
        {
            public double First;
        }
        #endregion
        #region Nested type: SpeedLimitBuffer
        /// <summary>
        /// Same pattern with 8 doubles, 64 bytes in all.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Size = 8 * sizeof( double ) ), UnsafeValueType]
        public struct SpeedLimitBuffer
        {
            public double First;
        }
        #endregion
    }
}
