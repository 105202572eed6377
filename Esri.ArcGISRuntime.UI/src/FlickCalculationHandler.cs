using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// A tool to calculate the speed of a mouse drag already in progress for purposes of estimating the velocity
    /// to use for a 'fake' flick when the user releases the mouse button. This allows us to support flicks when the
    /// data presented via IManfipulation interfaces doesn't include flick information but just a stream of the current 
    /// mouse position.
    /// </summary>
    internal class FlickCalculationHandler
    {
        private static Point s_DefaultPoint = new Point(0, 0);

        // The queue of events to calculate the flick velocity from. Note: This is intentionally fixed-length queue
        // to use less memory. If this remains a queue instead of a straight array we'll possibly allocate more than 
        // once when the mouse is moved more than the initial capacity
        private Queue<ManipulationState> _events = new Queue<ManipulationState>(10);

        /// <summary>
        /// Clears all the current saved mouse movement data
        /// </summary>
        public void Reset()
        {
            _events.Clear();
        }

        /// <summary>
        /// Add a mouse move event to the queue
        /// </summary>
        /// <param name="timestamp">The timestamp of the event</param>
        /// <param name="deltaX">The x value of the event</param>
        /// <param name="deltaY">the y value of the event</param>
        public void Enqueue(int timestamp, double deltaX, double deltaY)
        {
            ManipulationState newState = new ManipulationState()
            {
                Timestamp = timestamp,
                DeltaTranslationX = deltaX,
                DeltaTranslationY = deltaY
            };

            // Ensure we don't go above 10 entries
            if (_events.Count == 10)
            {
                _events.Dequeue();
            }

            // Add the item as the MOST RECENT event
            _events.Enqueue(newState);
        }

        /// <summary>
        /// Get the speed of the current mouse drag. This can then be used to simulate a 'fake' flick when we've seen drag
        /// events but no corresponding end drag events.
        /// </summary>
        /// <param name="currentTime">The system time (in milliseconds) of the mouse up event</param>
        /// <param name="maxGestureAge">The maximum number of milliseconds accepted as an indcation of the gesture. 
        /// If the oldest saved event is older than this, no flick speed is reported.
        /// </param>
        /// <returns>A Point representing the x and y speed of the mouse dragging operation</returns>
        public Point GetFlickSpeed(int currentTime, int maxGestureAge)
        {
            // The array runs from oldest to newest.
            ManipulationState[] manipulationStates = _events.ToArray();

            if (manipulationStates.Length <= 1)
            {
                return s_DefaultPoint;
            }

            // No flick when the oldest stored move is older than maxGestureAge, for example a drag
            // that paused before release.
            if (currentTime - manipulationStates[0].Timestamp > maxGestureAge)
            {
                return s_DefaultPoint;
            }

            int count = 0;
            double translationX = 0;
            double translationY = 0;
            double factor = 0;
            int previousTimestamp = 0;

            foreach (ManipulationState state in manipulationStates)
            {
                double thisTranslationX = state.DeltaTranslationX;
                double thisTranslationY = state.DeltaTranslationY;

                if (count > 0)
                {
                    // The first entry only sets the starting timestamp; its delta is not added.
                    int thisTimestampDelta = state.Timestamp - previousTimestamp;

                    // Any 0-time entries might be bad. Ignore.
                    if (thisTimestampDelta == 0)
                    {
                        continue;
                    }

                    // Each later delta is weighted by its index over its time gap, so recent and
                    // closely spaced moves count more.
                    factor = ((double)count) / thisTimestampDelta; // i / dt, basically we want to see if more mouse moves happened
                                                                           // between two time points to be more "confident" of the speed of
                                                                           // the entire manipulation
                                                                           //
                                                                           // For example: Dragging and stopping then releasing has a speed of
                                                                           //              0. But dragging slowly with small blips of movement
                                                                           //              will have a non-zero "confidence"

                    translationX += factor * thisTranslationX;
                    translationY += factor * thisTranslationY;
                }

                previousTimestamp = state.Timestamp;
                count++;
            }

            // Entries skipped for a zero time gap do not raise count, so count shows how many
            // entries were really used.
            if (count <= 1)
            {
                return s_DefaultPoint;
            }

            // 2 / (n(n-1)) divides by the sum 1 + 2 + ... + (n-1), so for n = 4 the weight is 2 /
            // 12 = 1/6.
            factor = 2.0 / (count * (count - 1)); // The "average" speed of the ManipulationStates

            double xFactor = translationX * factor;
            double yFactor = translationY * factor;

            return new Point(xFactor, yFactor);
        }

        // Represents a single mouse move event of a drag
        private struct ManipulationState
        {
            public int Timestamp;
            public double DeltaTranslationX;
            public double DeltaTranslationY;
        }
    }
}
