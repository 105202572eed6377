using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Edits on a whole point route: removing the approach, the dump trips and the return, and
    /// filling long gaps with interpolated waypoints.
    /// </summary>
    public class PointRouteHelper
    {
        /// <summary>
        /// Progress of the running edit in percent.
        /// </summary>
        public event DataEventHandler<int> ProgressChanged;

        protected void OnProgressChanged(int percent)
        {
            ProgressChanged?.Invoke(this, percent);
        }

        /// <summary>
        /// Removes the points before the first collection point. A route without collection points
        /// stays unchanged.
        /// </summary>
        public void RemoveApproach(PointRoute route)
        {
            int first = IndexOfCollection(route, 0, 1);
            if (first > 0)
            {
                route.Remove(route.GetRange(0, first - 1));
            }
            OnProgressChanged(100);
        }

        /// <summary>
        /// Removes the points after the last collection point. A route without collection points
        /// stays unchanged.
        /// </summary>
        public void RemoveReturn(PointRoute route)
        {
            int last = IndexOfCollection(route, route.Count - 1, -1);
            if (last >= 0 && last < route.Count - 1)
            {
                route.Remove(route.GetRange(last + 1, route.Count - 1));
            }
            OnProgressChanged(100);
        }

        /// <summary>
        /// Removes each trip to a dump: the points between the last collection point before a dump
        /// point and the first collection point after it. Dumps before the first or after the last
        /// collection point belong to the approach or the return and are left alone.
        /// </summary>
        public void RemoveDumps(PointRoute route)
        {
            int i = 0;
            while (i < route.Count)
            {
                if (PointBaseTypes.DumpMarkers.Contains(route[i].Type) || route[i].Type == PointBaseType.ENTLADESTELLE)
                {
                    int before = IndexOfCollection(route, i, -1);
                    int after = IndexOfCollection(route, i, 1);
                    if (before >= 0 && after >= 0)
                    {
                        route.Remove(route.GetRange(before + 1, after - 1));
                        i = before + 1;
                        OnProgressChanged((int)(100.0 * i / Math.Max(1, route.Count)));
                        continue;
                    }
                }
                i++;
            }
            OnProgressChanged(100);
        }

        /// <summary>
        /// Inserts waypoints so that no two neighbouring points are further apart than
        /// maxDistance metres; the new points are spread evenly over each gap.
        /// </summary>
        public void Interpolate(PointRoute route, double maxDistance)
        {
            if (maxDistance <= 0) throw new ArgumentException("Der maximale Abstand muss größer als 0 sein", nameof(maxDistance));

            for (int i = 0; i < route.Count - 1; i++)
            {
                var from = route[i];
                var to = route[i + 1];
                double distance = from.Position.QuickDistanceTo(to.Position, DistanceUnit.METERS);
                int count = (int)Math.Ceiling(distance / maxDistance) - 1;
                for (int k = 1; k <= count; k++)
                {
                    var point = PointObjectHelper.Interpolate(from, to, (double)k / (count + 1), new PointRoutePoint() { Type = PointBaseType.WEGPUNKT });
                    route.Insert(i + k, point);
                }
                if (count > 0) i += count;
                OnProgressChanged((int)(100.0 * (i + 1) / route.Count));
            }
        }

        /// <summary>
        /// Index of the next collection point from start (inclusive) in the given direction, or -1.
        /// </summary>
        private static int IndexOfCollection(PointRoute route, int start, int step)
        {
            for (int i = start; i >= 0 && i < route.Count; i += step)
            {
                if (route[i].IsCollectionPoint) return i;
            }
            return -1;
        }
    }
}
