/*
 * Validates a cluster set: it must have a scenario, and each cluster must refer back to this set
 * before the cluster validator runs on it; the first failing cluster ends the loop.
 */
using zalnetec.awm.Planning.Clustering;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class ClusterSetValidator : LayerObjectValidator<ClusterSet>
    {
        ClusterValidator clusterValidator;

        public ClusterSetValidator(ClusterValidator clusterValidator)
        {
            this.clusterValidator = clusterValidator;
        }

        protected override void ValidateSpecific(ClusterSet item)
        {
            // The base class has already required a name here, because ValidateName keeps its
            // default of true.
            if (item.Scenario == null)
                throw new ValidationException("Das ClusterSet besitzt kein Szenario", "Scenario");

            foreach (var cluster in item.Clusters)
            {
                if (cluster.Set != item)
                    throw new ValidationException("Das ClusterSet bestizt einen Cluster der auf ein anderes ClusterSet referenziert", "Cluster.Set");
                clusterValidator.Validate(cluster);
            }
        }
    }
}
