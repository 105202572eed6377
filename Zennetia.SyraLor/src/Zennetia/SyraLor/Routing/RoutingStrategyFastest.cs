using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    ///   The following object allows routes to be optimized for the fastest traveling time.
    /// </summary>
    [JSONSerializable]
    public class RoutingStrategyFastest : RoutingStrategy, IDisposable
    {
        #region Variables

        /// <summary>
        ///   The default and recommended u turn penalty.
        /// </summary>
        protected const uint DefaultUTurnPenaltySeconds = 80;

        /// <summary>
        ///   The u turn penalty that the default routing was likely calibrated with
        /// </summary>
        protected const uint UTurnPenaltyFor_3_9_1AndBelow = 20;

        /// <summary>
        ///   Create a new fastest strategy. Default u turn penalty of 80 seconds is applied.
        /// </summary>
        public RoutingStrategyFastest()
        {
            // Sets the field first, because ApplyCurrentUTurnPenalty reads it. That call also goes
            // through UnmanagedStrategy, so building the object creates the native handle straight
            // away.
            _uTurnPenaltySeconds = DefaultUTurnPenaltySeconds;
            ApplyCurrentUTurnPenalty();
        }

        #endregion

        #region Constructors

        /// <summary>
        ///   Gets the unmanaged strategy handle.
        /// </summary>
        internal override System.IntPtr UnmanagedStrategy
        {
            get
            {
                // The handle is created on first access and reused after that. Dispose sets it
                // back to zero, so any access after Dispose creates a new handle.
                if (unmanagedStrategy == IntPtr.Zero)
                    unmanagedStrategy = NativeRouting2.CreateDefault();

                return unmanagedStrategy;
            }
        }

        /// <summary>
        ///   The unmanaged/native strategy object.
        /// </summary>
        private IntPtr unmanagedStrategy = IntPtr.Zero;

        /// <summary>
        /// Attempts to set the pathfinder's u- turn penalty to the current value of the u turn penalty property.
        /// </summary>
        private void ApplyCurrentUTurnPenalty()
        {
            // Passes the penalty times 100, so 80 seconds becomes 8000. It uses the property
            // rather than the field so that the handle exists first.
            NativeRouting2.RoutingStrategySetUTurnPenalty(UnmanagedStrategy, _uTurnPenaltySeconds * 100);
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets penalty in seconds for making u-turns.
        /// </summary>
        [Serialize]
        [OptionalMember]
        public TimeSpan UTurnPenalty
        {
            get { return TimeSpan.FromSeconds(_uTurnPenaltySeconds); }
            set
            {
                // Accepts 0 to 300 seconds, both ends included. The check runs before rounding, so
                // 300.4 is rejected while 299.6 passes and becomes 300.
                if (value.TotalSeconds > 300 || value.TotalSeconds < 0)
                    throw new ArgumentOutOfRangeException(
                        "The timespan supplied should be greater or equal to zero and less than five minutes.");

                // Math.Round rounds halves to the nearest even number: 20.5 gives 20 and 21.5
                // gives 22. The range check above keeps the value nonnegative before the uint
                // cast.
                var seconds = (uint)Math.Round(value.TotalSeconds);

                // Only 80 and 20 seconds need no license. The check comes before the assignment,
                // so if it throws, the old value and the native setting stay as they were.
                if (seconds != DefaultUTurnPenaltySeconds && seconds != UTurnPenaltyFor_3_9_1AndBelow)
                    SyraLorLicense.RequireTurnPenalties();

                _uTurnPenaltySeconds = seconds;

                ApplyCurrentUTurnPenalty();
            }
        }

        /// <summary>
        ///   Gets or sets penalty in seconds for making a left turn at an intersection with a cross street to
        ///   simulate slowing to cross oncoming traffic.
        /// </summary>
        [Serialize]
        [OptionalMember]
        public TimeSpan CrossingTurnPenalty
        {
            get { return TimeSpan.FromSeconds(crossingTurnPenaltySeconds); }
            set
            {
                if (value.TotalSeconds > 300 || value.TotalSeconds < 0)
                    throw new ArgumentOutOfRangeException(
                        "The timespan supplied should be greater or equal to zero and less than five minutes.");

                var seconds = (uint)Math.Round(value.TotalSeconds);

                // Any nonzero crossing penalty needs the license; zero never does.
                if (seconds > 0)
                    SyraLorLicense.RequireTurnPenalties();

                crossingTurnPenaltySeconds = seconds;
            }
        }

        /// <summary>
        ///   This property is set by default to true, the router will not penalize left turns at traffic signals.
        /// </summary>
        [Serialize]
        [OptionalMember]
        public bool CrossAtTrafficSignalsUnpenalized
        {
            get { return freeTrafficSignalCrossing; }
            set
            {
                // Only turning free signal crossing off needs the license; setting it to true
                // never does.
                if (!value)
                    SyraLorLicense.RequireTurnPenalties();

                freeTrafficSignalCrossing = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///  Serves as a hash function for a particular type.
        ///  <see cref="System.Object.GetHashCode" />
        /// </summary>
        /// <returns>
        ///  A hash code for the current <see cref="RoutingStrategyFastest" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Mixes each value in by multiplying by 17 and then adding. The penalties are hashed
            // as whole-second doubles.
            int hash = base.GetHashCode();
            hash *= 17;
            hash += UTurnPenalty.TotalSeconds.GetHashCode();
            hash *= 17;
            hash += CrossingTurnPenalty.TotalSeconds.GetHashCode();
            hash *= 17;
            hash += CrossAtTrafficSignalsUnpenalized.GetHashCode();

            return hash;
        }

        #endregion

        #region IDisposable implementation

        private void Dispose(bool disposing)
        {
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
        /// Finalizes an instance of the <see cref="RoutingStrategyFastest" /> class.
        /// </summary>
        ~RoutingStrategyFastest()
        {
            Dispose(false);
        }

        #endregion
    }
}
