using System.Collections.Generic;

namespace Zennetia.SyraLor.Indexes
{
    /// <summary>
    /// The result of a query: the area asked for, and the read-only key ranges that cover it.
    /// </summary>
    public class HilbertQuery
    {
        #region constructors
        internal HilbertQuery(BoundingBox queryBox, IList<HilbertRange> ranges)
        {
            QueryBox = queryBox;
            Ranges = ranges;
        }
        #endregion

        #region private fields
        private BoundingBox _queryBox;
        private IList<HilbertRange> _ranges;
        #endregion

        #region properties
        /// <summary>
        /// Gets the area queried
        /// </summary>
        public BoundingBox QueryBox
        {
            get { return _queryBox; }
            private set { _queryBox = value; }
        }

        /// <summary>
        /// Gets the ranges that the query has been broken into
        /// </summary>
        public IList<HilbertRange> Ranges
        {
            get { return _ranges; }
            private set { _ranges = value; }
        }
        #endregion
    }
}
