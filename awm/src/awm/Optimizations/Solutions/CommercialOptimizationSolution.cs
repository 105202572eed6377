/*
 * Result of a commercial optimization: the optimized collection point list and the point routes.
 * Both start as empty lists, not null.
 */
using zalnetec.awm.Optimizations.Solutions;
using System;
using System.Collections.Generic;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Optimizations.Solutions
{
    [Serializable]
    public class CommercialOptimizationSolution: Solution
    {
        #region Properties
        public List<CollectionPoint> OptimizedCollectionPointList { get; set; } = new List<CollectionPoint>();
        public List<PointRoute> PointRoutes { get; set; } = new List<PointRoute>();
        #endregion
    }
}
