/*
 * Validator that exposes the problems it found as an enumerable of
 * AbstractRoadNetworkValidationProblem.
 */
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    public interface IRoadNetworkValidator
    {
        IEnumerable<AbstractRoadNetworkValidationProblem> Problems { get; }
    }
}
