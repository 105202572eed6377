/*
 * Hands the region-specific step to the region's own Validate method, so the region rules live on
 * the region type.
 */
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Regions;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class RegionValidator : LayerObjectValidator<zalnetec.awm.Geographic.Regions.GeographicRegion>
    {
        protected override void ValidateSpecific(GeographicRegion item)
        {
              item.Validate();
        }
    }
}
