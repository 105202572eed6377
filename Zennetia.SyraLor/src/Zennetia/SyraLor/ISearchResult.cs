namespace Zennetia.SyraLor
{
    /// <summary>
    /// An object with this interface is returned by a geocode request.
    /// </summary>
    public interface ISearchResult
    {
        /// <summary>
        /// Gets whether the record matches the specified text in a culture sensitive manner.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>true if the record matches the specified text; otherwise, false.</returns>
        bool MatchesQuery(string query);
    }
}
