using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.ArcRoutes;
using System.Threading;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering
{
	/// <summary>
	/// Zuordnung der Kanten eines Clusters anhand von einer oder mehrerer Entsorgungsrouten. Diese Routen müssen in ihrer Richtung
	/// Teil der Entsorgung im Cluster sein!
	/// </summary>
	public class ClusterAssignmentByRoutes : Verbose
	{
		/// <summary>
		/// Erstellt einen Cluster-Controller, der die Kanten eines Clusters anhand der gegebenen Routen bestimmen kann.
		/// </summary>
		public ClusterAssignmentByRoutes() : base(false)
		{
			this.Routes = new List<ArcRoute>();
		}

		/// <summary>
		/// Erstellt einen Cluster-Controller, der die Kanten eines Clusters anhand der gegebenen Routen bestimmen kann.
		/// </summary>
		public ClusterAssignmentByRoutes(Scenario scenario, Cluster cluster) : base(false)
		{
			this.Scenario = scenario;
			this.Cluster = cluster;
			this.Routes = new List<ArcRoute>();
		}

		/// <summary>
		/// Das Planungsprojekt.
		/// </summary>
		public Scenario Scenario { get; set; }

		/// <summary>
		/// Der Cluster.
		/// </summary>
		public Cluster Cluster { get; set; }

		/// <summary>
		/// Die Routen der Planungssituation. Die Entsorgungsrelevante Routen müssen in ihrer Richtung dem Cluster zugeordnet werden.
		/// </summary>
		public List<ArcRoute> Routes { get; set; }

		/// <summary>
		/// Bestimmt, ausgehend von den gegebenen Routen, welche Kanten Teil des Clusters werden sollen.
		/// </summary>
		public void Execute()
		{
			// Only sections with demand whose arc is linked in the scenario are taken; arcs
			// already in the cluster are skipped, so running twice adds nothing new.
			foreach (ArcRoute route in this.Routes)
			{
				for (int i = 0; i < route.Sections.Count; i++)
				{
					if (route.Sections[i].Demand && this.Scenario.IsLinked(route.Sections[i].Arc) && !this.Cluster.Contains(route.Sections[i].Arc))
					{
						this.Cluster.Add(route.Sections[i].Arc);
						// For a two-sided arc the reverse arc is added as well, but only if it
						// exists, is linked and is not yet contained.
						if (route.Sections[i].Arc.Type == zalnetec.awm.Transport.RoadNetworks.ArcType.BothSides &&
							route.Sections[i].Arc.Reverse != null &&
							this.Scenario.IsLinked(route.Sections[i].Arc.Reverse) &&
							!this.Cluster.Contains(route.Sections[i].Arc.Reverse))
						{
							this.Cluster.Add(route.Sections[i].Arc.Reverse);
						}
					}
				}
			}

			// Reports completion even when no arc was added; Validate is not called here, so null
			// Scenario, Cluster or Routes fail inside the loop.
			OnFinished("Zuordnung abgeschlossen");
		}

		/// <summary>
		/// Führt die Zuordnung anhand der Routen als neuen Thread aus.
		/// </summary>
		public void ExecuteAsThread()
		{
			// Execute runs on a new thread and mutates the cluster there, so callers must wait for
			// the finished notification before reading the cluster.
			Thread calculationThread = new Thread(new ThreadStart(() =>
			{
				try
				{
					Execute();
				}
				catch (Exception ex)
				{
					OnAborted(ex);
				}
			}));
			calculationThread.Start();
		}

		/// <summary>
		/// Überprüft die Voraussetzung für die erfolgreiche Ausführung des Controllers.
		/// </summary>
		public void Validate()
		{
			if (this.Scenario == null)
			{
				throw new Exception("Es wurde kein Planungsprojekt übergeben.");
			}
			if (this.Cluster == null)
			{
				throw new Exception("Es wurde kein Cluster übergeben.");
			}
			if (this.Routes == null || this.Routes.Count == 0)
			{
				throw new Exception("Es wurden keine Routen übergeben.");
			}
		}
	}
}
