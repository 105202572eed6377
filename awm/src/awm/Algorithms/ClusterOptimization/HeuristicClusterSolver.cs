/*
 * Turns each cluster task of a problem into a route. For each task it builds a road network
 * filtered by vehicle and region, keeps only its largest strongly connected component, and passes
 * it through the ArcsToNodesTransformer stages: instance graph, street-distance graph, ATSP graph
 * with extra edges, LKH solve, and back to edges and an arc route. The chosen OptimizationMethod
 * decides whether a DepthLimitedDijkstra is used, and on which graph, in both the edge-adding and
 * the back-transformation step. It also sets how many LKH runs are made. Each stage consumes what
 * the previous one produced on the same per-task transformer. Progress and German status texts go
 * out through the Verbose events, and all routes are collected into one solution.
 */
using zalnetec.awm.Algorithms.ClusterOptimization.Heuristics;
using zalnetec.awm.Algorithms.ClusterOptimization.Routing;
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using zalnetec.awm.Algorithms.ClusterOptimization.Transformers;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Optimizations.Solutions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Validation;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;

using QuikGraph;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;


namespace zalnetec.awm.Algorithms.ClusterOptimization
{
	public class HeuristicClusterSolver : Verbose
	{
		#region Public Methods
		/// <summary>
		/// Solves each task on its own and appends its route to the returned solution; skipped
		/// tasks add no route. The first exception in any task stops the loop, raises OnAborted and
		/// returns the routes built so far, so OnFinished is raised only when every task finishes
		/// or is skipped.
		/// </summary>
		public ClusterOptimizationSolution SolveNew(Optimizations.Clustering.ClusterOptimization problem, ResourceManager resources, string workingDirectory)
		{
			if (problem == null)
			{
				throw new NullReferenceException("Es wurde keine Problemstellung übergeben");
			}

			OnMessageAnnounced("Bereite Optimierung vor...");
			ClusterOptimizationSolution solution = new ClusterOptimizationSolution();


			// These three limits are passed to every DepthLimitedDijkstra created below, both for
			// adding edges and for transforming back, so they only affect FAST and FAST_NOTURNS.
			int depthLimit = 500;
			double depthLimitDistance = 1000;
			double epsilon = 100;

			foreach (ClusterOptimizationTask task in problem.Tasks)
			{
				try
				{
					Console.WriteLine("************************");

					Stopwatch taskWatch = Stopwatch.StartNew();

					OnProgressChanged(0);
					// A cluster with zero or one entry skips all graph work; progress jumps to 100
					// and the next task starts.
					if (task.Cluster.Count <= 1)
					{
						OnProgressChanged(100);
						OnMessageAnnounced("Der Cluster muss nicht optimiert werden, da weniger als 3 Punkte angefahren werden");
                        continue;
					}
                    
                    // Turn costs from the problem are set on this per-task transformer before any
                    // of its transform calls.
                    ArcsToNodesTransformer transformerATSP = new ArcsToNodesTransformer(task);
					transformerATSP.DefaultUTurnCosts = problem.UTurnCosts;
					transformerATSP.DefaultLeftTurnCosts = problem.LeftTurnCosts;
					transformerATSP.DefaultRightTurnCosts = problem.RightTurnCosts;

                    //########################################################
                    //## Stage 1: Transform the original graph to instance graph
                    //########################################################
                    OnProgressChanged(10);
					OnMessageAnnounced("Bereite Initial-Graph für die Optimierung vor (" + task.Cluster.Name + ")");

					zalnetec.awm.Transport.RoadNetworks.RoadNetwork subNetwork = new Transport.RoadNetworks.RoadNetwork();
					// An arc joins the sub-network only if it fits the vehicle category, is not
					// disabled and, when a region is given, has at least one point inside it. With
					// no region, every compatible enabled arc is kept.
					foreach (var arc in problem.Scenario.Network.ToList())
					{
						bool isVehicleCompatible = ClusterHelper.IsArcVehicleCategoryCompatible(arc, task.Cluster.Vehicle.Category, true);
						bool isInRegion = true;

						if (task.NetworkRegion != null)
						{
							if (arc.Points.Any(p => task.NetworkRegion.Contains(p)))
							{
								isInRegion = true;
							}
							else
							{
								isInRegion = false;
							}
						}


						if (isVehicleCompatible && isInRegion && !arc.IsDisabled)
						{
							subNetwork.Add(arc);
						}
					}

					//bei einem eingeschränketen strassennetz muss sichergestellt werden, dass die pflichtpunkte im netzwerk liegen
					if (subNetwork != problem.Scenario.Network)
					{
						//zunächst alte komponeten entfernen
						ComponentValidator validator = new ComponentValidator(subNetwork, false);
                        
						// Components are sorted largest first, and all but the first are dropped
						// by removing every arc that begins in them, so routing stays inside one
						// strongly connected part. With components of 40, 3 and 1 intersections,
						// the arcs starting in the 3- and 1-intersection parts are removed.
						foreach (var component in validator.GetStronglyConnectedComponents().OrderByDescending(x => x.Count).Skip(1))
						{
							var arcsToRemove = subNetwork.Where(x => component.Contains(x.Begin)).ToList();
							subNetwork.Remove(arcsToRemove);
						}

						//test of subnetwork contains start and end point
						var nodesOfNetwork = new HashSet<Intersection>(subNetwork.Select(x => x.Begin).Union(subNetwork.Select(x => x.End)));

						// Start and end must still be endpoints of some kept arc. Otherwise the
						// user gets an error naming the location, which the catch below turns into
						// an abort of the whole solve.
						if(!nodesOfNetwork.Contains(task.StartIntersection))
						{
							throw new UserErrorException(string.Format("Für den Standort '{0}' wurde keine Kreuzung im Teil-Streckennetz gefunden.", task.Start.ToString()));
						}

						if (!nodesOfNetwork.Contains(task.EndIntersection))
						{
							throw new UserErrorException(string.Format("Für den Standort '{0}' wurde keine Kreuzung im Teil-Streckennetz gefunden.", task.End.ToString()));
						}
					}

					// All later stages build on this instance graph of the filtered sub-network,
					// with the task's start and end intersections fixed.
					var instanceGraphSubGraph = transformerATSP.TransformToInstanceGraph(task.Cluster, subNetwork,  task.StartIntersection, task.EndIntersection);

					//########################################################
					//## Stage 2: Transform the instance graph to street distance est. directed graph
					//########################################################
					OnProgressChanged(20);
					OnMessageAnnounced("Bereite Distanz-Graph für die Optimierung vor (" + task.Cluster.Name + ")");
					var distanceGraph = transformerATSP.TransformToStreetDistanceDirectedGraph(instanceGraphSubGraph);

					//########################################################
					//## Stage 3: Transform the instance graph to a graph which only holds the points to service at cluster and add additional edges to fulfill symmetric triangle inequation
					//########################################################
					OnProgressChanged(30);
					OnMessageAnnounced("Bereite Graph für die Optimierung vor (1/2) (" + task.Cluster.Name + ")");
					// zigZagNodes is filled here and passed unchanged to every later stage that
					// adds edges or transforms back.
					var atspGraph = transformerATSP.TransformToATSPGraph(instanceGraphSubGraph, out var zigZagNodes);
                    // With fewer than three ATSP vertices the task is skipped without adding edges
                    // or calling the solver.
                    if(atspGraph.VertexCount < 3)
                    {
						OnProgressChanged(100);
						OnMessageAnnounced("Der Cluster muss nicht optimiert werden, da weniger als 3 Punkte angefahren werden");
						continue;
					}
                    

                    OnProgressChanged(40);
                    OnMessageAnnounced("Bereite Graph für die Optimierung vor (2/2) (" + task.Cluster.Name + ")");



                    //########################################################
                    //## Stage 4: Calculate additional Distances of each node pair
                    //########################################################
                    Stopwatch externalEdgeTimer = Stopwatch.StartNew();
                    
                    // FULL calls AddExternalEdges without a DepthLimitedDijkstra, FAST searches
                    // the street-distance graph with one, and FAST_NOTURNS searches the instance
                    // graph instead; any other value adds no edges.
                    DepthLimitedDijkstra depthLimitedDijkstra = null;
					switch (problem.OptimizationMethod)
					{
                        case HeuristicClusterSolverMethod.FULL:
                            transformerATSP.AddExternalEdges(atspGraph, distanceGraph, zigZagNodes, resources);
                            break;

                        case HeuristicClusterSolverMethod.FAST:
                            depthLimitedDijkstra = new DepthLimitedDijkstra(distanceGraph, depthLimit, depthLimitDistance, epsilon);
                            transformerATSP.AddExternalEdgesUsingStreetDistanceDirectedGraph(atspGraph, distanceGraph, zigZagNodes, resources, depthLimitedDijkstra);
                            break;

                        case HeuristicClusterSolverMethod.FAST_NOTURNS:
							depthLimitedDijkstra = new DepthLimitedDijkstra(instanceGraphSubGraph, depthLimit, depthLimitDistance, epsilon);
                            transformerATSP.AddExternalEdgesUsingInstanceGraph(atspGraph, instanceGraphSubGraph, zigZagNodes, resources, depthLimitedDijkstra);
                            break;
                    }

                    externalEdgeTimer.Stop();
                    Console.WriteLine("Adding external edges took {0}ms", externalEdgeTimer.ElapsedMilliseconds);

                    

                    //########################################################
                    //## Stage 5: Solve the ATSP tour TSP to get tour with minimum route distance
                    //########################################################
                    OnProgressChanged(70);
					OnMessageAnnounced("Cluster wird optimiert... (" + task.Cluster.Name + ")");
					Stopwatch lkhTimer = Stopwatch.StartNew();

					// Set amount of computed different optimizations
					int runs = 10;
					// FULL keeps 10 LKH runs; both fast methods use a single run.
					switch (problem.OptimizationMethod)
					{
						case HeuristicClusterSolverMethod.FAST:
						case HeuristicClusterSolverMethod.FAST_NOTURNS:
							runs = 1;
							break;
					}
					// The GUID is the name the LKH files of this task share in the working
					// directory, so the cleanup below can delete exactly those files by it.
					Guid guid = Guid.NewGuid();
					List<ClusterOptimizationNode> solvedSolution = new LKHSolver().Solve(atspGraph, ArcsToNodesTransformer.FAKE_START_NODE_ID, ArcsToNodesTransformer.FAKE_END_NODE_ID, workingDirectory, guid.ToString(), runs);
					lkhTimer.Stop();
					Console.WriteLine("LKH solver took {0}ms", lkhTimer.ElapsedMilliseconds);

                    //########################################################
                    //## Stage 6 & 7: Transform back
                    //########################################################
                    OnProgressChanged(90);
                    OnMessageAnnounced("Optimierung wird zurück übersetzt (" + task.Cluster.Name + ")");

                    Stopwatch transformBackwardWatch = Stopwatch.StartNew();

                    // Mirrors the Stage 4 choice: each fast method builds a fresh
                    // DepthLimitedDijkstra on the same graph with the same limits, while FULL uses
                    // none.
                    DepthLimitedDijkstra deepLimitedDijkstraForTransformation = null;
                    List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> edges = null;
                    switch (problem.OptimizationMethod)
                    {
                        case HeuristicClusterSolverMethod.FULL:
                            edges = transformerATSP.TransformATSPNodesInInstanceGraphEdges(solvedSolution, instanceGraphSubGraph, distanceGraph, atspGraph, zigZagNodes);
                            break;

                        case HeuristicClusterSolverMethod.FAST:
                            deepLimitedDijkstraForTransformation = new DepthLimitedDijkstra(distanceGraph, depthLimit, depthLimitDistance, epsilon);
							edges = transformerATSP.TransformATSPNodesInInstanceGraphEdgesUsingStreetDistanceDirectedGraph(solvedSolution, instanceGraphSubGraph, distanceGraph, atspGraph, zigZagNodes, deepLimitedDijkstraForTransformation);
                            break;

                        case HeuristicClusterSolverMethod.FAST_NOTURNS:
							deepLimitedDijkstraForTransformation = new DepthLimitedDijkstra(instanceGraphSubGraph, depthLimit, depthLimitDistance, epsilon);
							edges = transformerATSP.TransformATSPNodesInInstanceGraphEdgesUsingInstanceGraph(solvedSolution, instanceGraphSubGraph, atspGraph, zigZagNodes, deepLimitedDijkstraForTransformation);
                            break;
                    }
                    
					var route = transformerATSP.TransformEdgesToAnArcRoute(edges);
					route.Name = task.RouteName;

					// correct route: is preferred backwards?
					foreach (var section in route.Sections)
					{
						// Only sections whose arc prefers backwards are changed, and they are set
						// to backwards; all other sections keep the direction the route gave them.
						if(section.Arc.IsBackwardsPreferred)
						{
							section.IsBackwards = section.Arc.IsBackwardsPreferred;
						}
					}

					// calculate demands of route
					new zalnetec.awm.Transport.ArcRoutes.ArcRouteHelper().SetDemandOnFirstUsage(route);


					transformBackwardWatch.Stop();
					Console.WriteLine("Transforming back took {0}ms", transformBackwardWatch.ElapsedMilliseconds);

					//cleanup
					OnMessageAnnounced("Optimierungsdateien werden gelöscht");
					// Deletes the files in the working directory whose names match this task's
					// GUID.
					Zalnetec.Library.IO.FileHelper.DeleteLike(workingDirectory, guid.ToString());
					OnProgressChanged(100);
					OnMessageAnnounced("Optimierung abgeschlossen (" + task.Cluster.Name + ")");
                    solution.Routes.Add(route);

                    taskWatch.Stop();
                    Console.WriteLine(">>>> Opt took {0}ms", taskWatch.ElapsedMilliseconds);
                }
				catch (Exception exc)
				{
					// Any failure, including the UserErrorException for a missing start or end,
					// ends the whole solve here rather than only this task.
					OnAborted(exc);
					return solution;
				}
			}

			OnFinished("Optimierungen abgeschlossen");
			return solution;
		}
		#endregion

        /// <summary>
        /// Selects the pipeline variant used in Stages 4 to 7; the Description attributes hold the
        /// German display labels.
        /// </summary>
        public enum HeuristicClusterSolverMethod
        {
            [Description("Genau")]
            FULL,

            [Description("Ungenau auf längere Distanzen")]
            FAST,

            [Description("Ungenau auf längere Distanzen und ohne Abbiegekosten")]
            FAST_NOTURNS
        }
    }
}
