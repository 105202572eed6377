using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// Implementation of <see cref="LocationSearchBaseArgs"/> providing for a query string.
    /// </summary>
    [JSONSerializable]
    public class LocationSearchArgs : LocationSearchBaseArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LocationSearchArgs()
        {
            // Starts as empty rather than null, so ToString has text to return for a new instance.
            Query = string.Empty;
        }

        private LocationSearchArgs(LocationSearchBaseArgs other)
            : base(other)
        {
        }

        /// <summary>
        /// The entered query string.
        /// </summary>
        [Serialize]
        public string Query { get; set; }

        /// <summary>
        /// The base clone does not know about Query, so it is copied onto the new derived instance
        /// here.
        /// </summary>
        internal LocationSearchArgs CloneForSource(LocationSearchSource source)
        {
            LocationSearchBaseArgs args = base.CloneForSource(source);
            return new LocationSearchArgs(args) { Query = Query };
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Query;
        }
    }
}
