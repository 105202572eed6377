/*
 * Estimates time left on a route by scaling the expected time still remaining by a factor learned
 * from recent progress. TimeRemaining interpolates the current position on the expected route
 * timeline; each following Observe records how much of that timeline was covered since the last
 * one into a fixed-length history, one entry per GPS tick. The ratio of nominal tick time to the
 * history's sum is the factor. All state is guarded by lock(this); long gaps, stops and
 * inconsistent link times refill the history with neutral entries.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor
{
    public class ETACalculator
    {
        /// <summary>
        /// Recorded advances are capped at tickLength / ALPHA, about three ticks.
        /// </summary>
        private const double ALPHA = 0.33;
        /// <summary>
        /// Advances are floored at tickLength / BetaMin, and shorter links count toward
        /// consecutiveEtaChanges.
        /// </summary>
        private const double BetaMin = 10.0;

        /// <summary>
        /// The duration of one GPS tick in seconds.
        /// </summary>
        private readonly double tickLength;
        /// <summary>
        /// The number of ticks back to measure, used for averaging.
        /// </summary>
        private readonly int ticksBackLength;

        // A history of observed link times, used for averaging.
        private LinkedList<TimeSpan> timeForTick;

        private DateTime lastArrivalTime;

        private TimeSpan linkStartTimeSec;
        /// <summary>
        /// Position last computed by TimeRemaining; zero means none since the last reset.
        /// </summary>
        private TimeSpan linkEndTimeSec;

        /// <summary>
        /// Rises per link shorter than tickLength / BetaMin and falls per longer one; at
        /// ETA_LOG_COUNT_MAX recording pauses.
        /// </summary>
        private int consecutiveEtaChanges;
        /// <summary>
        /// The upper limit for consecutiveEtaChanges.
        /// </summary>
        private const int ETA_LOG_COUNT_MAX = 10;

        /// <summary>
        /// The most recent ETA calculation and the expected arrival time.
        /// </summary>
        private TimeSpan lastETA, estimatedArrivalTime;

        private double INTERNAL_TIME_FACTOR = 9.0;
        /// <summary>
        /// Defines the minimum length, in GPS ticks, of the average speed calculation.
        /// </summary>
        private int TICKS_MIN_LOOKBACK = 60;
        /// <summary>
        /// Defines the maximum length, in GPS ticks, of the average speed calculation.
        /// </summary>
        private int TICKS_MAX_LOOKBACK = 300;

        public ETACalculator(TimeSpan expectedTime, TimeSpan tickLength, double routeLength)
        {
            this.tickLength = tickLength.TotalSeconds;
            this.timeForTick = new LinkedList<TimeSpan>();
            // Reduces to expectedTime / (tick × 9): 1800 s with 1 s ticks gives 200; 3600 s gives
            // 400, clamped to 300.
            this.ticksBackLength = (int)(routeLength / (tickLength.TotalSeconds * INTERNAL_TIME_FACTOR * (routeLength / expectedTime.TotalSeconds)));
            if (ticksBackLength < TICKS_MIN_LOOKBACK)
                ticksBackLength = TICKS_MIN_LOOKBACK;
            if (ticksBackLength > TICKS_MAX_LOOKBACK)
                ticksBackLength = TICKS_MAX_LOOKBACK;
            SetExpectedTime(expectedTime);
            ResetCalculator();
        }

        public void SetExpectedTime(TimeSpan expectedTime)
        {
            lock (this)
            {
                lastETA = expectedTime;
                estimatedArrivalTime = expectedTime;
                linkStartTimeSec = TimeSpan.Zero;
                linkEndTimeSec = TimeSpan.Zero;
            }
        }

        private void ResetCalculator()
        {
            lock (this)
            {
                timeForTick.Clear();
                // One-tick entries make the sum tick × ticksBackLength, so the factor starts at 1.
                for (int i = 0; i < ticksBackLength; ++i)
                    timeForTick.AddFirst(TimeSpan.FromSeconds(tickLength));
                lastArrivalTime = DateTime.Now;
                linkStartTimeSec = TimeSpan.Zero;
                linkEndTimeSec = TimeSpan.Zero;
            }
        }

        internal void Observe(DateTime newArrivalTime)
        {
            lock (this)
            {
                // A new arrival more than two hours after the last recorded one discards the
                // history.
                if (newArrivalTime > lastArrivalTime + TimeSpan.FromHours(2.0))
                {
                    ResetCalculator();
                }
                if (linkEndTimeSec != TimeSpan.Zero)
                {
                    TimeSpan timeForLink = linkEndTimeSec - linkStartTimeSec;
                    if (timeForLink.TotalSeconds < tickLength / BetaMin)
                    {
                        if (consecutiveEtaChanges < ETA_LOG_COUNT_MAX)
                            ++consecutiveEtaChanges;
                    }
                    else
                    {
                        if (consecutiveEtaChanges > 0)
                            --consecutiveEtaChanges;
                    }

                    // A zero start means the first Observe since a reset, which only sets the
                    // start.
                    if (linkStartTimeSec != TimeSpan.Zero && consecutiveEtaChanges < ETA_LOG_COUNT_MAX)
                    {
                        lastArrivalTime = newArrivalTime;

                        // With 1 s ticks, 5 s is stored as about 3.03 s and 0.02 s as 0.1 s.
                        if (timeForLink.TotalSeconds > tickLength / ALPHA)
                            timeForLink = TimeSpan.FromSeconds(tickLength / ALPHA);
                        if (timeForLink.TotalSeconds < tickLength / BetaMin)
                            timeForLink = TimeSpan.FromSeconds(tickLength / BetaMin);
                        // Dropping the oldest entry from the end and adding the newest at the
                        // front keeps the length fixed.
                        timeForTick.RemoveLast();
                        timeForTick.AddFirst(timeForLink);
                    }

                    linkStartTimeSec = linkEndTimeSec;
                }
            }
        }

        public TimeSpan TimeRemaining(DateTime currentTime, double speed, TimeSpan currentLinkStartTime, TimeSpan currentLinkEndTime,
            double currentLinkLength, double distanceToNextIntersection)
        {
            lock (this)
            {
                // Going behind the last computed position, stopping, a reversed link or a zero
                // link length resets instead.
                if (speed <= 0.0 || currentLinkEndTime < currentLinkStartTime
                    || currentLinkEndTime < linkEndTimeSec || currentLinkLength == 0.0)
                {
                    // Standing still, conflicting link times or a zero-length link:
                    // reset the history and return the last ETA.
                    ResetCalculator();
                    return lastETA;
                }
                double linkPercentageLeft = MathUtil.Clamp(distanceToNextIntersection / currentLinkLength, 0.0, 1.0);
                // Weights link start and end by the share left; start 100 s, end 160 s, 25% left
                // gives 145 s.
                linkEndTimeSec = TimeSpan.FromSeconds(currentLinkStartTime.TotalSeconds * linkPercentageLeft
                    + currentLinkEndTime.TotalSeconds * (1.0 - linkPercentageLeft));

                TimeSpan sumOfObservations = TimeSpan.Zero;
                foreach (TimeSpan observation in timeForTick)
                    sumOfObservations += observation;

                // With 1 s ticks, 60 entries summing 120 s give 0.5, halving the expected time
                // left.
                double etaSpeed = tickLength * ticksBackLength / sumOfObservations.TotalSeconds;
                TimeSpan timeLeft = estimatedArrivalTime - linkEndTimeSec;

                lastETA = TimeSpan.FromSeconds(etaSpeed * timeLeft.TotalSeconds);

                // The estimate never drops below one minute.
                if (lastETA.TotalMinutes < 1.0)
                    lastETA = new TimeSpan(0, 1, 0);

                return lastETA;
            }
        }
    }
}
