using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// A type that describes an operation which searches for
    /// search results using a LocationSearchSource.
    /// This is stateful and should only be used on one thread.
    /// </summary>
    public abstract class LocationSearchOperation
    {
        /// <summary>
        /// Finds results.
        /// </summary>
        public abstract LocationSearchResult FindResults();

        /// <summary>
        /// Attempts to cancel the search.
        /// </summary>
        public abstract bool TryCancel();

        /// <summary>
        /// Processes results from this source before suggestions from other sources have been merged with these ones.
        /// This is only called when suggestionsFromThisSource has been trimmed accordingly.
        /// </summary>
        /// <param name="suggestionsFromOtherSources">The suggestions from other sources that haven't been trimmed.</param>
        /// <param name="suggestionsFromThisSource">The suggestions from this source that may have been trimmed.</param>
        public virtual void PreprocessResultsBeforeMerge(List<LocationSearchSuggestion> suggestionsFromOtherSources,
                                                         List<LocationSearchSuggestion> suggestionsFromThisSource)
        {
            // By default nothing is done.
        }
    }
}
