/*
 * Maps a speed to a zoom-out level using levels kept sorted by descending threshold. AddLevel
 * converts a percent to a fraction and AddEntry checks spacing, throwing ConfigurationException
 * when levels sit too close. SelectLevel picks the first level the speed exceeds and passes it to
 * SetCurrent, but keeps the current level within a Margin band to avoid flicker.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Exceptions;

namespace NativeInterop
{
    internal class ZoomOutSpeedTable : ProgressTracker
    {
        private List<SpeedEntry> _levels = new List<SpeedEntry>();
        internal double Margin = 10d;

        public ZoomOutSpeedTable()
        {
        }

        private void AddEntry(SpeedEntry entry)
        {
            _levels.Add(entry);
            // Descending order lets Find in SelectLevel return the highest threshold exceeded.
            _levels.Sort((first, second) => second.Threshold.CompareTo(first.Threshold));
            for (int i = 0; i < _levels.Count - 1; i++)
            {
                // Example: thresholds 50 and 45 with Margin 10 give 40 < 45, so this throws.
                if (LowerBound(_levels[i]) < _levels[i + 1].Threshold)
                    throw new ConfigurationException("Zoom out speed must be greater than NavigationManger.HysteresisLimit above the next lowest zoomout level.");
            }
        }

        internal void AddLevel(int percent, double threshold, TimeSpan duration)
        {
            SpeedEntry entry = new SpeedEntry { Amount = percent / 100d, Duration = duration, Threshold = threshold };
            AddEntry(entry);
        }

        internal void Clear()
        {
            _levels.Clear();
        }

        private double LowerBound(SpeedEntry entry)
        {
            return entry.Threshold - Margin;
        }

        internal void SelectLevel(double speed)
        {
            FixedProgress selected = defaultProgress;
            // Speeds of 5 or less always select defaultProgress.
            if (speed > 5d)
            {
                FixedProgress match = _levels.Find(entry => speed > entry.Threshold);
                if (match == null)
                    match = defaultProgress;

                SpeedEntry current = CurrentProgress as SpeedEntry;
                // Example: current threshold 50, Margin 10, speed 45 gives 40 < 45 < 50, so
                // current is kept.
                if (current != null && match != current && LowerBound(current) < speed && current.Threshold > speed)
                    selected = current;
                else
                    selected = match;
            }
            SetCurrent(selected);
        }

        protected class SpeedEntry : FixedProgress
        {
            internal double Threshold;

            public SpeedEntry()
            {
            }
        }
    }
}
