using zalnetec.awm.Transport.Intersections;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    /// <summary>
    /// Intersections that cannot be reached from <see cref="From"/>.
    /// </summary>
    public class FullConnectionProblem : AbstractRoadNetworkValidationProblem
    {
        public Intersection From { get; set; }

        public List<Intersection> UnreachableIntersections { get; set; } = new List<Intersection>();

        public override BoundingBox GetBoundingBox()
        {
            BoundingBox bb = new BoundingBox();
            if (From != null) bb.Add(From.Position);
            foreach (var intersection in UnreachableIntersections)
            {
                bb.Add(intersection.Position);
            }
            return bb;
        }
    }
}
