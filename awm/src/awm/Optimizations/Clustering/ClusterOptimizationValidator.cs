using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;

namespace zalnetec.awm.Optimizations.Clustering
{
    /// <summary>
    /// Prüft Optimierungsaufgaben vor dem Senden an den Optimierungsserver.
    /// </summary>
    public class ClusterOptimizationValidator
    {
        private readonly int maxNumberOfComponents;

        /// <param name="maxNumberOfComponents">Höchstzahl der nicht verbundenen Teile des Gebiets.</param>
        public ClusterOptimizationValidator(int maxNumberOfComponents)
        {
            this.maxNumberOfComponents = maxNumberOfComponents;
        }

        public void Validate(ClusterOptimization optimization)
        {
            if (optimization.Scenario == null)
                throw new ValidationException("Für die Optimierung wurde kein Planungsprojekt ausgewählt", "Scenario");
            if (optimization.Scenario.Network == null)
                throw new ValidationException("Das Planungsprojekt besitzt kein Streckennetz", "Scenario.Network");
            if (optimization.Tasks.Count == 0)
                throw new ValidationException("Es wurden keine Abfuhrgebiete für die Optimierung ausgewählt", "Tasks");
            foreach (var task in optimization.Tasks)
            {
                Validate(task);
            }
        }

        public void Validate(ClusterOptimizationTask task)
        {
            if (task.Cluster == null)
                throw new ValidationException("Eine Optimierungsaufgabe besitzt keinen Cluster der optimiert werden kann", "Cluster");
            if (task.Start == null || task.End == null)
                throw new ValidationException($"Für den Cluster '{task.Cluster.Name}' wurde kein Start oder Ende ausgewählt", "Start");
            if (task.Cluster.Vehicle == null)
                throw new ValidationException($"Für den Cluster '{task.Cluster.Name}' wurde kein Standardfahrzeug angegeben", "Vehicle");
            if (task.Cluster.Count <= 1)
                throw new ValidationException($"Der Cluster '{task.Cluster.Name}' muss nicht optimiert werden, da er höchstens eine Sammelstelle enthält", "Cluster");

            int components = CountComponents(task.Cluster.GetArcs());
            if (components > maxNumberOfComponents)
                throw new ValidationException($"Der Cluster '{task.Cluster.Name}' besteht aus {components} nicht verbundenen Teilen, erlaubt sind höchstens {maxNumberOfComponents}", "Cluster");
        }

        /// <summary>
        /// Zählt die zusammenhängenden Teile der Kanten (Kanten mit gemeinsamer Kreuzung gehören zusammen).
        /// </summary>
        private static int CountComponents(IReadOnlyCollection<Arc> arcs)
        {
            var parent = new Dictionary<Intersection, Intersection>();
            Intersection Find(Intersection i)
            {
                while (parent[i] != i)
                {
                    parent[i] = parent[parent[i]];
                    i = parent[i];
                }
                return i;
            }
            foreach (var arc in arcs)
            {
                var ends = new[] { arc }.GetIntersections(true).ToList();
                foreach (var i in ends)
                {
                    if (!parent.ContainsKey(i)) parent[i] = i;
                }
                for (int k = 1; k < ends.Count; k++)
                {
                    parent[Find(ends[k])] = Find(ends[0]);
                }
            }
            return parent.Keys.Select(Find).Distinct().Count();
        }
    }
}
