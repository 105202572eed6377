using System;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching
{
    /// <summary>
    /// A street link as a polyline. Matching compares links with Equals, so implementations must
    /// give equality by value.
    /// </summary>
    public interface IMapMatchingLink
    {
        // The source- or target-points of this link aren't required
        List<LatLon> Points { get; }

        // Begin of the link
        LatLon FirstPoint { get; }

        // End of the link
        LatLon LastPoint { get; }

        // If available, link in opposite direction can be set by match-to-network process
        IMapMatchingLink ReverseEdge { get; }

        BoundingBox GetBoundingBox();

        double Length { get; }

        bool Equals(Object item);
    }
}
