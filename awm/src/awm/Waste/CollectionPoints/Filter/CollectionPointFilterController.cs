using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Waste.CollectionPoints.Filter
{
    /// <summary>
    /// Wendet Sammelstellen-Filter an: eine Sammelstelle bleibt, wenn alle Filter zutreffen.
    /// </summary>
    public class CollectionPointFilterController
    {
        /// <summary>
        /// Reports the progress in percent (0-100) while filtering sequentially.
        /// </summary>
        public event EventHandler<int> ProgressChanged;

        public IEnumerable<CollectionPoint> GetFilteredCollectionpoints(IEnumerable<CollectionPoint> collectionPoints, IList<CollectionPointFilter> filters)
        {
            var points = collectionPoints.ToList();
            var result = new List<CollectionPoint>();
            int lastPercentage = -1;
            for (int i = 0; i < points.Count; i++)
            {
                if (filters.All(f => f.Matches(points[i])))
                {
                    result.Add(points[i]);
                }

                int percentage = (i + 1) * 100 / points.Count;
                if (percentage != lastPercentage)
                {
                    lastPercentage = percentage;
                    ProgressChanged?.Invoke(this, percentage);
                }
            }
            return result;
        }

        /// <summary>
        /// Filters on several threads; the order of the input is kept.
        /// </summary>
        public IEnumerable<CollectionPoint> GetFilteredCollectionpointsParallel(IEnumerable<CollectionPoint> collectionPoints, IList<CollectionPointFilter> filters)
        {
            return collectionPoints.AsParallel().AsOrdered().Where(cp => filters.All(f => f.Matches(cp))).ToList();
        }
    }
}
