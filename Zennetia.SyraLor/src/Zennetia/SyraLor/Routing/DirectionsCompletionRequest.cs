/*
 * Decides how far direction building goes along a route: the whole route, or only until the
 * cumulative time or distance reaches a limit. Continue is asked about the current link or
 * movement and reads the cumulative cost at its end. A negative limit means that limit is unset.
 * Full is a shared instance that always continues.
 */
using Zennetia.SyraLor.Internal;

using System;

namespace Zennetia.SyraLor.Routing
{
    [JSONSerializable]
    internal class DirectionsCompletionRequest
    {
        internal DirectionsCompletionRequest()
        { }

        internal const string UsageMessage = "At least one of FullRoute or TimeThroughRoute >= 0 or DistanceThroughRoute >= 0 must be true.";
        /// <summary>
        /// Rejects a request that is neither full nor limited by time or distance, so both limits
        /// left at -1 with fullRoute false throw.
        /// </summary>
        internal DirectionsCompletionRequest(bool fullRoute, bool calculateOneMoreDirection = false, double secondsThroughRoute = -1,
            double metersThroughRoute = -1)
        {
            FullRoute = fullRoute;
            CalculateOneMoreDirection = calculateOneMoreDirection;
            SecondsThroughRoute = secondsThroughRoute;
            MetersThroughRoute = metersThroughRoute;

            if (!FullRoute && SecondsThroughRoute < 0 && MetersThroughRoute < 0)
                throw new ArgumentException(UsageMessage);
        }

        public static readonly DirectionsCompletionRequest Full
            = new DirectionsCompletionRequest(true);

        [Serialize] public bool FullRoute;
        [Serialize] public bool CalculateOneMoreDirection;
        [Serialize] public double SecondsThroughRoute;
        [Serialize] public double MetersThroughRoute;

        /// <summary>
        /// A time limit takes precedence, and the meters limit is used only when the seconds limit
        /// is negative. The seconds are multiplied by 100 before the comparison with LinkCost.Time,
        /// so 30 seconds becomes 3000. The comparison is strict, so a cumulative value equal to the
        /// limit stops the walk.
        /// </summary>
        public bool Continue(DirectionLink currentLink, Movement currentMovement)
        {
            if (FullRoute)
                return true;

            Func<LinkCost, uint> getCumulativeValue;
            double testValue = 0;
            if (SecondsThroughRoute >= 0)
            {
                getCumulativeValue = c => c.Time;
                testValue = SecondsThroughRoute * 100;
            }
            else if (MetersThroughRoute >= 0)
            {
                getCumulativeValue = c => c.Meters;
                testValue = MetersThroughRoute;
            }
            else
            {
                throw new NotSupportedException(UsageMessage);
            }

            // With this flag, the cost at the end of the current movement is tested instead of the
            // cost at the end of the current link. A missing movement or link counts as a reason
            // to continue.
            if (CalculateOneMoreDirection)
            {
                return currentMovement == null || getCumulativeValue(currentMovement.EndAppearance.Cost) < testValue;
            }
            else
            {
                return currentLink == null || currentLink.ToAppearance == null || getCumulativeValue(currentLink.ToAppearance.Cost) < testValue;
            }
        }

        /// <summary>
        /// Compares all four fields exactly; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var compareTo = obj as DirectionsCompletionRequest;

            if (!(obj is DirectionsCompletionRequest))
                return false;
            return FullRoute == compareTo.FullRoute && CalculateOneMoreDirection == compareTo.CalculateOneMoreDirection
                   && SecondsThroughRoute == compareTo.SecondsThroughRoute && MetersThroughRoute == compareTo.MetersThroughRoute;
        }

        public override int GetHashCode()
        {
            int hash = FullRoute.GetHashCode();
            hash = 7*hash + CalculateOneMoreDirection.GetHashCode();
            hash = 7*hash + SecondsThroughRoute.GetHashCode();
            hash = 7*hash + MetersThroughRoute.GetHashCode();

            return hash;
        }
    }
}
