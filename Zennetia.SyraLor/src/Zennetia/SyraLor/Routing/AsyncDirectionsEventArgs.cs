/*
 * Event data for asynchronous directions. The library fills Directions, IsCompleted and
 * UncommittedIndex through internal setters. A handler can read those values and ask for
 * cancellation through Abort or the publicly settable IsAborted.
 */
using System;

namespace Zennetia.SyraLor.Routing
{
    public class AsyncDirectionsEventArgs : EventArgs
    {
        private Directions directions;
        private bool isCompleted;
        private bool isAborted;
        private int uncommittedIndex;

        public AsyncDirectionsEventArgs()
        {
        }

        public Directions Directions
        {
            get { return directions; }
            internal set { directions = value; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
            internal set { isCompleted = value; }
        }

        public void Abort()
        {
            // Only sets the flag; calling it more than once has no further effect.
            IsAborted = true;
        }

        public bool IsAborted
        {
            get { return isAborted; }
            set { isAborted = value; }
        }

        public int UncommittedIndex
        {
            get { return uncommittedIndex; }
            internal set { uncommittedIndex = value; }
        }
    }
}
