/*
 * Holds a table of 48 speeds, one for each pair of functional class and speed category. The speeds
 * are kept in miles per hour in m_mph and mirrored into a native routing context referenced by
 * unmanagedProfile. Most constructors create the native context first and then assign the mph
 * property, whose setter pushes every entry through SetSpeed so the managed table and the native
 * context stay in step. The constructor that adopts an existing native pointer writes m_mph
 * directly and sends nothing to native code. GetSpeed reads only the managed table. Dispose or the
 * finalizer releases the native context, and UnmanagedProfile creates a new context if one is
 * needed afterwards.
 */
namespace Zennetia.SyraLor.Routing
{
    using System;

    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Util;
    using System.Security;

    [JSONSerializable]
    public class RoutingProfile : IDisposable
    {
        private IntPtr unmanagedProfile = IntPtr.Zero;

        /// <summary>
        /// The number of speed categories supported in SyraLor.
        /// </summary>
        internal const int NumberOfSupportedSpeedCategories = 8;

        /// <summary>
        /// The number of functional classes supported in SyraLor.
        /// </summary>
        internal const int NumberOfSupportedFunctionalClasses = 6;

        /// <summary>
        /// The number of entries in a routing profile.  Equal to number of functional classes * number of speed categories.
        /// </summary>
        internal const int NumberOfRoutingProfileEntries = 48;

        /// <summary>
        /// Default speeds, which the parameterless constructor reads as miles per hour: six rows of
        /// eight, one row per functional class in speed category order, matching the layout of
        /// GetIndex.
        /// </summary>
        private static readonly double[] defaults = new[]
        {
            85d, 65d, 50, 40, 35, 25, 20, 5,
            85, 65, 50, 40, 35, 25, 20, 5,
            85, 65, 50, 40, 35, 25, 20, 5,
            85, 65, 50, 40, 35, 25, 10, 5,
            85, 65, 50, 40, 35, 25, 10, 5,
            85, 65, 50, 40, 35, 25, 10, 5
        };

        public RoutingProfile() : this(new VehicleSpec(), defaults, SpeedUnit.MilesPerHour)
        {
        }

        [Obsolete("Use RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units)")]
        public RoutingProfile(double[] speeds, SpeedUnit units) : this(speeds, units, false)
        {
        }

        [Obsolete("Use RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units, bool useAllSupers)")]
        internal RoutingProfile(double[] speeds, SpeedUnit units, bool useAllSupers)
        {
            // The native context must exist before mph is assigned, because the mph setter calls
            // SetSpeed, which writes to that context.
            unmanagedProfile = NativeInterop.NativeRouting2.CreateContext(useAllSupers);
            mph = ArrayUtils.ConvertAll(speeds, c => MathUtil.ConvertUnits(c, units, SpeedUnit.MilesPerHour));
        }

        public RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units)
            : this(vehicleSpec, speeds, units, false)
        {
        }

        internal RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units, bool useAllSupers)
        {
            unmanagedProfile = NativeInterop.NativeRouting2.CreateVehicleProfile(vehicleSpec, useAllSupers);
            // Each speed is stored in miles per hour and also set natively through SetSpeed; the
            // vehicle weights below are then sent in kilometres per hour, converted from the
            // original input.
            mph = ArrayUtils.ConvertAll(speeds, c => MathUtil.ConvertUnits(c, units, SpeedUnit.MilesPerHour));
            var kph = ArrayUtils.ConvertAll(speeds, c => MathUtil.ConvertUnits(c, units, SpeedUnit.KilometersPerHour));
            NativeInterop.NativeRouting2.SetVehicleWeights(unmanagedProfile, kph);
        }

        internal RoutingProfile(double[] speeds, SpeedUnit units, IntPtr unmanaged)
        {
            // Adopts an existing native pointer, which Dispose will release; speeds go straight
            // into m_mph, so the native context is left as it was given.
            unmanagedProfile = unmanaged;
            m_mph = ArrayUtils.ConvertAll(speeds, c => MathUtil.ConvertUnits(c, units, SpeedUnit.MilesPerHour));
        }

        ~RoutingProfile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            // Zeroing the pointer after release means repeated Dispose calls, or the finalizer
            // running after Dispose, release the native context at most once.
            if (unmanagedProfile != IntPtr.Zero)
            {
                NativeInterop.NativeRouting2.Release(unmanagedProfile);
                unmanagedProfile = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets a value for a class in a RoutingProfile
        /// </summary>
        public void SetSpeed(int speedCat, int funcClass, double speed, SpeedUnit units)
        {
            // Both ranges are checked before anything is written, so an invalid pair leaves the
            // managed table and the native context unchanged.
            RoutingStrategy.CheckFunctionalClass(funcClass);
            RoutingStrategy.CheckSpeedCategory(speedCat);
            speed = MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
            m_mph[GetIndex(speedCat, funcClass)] = speed;
            // The native context receives the same miles per hour value stored in the managed
            // table; going through UnmanagedProfile creates a new context if this profile was
            // already disposed.
            NativeInterop.NativeRouting2.RoutingProfileSetSpeed(UnmanagedProfile, (uint)speedCat, (uint)funcClass, speed);
        }

        /// <summary>
        /// Gets a value from a speed category and functional class in a RoutingProfile.
        /// </summary>
        public double GetSpeed(int speedCat, int funcClass, SpeedUnit units)
        {
            // Reads only the managed table, which is stored in miles per hour, and converts the
            // value to the requested unit.
            return MathUtil.ConvertUnits(mph[GetIndex(speedCat, funcClass)], SpeedUnit.MilesPerHour, units);
        }

        internal static int GetIndex(int speedCat, int funcClass)
        {
            RoutingStrategy.CheckFunctionalClass(funcClass);
            RoutingStrategy.CheckSpeedCategory(speedCat);
            // The layout is functional class major with eight speed categories per class: speed
            // category 3 in functional class 2 gives (2 - 1) * 8 + (3 - 1) = 10, and defaults[10]
            // is 50.
            return ((funcClass - 1) * NumberOfSupportedSpeedCategories) + (speedCat - 1);
        }

        internal IntPtr UnmanagedProfile
        {
            get
            {
                if (unmanagedProfile == IntPtr.Zero)
                {
                    // A missing context is recreated by CreateContext(false), not by
                    // CreateVehicleProfile, so vehicle setup done by a constructor is not
                    // restored.
                    unmanagedProfile = NativeInterop.NativeRouting2.CreateContext(false);
                }
                return unmanagedProfile;
            }
        }

        /// <summary>
        /// Backing table of 48 speeds in miles per hour; SetSpeed fills it in place, and only the
        /// constructor that adopts a native pointer replaces the array.
        /// </summary>
        private double[] m_mph = new double[NumberOfRoutingProfileEntries];

        /// <summary>
        /// Marked for serialization; any assignment goes through the setter, which copies values
        /// into the existing table and the native context rather than keeping the given array.
        /// </summary>
        [Serialize]
        private double[] mph
        {
            get { return m_mph; }
            set
            {
                // The given array must hold at least 48 entries; each entry is read at its
                // GetIndex position while the loops visit functional classes 1 to 6 and speed
                // categories 1 to 8.
                for (int c = 1; c <= NumberOfSupportedFunctionalClasses; c++)
                {
                    for (int i = 1; i <= NumberOfSupportedSpeedCategories; i++)
                    {
                        SetSpeed(i, c, value[GetIndex(i, c)], SpeedUnit.MilesPerHour);
                    }
                }
            }
        }
    }
}
