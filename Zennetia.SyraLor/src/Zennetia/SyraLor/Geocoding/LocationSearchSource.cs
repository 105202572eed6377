using Zennetia.SyraLor;

// ReSharper disable once CheckNamespace
namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// A type that searches for suggestions, most often used for searching for addresses/places.
    /// </summary>
    public abstract class LocationSearchSource
    {
        /// <summary>
        /// The default priority for geocoding.
        /// </summary>
        public const int DefaultGeocodingPriority = 50;

        /// <summary>
        /// The default priority for reverse geocoding.
        /// </summary>
        public const int DefaultReverseGeocodingPriority = 90;

        /// <summary>
        /// The default priority for poi searching.
        /// </summary>
        public const int DefaultPoiPriority = 60;

        /// <summary>
        /// The default priority for relative poi searching.
        /// </summary>
        public const int DefaultRelativePoiPriority = 70;

        /// <summary>
        /// The maximum valid priority.
        /// </summary>
        public const int MaximumPriority = 100;

        /// <summary>
        /// The first priority in which remote searching will be allowed to execute.
        /// This can change between SDK versions, don't rely on it for anything other than
        /// sorting the remote sources.
        /// </summary>
        public const int PriorityToStartRemoteSources = 80;

        /// <summary>
        /// Creates a new location search operation for a single search with the specified arguments.
        /// </summary>
        /// <param name="args"></param>
        /// <returns>
        /// The operation to execute the search,
        /// or null if the arguments are not valid for this source.
        /// </returns>
        public abstract LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args);

        /// <summary>
        /// Specifies the kinds of result types that this search source can return.
        /// </summary>
        public abstract LocationSearch.ResultType HandledResultTypes { get; }

        /// <summary>
        /// Specifies the priority that this source should be used.
        /// </summary>
        /// <returns>
        /// The priority to use for the search, or MinValue to skip this source entirely.
        /// </returns>
        public abstract int PriorityForSearch(LocationSearchBaseArgs args);

        /// <summary>
        /// The name of this source for a search. This should be a fixed value.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Can be overridden to return an name that can be used to cause only
        /// one source to be run per search. This is useful when there are multiple
        /// search sources which return similar results.
        /// </summary>
        public virtual string GroupName { get { return null; } }

        /// <summary>
        /// Sources that override GroupName share one key, while the rest fall back to their own
        /// Name. This is the key used to let only one source per group run in a search.
        /// </summary>
        internal string GroupOrName { get { return GroupName ?? Name; } }
        
        /// <summary>
        /// Determines if this source is valid for the search arguments.
        /// </summary>
        public virtual bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            // By default a source accepts every search, and sources override this to narrow it.
            return true;
        }

        /// <summary>
        /// Returns the types of HandledResultTypes that shouldn't be
        /// returned in a search with this source, assuming IsApplicableToSearch is
        /// true.
        /// </summary>
        public virtual LocationSearch.ResultType GetIgnoredTypesForApplicableSearches(LocationSearchBaseArgs args)
        {
            // None means that no handled result type is suppressed, so a source that doesn't
            // override this returns everything it handles.
            return LocationSearch.ResultType.None;
        }

        /// <summary>
        /// Returns the types of HandledResultTypes that shouldn't be
        /// returned in a search with this source, assuming IsApplicableToSearch is
        /// false.
        /// </summary>
        public virtual LocationSearch.ResultType GetIgnoredTypesForMatchingSearches(LocationSearchBaseArgs args)
        {
            // Like the applicable case, the default of None suppresses no types when the search
            // only matches.
            return LocationSearch.ResultType.None;
        }

        /// <summary>
        /// Gets the parameters for the custom args.
        /// </summary>
        /// <returns></returns>
        public virtual CustomArg[] GetCustomSearchArgs()
        {
            // A new empty array is returned on each call, never null, so callers can enumerate the
            // result without a null check.
            return new CustomArg[] { };
        }

        /// <summary>
        /// Specifies whether or not this source queries an external service or not.
        /// Remote searching is not permitted until all local sources have finished.
        /// </summary>
        public virtual bool SearchesRemotely { get { return false; } }
    }
}
