/*
 * Clears the dirty state of a point route and then of each point the route enumerates, so the
 * route and its points read as unchanged together.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.PointRoutes;

namespace zalnetec.awm.Database.DirtyHandlers
{
    public class PointRouteDirtyHandler : PrisatraStateObjectDirtyHandler<PointRoute>
    {
        protected override void HandleMarkAsNotDirty(PointRoute route)
        {
            route.MarkAsNotDirty();

            foreach(PointRoutePoint point in route) {
                point.MarkAsNotDirty();
            }
        }
    }
}
