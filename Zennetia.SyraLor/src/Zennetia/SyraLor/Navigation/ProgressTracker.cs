using System;
using System.Collections.Generic;

namespace NativeInterop
{
    /// <summary>
    /// A level the navigation zoom moves to: a factor (<see cref="Amount"/>, 1 for none) reached
    /// over <see cref="Duration"/>.
    /// </summary>
    internal class FixedProgress
    {
        internal double Amount = 1d;
        internal TimeSpan Duration;
    }

    /// <summary>
    /// Holds the level currently selected and moves <see cref="Value"/> towards its factor: when
    /// the level changes, the value goes linearly from where it was to the new factor over the
    /// new level's duration.
    /// </summary>
    internal abstract class ProgressTracker
    {
        /// <summary>The level used when no other is selected: factor 1.</summary>
        protected readonly FixedProgress defaultProgress = new FixedProgress { Amount = 1d, Duration = TimeSpan.FromSeconds(3) };

        private FixedProgress current;
        private double startValue = 1d;
        private DateTime changedAt = DateTime.MinValue;

        protected FixedProgress CurrentProgress
        {
            get { return current ?? defaultProgress; }
        }

        /// <summary>Selects a level; selecting the current one again changes nothing.</summary>
        protected void SetCurrent(FixedProgress progress)
        {
            if (ReferenceEquals(progress, CurrentProgress))
                return;
            startValue = Value;
            current = progress;
            changedAt = DateTime.UtcNow;
        }

        /// <summary>The factor now, on the way from the previous level to the current one.</summary>
        internal double Value
        {
            get
            {
                FixedProgress target = CurrentProgress;
                if (target.Duration <= TimeSpan.Zero || changedAt == DateTime.MinValue)
                    return target.Amount;
                double part = (DateTime.UtcNow - changedAt).TotalMilliseconds / target.Duration.TotalMilliseconds;
                if (part >= 1)
                    return target.Amount;
                return startValue + (target.Amount - startValue) * Math.Max(0, part);
            }
        }
    }

    /// <summary>
    /// Zoom steps by distance to the next navigation event: a step applies within its distance of
    /// the event, the nearest step winning; farther away the zoom factor is 1.
    /// </summary>
    internal class TimedStepList : ProgressTracker
    {
        private readonly List<StepEntry> _steps = new List<StepEntry>();

        /// <summary>Adds a step: <paramref name="percent"/> zoom within <paramref name="distanceMeters"/> of the event.</summary>
        internal void AddStep(int percent, double distanceMeters, TimeSpan duration)
        {
            _steps.Add(new StepEntry { Amount = percent / 100d, Duration = duration, Distance = distanceMeters });
            // nearest distance first, so the first step containing a position is the nearest one
            _steps.Sort((first, second) => first.Distance.CompareTo(second.Distance));
        }

        internal void Clear()
        {
            _steps.Clear();
        }

        /// <summary>Selects the step for a distance (metres) to the event.</summary>
        internal void SelectStepAt(double eventDistance)
        {
            FixedProgress match = _steps.Find(step => eventDistance <= step.Distance);
            SetCurrent(match ?? defaultProgress);
        }

        private class StepEntry : FixedProgress
        {
            internal double Distance;
        }
    }
}
