using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    ///   Allows routes to be optimized for walking by generating routes biased more towards pedestrian
    ///   thoroughfares
    /// </summary>
    [JSONSerializable]
    public class RoutingStrategyForPedestrian : RoutingStrategy, IDisposable
    {
        #region Constructors

        /// <summary>
        ///   Create a new walking strategy.
        /// </summary>
        public RoutingStrategyForPedestrian()
        {
            // Both inherited flags are set to true for walking, unlike the other strategies, which
            // set neither.
            m_ignoreDrivingDirection = true;
            m_ignoreConstraints = true;
        }

        #endregion

        /// <summary>
        /// Returns that the cost of routes using this routing strategy is in meters.
        /// </summary>
        public override RouteCostUnits CostUnits
        {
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
                // back to zero, so a later access creates a new one.
                if (unmanagedStrategy == IntPtr.Zero)
                    unmanagedStrategy = NativeRouting2.CreateHandle();

                return unmanagedStrategy;
            }
        }

        private IntPtr unmanagedStrategy = IntPtr.Zero;


        /// <summary>
        /// Returns true whether or not the point is a dead end.
        /// </summary>
        internal override bool AllowUTurn(bool isDeadend)
        {
            //Always allow a U-Turn.
            return true;
        }

        /// <summary>
        /// Illegal-maneuver checks are always off for this strategy.
        /// </summary>
        internal override bool CheckIllegalManeuvers { get { return false; } }

        #region IDisposable implementation

        private void Dispose(bool disposing)
        {
            // The zero check and the reset mean repeated Dispose calls free the handle only once.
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
            Dispose(true);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="RoutingStrategyForPedestrian" /> class.
        /// </summary>
        ~RoutingStrategyForPedestrian()
        {
            Dispose(false);
        }

        #endregion
    }
}
