using System;
using System.ComponentModel;
using System.Xml;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Optimizations.Clustering
{
    /// <summary>
    /// Optimierung der Routen einer oder mehrerer Abfuhrgebiete (je Gebiet eine Aufgabe) mit den
    /// Einstellungen für Abbiegekosten, Suchradius und Solver.
    /// </summary>
    [Serializable]
    public class ClusterOptimization : AbstractOptimization
    {
        public Scenario Scenario { get; set; }

        public BindingList<ClusterOptimizationTask> Tasks { get; set; } = new BindingList<ClusterOptimizationTask>();

        public int LeftTurnCosts { get; set; }

        public int RightTurnCosts { get; set; }

        public int UTurnCosts { get; set; }

        /// <summary>
        /// Maximaler Abstand in Metern zwischen Start bzw. Ende und der nächsten Kreuzung.
        /// </summary>
        public int MaxDistanceLocationToReference { get; set; }

        public HeuristicClusterSolver.HeuristicClusterSolverMethod OptimizationMethod { get; set; }

        public SolverName SolverName { get; set; }

        /// <summary>
        /// Die Routen werden nach der Optimierung gekürzt.
        /// </summary>
        public bool TrimRoutes { get; set; }

        /// <summary>
        /// Ergänzt die Basisdaten um die Einstellungen und je Aufgabe Gebiet, Start, Ende und
        /// Routenname.
        /// </summary>
        public override XmlDocument Serialize()
        {
            XmlDocument document = base.Serialize();
            XmlElement root = document.DocumentElement;
            root.SetAttribute("scenarioId", Scenario.GetIdIfNotNull().ToString());
            root.SetAttribute("solver", SolverName.ToString());
            root.SetAttribute("trimRoutes", TrimRoutes.ToString());
            root.SetAttribute("maxDistanceLocationToReference", MaxDistanceLocationToReference.ToString());
            root.SetAttribute("leftTurnCosts", LeftTurnCosts.ToString());
            root.SetAttribute("rightTurnCosts", RightTurnCosts.ToString());
            root.SetAttribute("uTurnCosts", UTurnCosts.ToString());
            foreach (var task in Tasks)
            {
                XmlElement taskElement = document.CreateElement("Task");
                taskElement.SetAttribute("clusterId", task.Cluster.GetIdIfNotNull().ToString());
                taskElement.SetAttribute("startId", task.Start.GetIdIfNotNull().ToString());
                taskElement.SetAttribute("endId", task.End.GetIdIfNotNull().ToString());
                taskElement.SetAttribute("routeName", task.RouteName ?? string.Empty);
                root.AppendChild(taskElement);
            }
            return document;
        }
    }
}
