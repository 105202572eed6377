/*
 * Holds one inclusive span of Hilbert keys together with the cells it was built from. All three
 * values are set only by the internal constructor. Only Low and High are visible outside the
 * assembly.
 */
using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.Indexes
{
    public class HilbertRange
    {
        internal HilbertRange(ulong low, ulong high, List<HilbertQuad> quads)
        {
            Low = low;
            High = high;
            // AsReadOnly wraps the caller's list rather than copying it, so later changes to that
            // list show through Quads; a null list throws NullReferenceException.
            Quads = quads.AsReadOnly();
        }

        #region private fields
        private ulong _low;
        private ulong _high;
        private IList<HilbertQuad> _quads;
        #endregion

        #region properties
        /// <summary>
        /// Gets the lower bound of the range (inclusive)
        /// </summary>
        public ulong Low
        {
            get { return _low; }
            private set { _low = value; }
        }

        /// <summary>
        /// Gets the upper bound for the range (inclusive)
        /// </summary>
        public ulong High
        {
            get { return _high; }
            private set { _high = value; }
        }

        internal IList<HilbertQuad> Quads
        {
            get { return _quads; }
            private set { _quads = value; }
        }
        #endregion
    }
}
