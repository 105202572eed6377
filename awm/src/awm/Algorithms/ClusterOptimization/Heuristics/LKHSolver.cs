/*
 * Solves an asymmetric traveling-salesman tour over every vertex of the graph by handing it to the
 * external LKH program through files. Solve turns edge collection costs into a full n×n matrix and
 * writes it in TSPLIB ATSP format. It also writes a parameter file naming the tour output and the
 * run count, starts lkh.exe or lkh32.exe, and waits for it. It then maps the tour's 1-based
 * numbers back to vertices. Finally the cyclic tour is rotated to begin at the end node directly
 * followed by the start node, and an exception is thrown when no such adjacent pair exists. The
 * order of vertexList fixes the numbering both when writing and when decoding.
 */
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using Zalnetec.Library;
using Zalnetec.Library.Logging;
using QuikGraph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Heuristics
{
    public class LKHSolver
    {
        /// <summary>
        /// Löst das Tourenproblem nach Lin-Kernigham-Heuristik und liefert die Sequenz der Knoten.
        /// </summary>
        /// <returns></returns>
        public List<ClusterOptimizationNode> Solve(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph, int startNodeID, int endNodeID, string workingDirectory, string jobID, int runs)
        {
            Stopwatch totalTime = Stopwatch.StartNew();

            Stopwatch createDmTime = Stopwatch.StartNew();
            double[,] distanceMatrix = new double[graph.VertexCount, graph.VertexCount];
            Dictionary<int, ClusterOptimizationNode> nodeIndices = new Dictionary<int, ClusterOptimizationNode>();

            //Alle Kantengewichte werden um den Betrag der minimalen Sammelkosten erhöht
            double minValue = Math.Abs(graph.Edges.Min(x => x.Tag.CollectionCosts));
            List<ClusterOptimizationNode> vertexList = graph.Vertices.ToList();


            // Among parallel edges between the same pair, the last one enumerated sets the weight.
            Dictionary<ClusterOptimizationNode, Dictionary<ClusterOptimizationNode, double>> arcWeights = new Dictionary<ClusterOptimizationNode, Dictionary<ClusterOptimizationNode, double>>();
            foreach (var edge in graph.Edges)
            {
                if (!arcWeights.ContainsKey(edge.Source))
                {
                    arcWeights[edge.Source] = new Dictionary<ClusterOptimizationNode, double>();
                }

                arcWeights[edge.Source][edge.Target] = edge.Tag.CollectionCosts + minValue;
            }


            //Startet einzelne Schleifendurchläufe für jeden Knoten i im Graphen
            for (int i = 0; i < vertexList.Count; i++)
            {
                ClusterOptimizationNode currentNode = vertexList[i];
                // Row i is written as node i+1 in the LKH file; this map decodes the tour back to
                // vertices.
                nodeIndices.Add(i, currentNode);

                //Prüft jede Arc des aktuellen Knoten i für alle Nebenknoten j im Graphen
                for (int j = 0; j < vertexList.Count; j++)
                {
                    //Wenn es sich um die gleichen Knoten handelt wird die Schleife übersprungen, da die Distanzen hierfür Null sind
                    if (i == j)
                    {
                        distanceMatrix[i, j] = 0;
                        continue;
                    }

                    //Der andere Knotenkandidat für die entsprechende Arc
                    ClusterOptimizationNode otherNode = vertexList[j];

                    //Versucht im Graphen die entsprechende Arc zu finden. Hierfür muss zumindest eine Kante von einem zum anderen Knoten existieren
                    double edgeWeight = ClusterOptimizationConstants.PositiveInfinity;

                    // Pairs with no direct arc keep the weight PositiveInfinity, so the solver avoids
                    // them where it can.
                    if (arcWeights.ContainsKey(currentNode) && arcWeights[currentNode].ContainsKey(otherNode))
                    {
                        edgeWeight = arcWeights[currentNode][otherNode];
                    }

                    distanceMatrix[i, j] = edgeWeight;
                }
            }

            createDmTime.Stop();
            Console.WriteLine("Creating DM for LKH Solver took {0}ms", createDmTime.ElapsedMilliseconds);


            //Erstellung der TSP-Datei für LKH
            Stopwatch createDMFileTime = Stopwatch.StartNew();
            // The job ID names three sibling files in workingDirectory, with the extensions .tsp,
            // .par and .solution; existing files with these names are overwritten.
            string filePath = System.IO.Path.Combine(workingDirectory, jobID);

            string tspFilePath = filePath + ".tsp";
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(tspFilePath, false))
            {
                file.WriteLine(string.Format("NAME: atsp"));
                file.WriteLine(string.Format("TYPE: {0}", "ATSP"));
                // FULL_MATRIX means n rows of n weights, with row i giving the costs from node i+1
                // to every node.
                file.WriteLine(string.Format("DIMENSION: {0}", distanceMatrix.GetLength(0)));
                file.WriteLine(string.Format("EDGE_WEIGHT_TYPE: EXPLICIT"));
                file.WriteLine(string.Format("EDGE_WEIGHT_FORMAT: FULL_MATRIX"));
                file.WriteLine(string.Format("EDGE_DATA_FORMAT: EDGE_LIST"));
                file.WriteLine("EDGE_WEIGHT_SECTION");

                for (int row = 0; row < distanceMatrix.GetLength(0); row++)
                {
                    for (int col = 0; col < distanceMatrix.GetLength(0); col++)
                    {
                        // Each weight is truncated toward zero to an integer, for example 7.9
                        // becomes 7, so cost differences below 1 are lost.
                        file.Write(((int)(distanceMatrix[row, col])).ToString() + " ");
                    }

                    file.WriteLine();
                }

                file.WriteLine("EOF");

                file.Close();
            }
            createDMFileTime.Stop();
            Console.WriteLine("Creating DM-File for LKH Solver took {0}ms", createDMFileTime.ElapsedMilliseconds);


            //Erstellung der Parameter-Datei für LKH
            string parametersFilePath = filePath + ".par";
            string solutionOutputFile = filePath + ".solution";
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(parametersFilePath))
            {
                // These paths must match the ones used above and below, because the solver reads
                // the .tsp file and the tour is later read from the .solution file.
                file.WriteLine("PROBLEM_FILE = {0}", tspFilePath);
                file.WriteLine("TOUR_FILE = {0}", solutionOutputFile);
                file.WriteLine("PRECISION = 1");
                file.WriteLine("RUNS = {0}", runs);
            }


            //Startet einen neuen LKH-Prozess
            Stopwatch callProcessTime = Stopwatch.StartNew();
            Process lkhSolver = new Process();
            ProcessStartInfo info = null;

            // The executable is chosen by the OS bitness and named without a directory, so it is
            // resolved by the process start rules rather than by workingDirectory.
            if (System.Environment.Is64BitOperatingSystem)
            {
                info = new ProcessStartInfo(@"lkh.exe");
            }
            else
            {
                info = new ProcessStartInfo(@"lkh32.exe");
            }

            info.UseShellExecute = false;   // Required for redirect
            info.RedirectStandardInput = false;
            info.RedirectStandardOutput = false;
            info.RedirectStandardError = false;
            info.CreateNoWindow = true;   // when false, windows form show

            // The parameter file path is quoted so that paths containing spaces reach the solver
            // as one argument.
            info.Arguments = string.Format(" \"{0}\"",
                                            parametersFilePath);
            lkhSolver.StartInfo = info;
            lkhSolver.Start();
            // Blocks with no timeout; the tour file is only read after the solver has exited.
            lkhSolver.WaitForExit();
            lkhSolver.Dispose();
            callProcessTime.Stop();
            Console.WriteLine("Calling LKH Process took {0}ms", callProcessTime.ElapsedMilliseconds);



            //Parsen der LKH-Lösung, um sie in den eigenen Algorithmus einzuordnen
            Stopwatch solutionParseTime = Stopwatch.StartNew();
            List<ClusterOptimizationNode> nodeSequence = new List<ClusterOptimizationNode>();

            //Einlesen der LKH-Solution
            using (System.IO.StreamReader file = new System.IO.StreamReader(solutionOutputFile))
            {
                // Tour numbers lie between the TOUR_SECTION line and the -1 terminator. Example:
                // the lines TOUR_SECTION, 3, 1, 2, -1 yield the matrix rows 2, 0 and 1.
                string[] lines = file.ReadToEnd().Replace("\r", "").Split('\n');
                int startIndex = lines.ToList().IndexOf("TOUR_SECTION") + 1;
                int endIndex = lines.ToList().IndexOf("-1");
                for (int tourLine = startIndex; tourLine < endIndex; tourLine++)
                {
                    int currentNodeIndex = Convert.ToInt32(lines[tourLine]) - 1;
                    nodeSequence.Add(nodeIndices[currentNodeIndex]);
                }
            }

            solutionParseTime.Stop();
            Console.WriteLine("Parsing LKH solution took {0}ms", solutionParseTime.ElapsedMilliseconds);



            //Es könnte natürlich sein, dass der TSP-Algorithmus einen Zyklus liefert der nicht mit den Endknoten beginnt. Dieser müsste noch gefunden und rotiert werden
            Stopwatch circleTime = Stopwatch.StartNew();
            bool endStartPairFound = false;
            foreach (var node in nodeSequence.Where(x => x.ReferencedNode.NodeID == endNodeID))
            {

                // Looks for the end node whose cyclic successor is the start node. Example: IDs
                // [7,9,4,2] with end 2 and start 7 match at index 3, because (3+1)%4 is 0, which
                // holds 7. The rotation then gives [2,7,9,4].
                if (nodeSequence[(nodeSequence.IndexOf(node) + 1) % nodeSequence.Count].ReferencedNode.NodeID == startNodeID)
                {
                    int index = nodeSequence.IndexOf(node);
                    List<ClusterOptimizationNode> rotatedSequence = new List<ClusterOptimizationNode>(nodeSequence.GetRange(index, nodeSequence.Count - index));
                    rotatedSequence.AddRange(nodeSequence.GetRange(0, index));

                    nodeSequence = rotatedSequence;
                    endStartPairFound = true;
                    break;
                }
            }

            circleTime.Stop();
            Console.WriteLine("Re-arranging LKH solution took {0}ms", circleTime.ElapsedMilliseconds);

            if (endStartPairFound == false)
            {
                // Thrown when no end node is directly followed by the start node anywhere in the
                // cyclic tour.
                throw new Exception("Die Lösung der Optimierung ist fehlerhaft. Das Tupel (End-Knoten, Start-Knoten) wurde nicht gefunden.");
            }

            totalTime.Stop();

            return nodeSequence;
        }
    }
}
