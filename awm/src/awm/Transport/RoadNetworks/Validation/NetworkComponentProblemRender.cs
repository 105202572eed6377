using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Holds the network and its component problems for the validation window, which highlights
    /// each component's arcs in the component's colour.
    /// </summary>
    public class NetworkComponentProblemRender
    {
        public RoadNetwork Network { get; set; }

        public List<ComponentProblem> Problems { get; set; } = new List<ComponentProblem>();
    }
}
