/*
 * Validates a road network by running the injected arc validator on each arc the network
 * enumerates, after the shared layer-object checks of the base class.
 */
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class RoadNetworkValidator : LayerObjectValidator<zalnetec.awm.Transport.RoadNetworks.RoadNetwork>
    {
        ArcValidator arcValidator;
        ArcRouteValidator arcRouteValidator;

        public RoadNetworkValidator(ArcValidator arcValidator, ArcRouteValidator arcRouteValidator)
        {
            this.arcValidator = arcValidator;
            this.arcRouteValidator = arcRouteValidator;
        }

        protected override void ValidateSpecific(RoadNetwork item)
        {
            // An exception from any arc stops the loop, so later arcs are left unchecked.
            foreach (Arc arc in item)
            {
                arcValidator.Validate(arc);
            }
        }
    }
}
