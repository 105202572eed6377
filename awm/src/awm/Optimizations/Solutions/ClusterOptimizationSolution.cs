/*
 * Result of a cluster optimization, holding arc routes and their integer ids.
 */
using zalnetec.awm.Transport.ArcRoutes;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Optimizations.Solutions
{
    [Serializable]
    public class ClusterOptimizationSolution : Solution
    {
        #region Fields

        /// <summary>
        /// Serialization skips this field and deserialization does not run initializers, so a
        /// deserialized solution has null Routes and keeps only RouteIds.
        /// </summary>
        [NonSerialized]
        private List<ArcRoute> routes = new List<ArcRoute>();
        private List<int> routeIds = new List<int>();

        #endregion

        #region Properties

        public List<ArcRoute> Routes
        {
            get { return routes; }
            set { routes = value; }
        }

        public List<int> RouteIds
        {
            get { return routeIds; }
            set { routeIds = value; }
        }

        #endregion
    }
}
