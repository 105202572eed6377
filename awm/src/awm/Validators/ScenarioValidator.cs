/*
 * Validates a scenario in three steps. It checks the road network when one is set, each cluster
 * set with the injected cluster-set validator, and every link returned by GetLinks for a null
 * region, each of which must have a collection point. The first ValidationException stops the
 * remaining checks.
 */
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class ScenarioValidator : LayerObjectValidator<Scenario>
    {
        RoadNetworkValidator roadnetworkValidator;
        ClusterSetValidator clusterSetValidator;

        public ScenarioValidator(RoadNetworkValidator roadnetworkValidator, ClusterSetValidator clusterSetValidator)
        {
            this.roadnetworkValidator = roadnetworkValidator;
            this.clusterSetValidator = clusterSetValidator;
        }

        protected override void ValidateSpecific(Scenario item)
        {
            // A scenario without a network is allowed.
            if(item.Network != null)
            {
                roadnetworkValidator.Validate(item.Network);
            }
            
            foreach(ClusterSet clusterSet in item.Clusterings)
            {
                clusterSetValidator.Validate(clusterSet);
            }

            // The null is cast to GeographicRegion to select that GetLinks overload.
            foreach(ScenarioLink link in item.GetLinks((zalnetec.awm.Geographic.Regions.GeographicRegion)null))
            {
                if (link.CollectionPoint == null)
                    throw new ValidationException("Der Szenario-Link besitzt keine Sammelstelle");
            }
        }
    }
}
