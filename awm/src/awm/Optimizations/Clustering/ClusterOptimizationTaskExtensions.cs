/*
 * Resolves a cluster optimization task's start and end locations to their nearest intersections in
 * the scenario network, using the KDTreeController.Instance lookup limited by the optimization's
 * MaxDistanceLocationToReference. The start is resolved and checked before the end, so a start
 * that fails stops the method before EndIntersection is touched.
 */
using zalnetec.awm.Data;
using zalnetec.awm.Geographic.Locations;

namespace zalnetec.awm.Optimizations.Clustering
{
    public static class ClusterOptimizationTaskExtensions
    {
        #region Methods

        /// <summary>
        /// Setzt die Start- und Endkreuzung im Orginalnetz für diesen Optimierungstask
        /// </summary>

        public static void SetStartAndEndIntersection(this ClusterOptimizationTask task, ClusterOptimization optimization)
        {
            task.StartIntersection = KDTreeController.Instance.GetNearestIntersectionNeighbour(task.Start.Position, optimization.Scenario.Network, optimization.MaxDistanceLocationToReference);
            // The lookup result is assigned before this check, so on failure StartIntersection
            // already holds null when the user-facing exception is thrown.
            if (task.StartIntersection == null)
            { 
                throw new Zalnetec.Library.UserErrorException($"Für den Standort '{task.Start}' wurde keine Kreuzung im Streckennetz gefunden. Vielleicht liegt der Standort zu weit weg von der nächsten Kreuzung?");
            }

       
            task.EndIntersection = KDTreeController.Instance.GetNearestIntersectionNeighbour(task.End.Position, optimization.Scenario.Network, optimization.MaxDistanceLocationToReference);
            if (task.EndIntersection == null)
            { 
                throw new Zalnetec.Library.UserErrorException($"Für den Standort '{task.End}' wurde keine Kreuzung im Streckennetz gefunden. Vielleicht liegt der Standort zu weit weg von der nächsten Kreuzung?");
            }
        }

        #endregion
    }
}
