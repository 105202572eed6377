using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    ///   Allows routes to be optimized for the shortest travel distance.
    /// </summary>
    [JSONSerializable]
    public class RoutingStrategyShortest : RoutingStrategy, IDisposable
    {
        #region Constructors

        /// <summary>
        ///   Create a new shortest strategy.
        /// </summary>
        public RoutingStrategyShortest()
        {
        }

        #endregion

        /// <summary>
        /// Returns that the cost of routes using this routing strategy is in meters.
        /// </summary>
        public override RouteCostUnits CostUnits
        {
            // Route cost for this strategy is counted in meters, not in time.
            get { return RouteCostUnits.Meters; }
        }

        /// <summary>
        /// Gets the unmanaged strategy handle.
        /// </summary>
        internal override IntPtr UnmanagedStrategy
        {
            get
            {
                // The handle is created on first access and reused after that. Dispose sets it
                // back to zero, so any access after Dispose creates a new handle.
                if (unmanagedStrategy == IntPtr.Zero)
                    unmanagedStrategy = NativeRouting2.CreateInstance();

                return unmanagedStrategy;
            }
        }

        /// <summary>
        /// The unmanaged/native strategy object.
        /// </summary>
        private IntPtr unmanagedStrategy = IntPtr.Zero;

        /// <summary>
        ///   Indicates whether or not to always Enhance Shortest routes for better look and proper matching.
        /// </summary>
        public bool EnhanceRoute
        {
            get { return EnhancedShortestRouting; }
            // Reads and writes the inherited EnhancedShortestRouting; this class keeps no state of
            // its own for it.
            set { EnhancedShortestRouting = value; }
        }

        #region IDisposable implementation

        private void Dispose(bool disposing)
        {
            // The zero check and the reset below mean a second Dispose call does nothing, so the
            // same handle is never freed twice.
            if (unmanagedStrategy != IntPtr.Zero)
            {
                NativeRouting2.Dispose(unmanagedStrategy);
                unmanagedStrategy = IntPtr.Zero;
            }

            GC.SuppressFinalize(this);
        }

        ///<summary>
        ///  Frees up any open memory.
        ///  <see cref="M:System.IDisposable.Dispose" />
        ///</summary>
        public override void Dispose()
        {
            // Runs the same release as the finalizer, and also stops the finalizer from running
            // later.
            Dispose(true);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="RoutingStrategyShortest" /> class.
        /// </summary>
        ~RoutingStrategyShortest()
        {
            Dispose(false);
        }

        #endregion
    }
}
