/*
 * Carries one search's suggestions, status and error messages. A new instance is an empty,
 * completed result with no errors, and operations overwrite the fields they fill.
 */
namespace Zennetia.SyraLor.Geocoding
{
    using Zennetia.SyraLor.Internal;

    [JSONSerializable]
    public class LocationSearchResult
    {
        [Serialize]
        public LocationSearchSuggestion[] Suggestions { get; set; }
        [Serialize]
        public SearchResult Status { get; set; }
        [Serialize]
        public string[] Errors { get; set; }

        public LocationSearchResult()
        {
            Status = SearchResult.SearchCompleted;
            Errors = new string[0];
            Suggestions = new LocationSearchSuggestion[0];
        }
    }
}
