/*
 * Reports whether two intersections are joined, in either direction, by a link whose id is the
 * off-street link id.
 */
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    internal static class AccessPathChecks
    {
        internal static bool IsOffStreetConnection(Intersection from, Intersection to)
        {
            return (from.HasLinkTo(to) && from.LinkTo(to).LinkId == Intersection.Link.OffStreetLinkId)
                || (to.HasLinkTo(from) && to.LinkTo(from).LinkId == Intersection.Link.OffStreetLinkId);
        }
    }
}
