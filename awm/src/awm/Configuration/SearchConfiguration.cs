/*
 * Plain settings object of search radii and distances with initializer defaults. It has no
 * notifications or validation, and MapSearchPostfix starts as null.
 */
namespace zalnetec.awm.Configuration
{
    public class SearchConfiguration
    {
        // PROPERTIES
        public int ClickRadius { get; set; } = 25;
        public string MapSearchPostfix { get; set; }
        public int MaxDistanceReferenceToCollectionPoint { get; set; } = 25;
        public int MaxDistanceReferenceToLocation { get; set; } = 100;
        public int AddressSearchRadius { get; set; } = 25;
        public int IntersectionSearchRadius { get; set; } = 10;
    }
}
