/*
 * Builds an arc route from a point route. Each point that carries collection points is mapped to
 * one road-network arc of the scenario, and consecutive arcs are then joined by shortest paths.
 * For each such point the direction of travel comes from a neighbouring point at a different
 * position. Where the first collection point links to two arcs, the arc whose local heading is
 * closer to that direction wins.
 */
using System;
using System.Linq;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.ArcRoutes;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Dient dazu PointRoutes in ArcRoutes zu konvertieren.
    /// </summary>
    public class PointRouteToArcRouteConverter
    {
        /// <summary>
        /// Konvertiert eine PointRoute zu einer ArcRoute.
        /// </summary>
        /// <param name="pointRoute">Punktroute, die konvertiert werden soll</param>
        /// <param name="scenario">Szenario, dessen Streckennetz für die Konvertierung verwendet wird</param>
        /// <returns>Konvertierte ArcRoute</returns>
        public ArcRoute Convert(PointRoute pointRoute, Scenario scenario)
        {
            // Initialisieren der ArcRoute.
            ArcRoute arcRoute = new ArcRoute();

            // The set rejects repeats and the list keeps first-seen order, so each picked arc
            // appears once, in the order the route reaches it.
            System.Collections.Generic.HashSet<Transport.RoadNetworks.Arc> foundArcs = new System.Collections.Generic.HashSet<Transport.RoadNetworks.Arc>();
            System.Collections.Generic.List<Transport.RoadNetworks.Arc> possibleArcs = new System.Collections.Generic.List<Transport.RoadNetworks.Arc>();
            // Advanced on every iteration, including the skip path, so it always equals prp's
            // index in the route.
            int foundIndex = 0;
            bool hasCollectionPoints = false;
            foreach (PointRoutePoint prp in pointRoute)
            {
                if (prp.CollectionPoints.Count > 0)
                {
                    hasCollectionPoints = true;
                    PointRoutePoint front = null;
                    PointRoutePoint back = null;

                    // Looks outward for a neighbour at a different position. The point i steps
                    // after prp is preferred; the point before is used only when that index runs
                    // past the end. Example: for the last of 3 points with i=1, 1+2 is not below
                    // 3, so front is point 1 and back is prp.
                    int i = 1;
                    do
                    {
                        if (foundIndex + i < pointRoute.Count)
                        {
                            front = prp;
                            back = pointRoute[foundIndex + i];
                        }
                        else if (foundIndex - i >= 0)
                        {
                            front = pointRoute[foundIndex - i];
                            back = prp;
                        }
                        else
                        {
                            System.Console.WriteLine("tja");
                            // If this happens on the very first step, front stays null and the
                            // point is skipped below.
                            break;
                        }
                        i++;
                    } while (front.Position == back.Position);

                    if (front == null)
                    {
                        foundIndex++;
                        continue;
                    }

                    double heading = Zennetia.SyraLor.MathUtil.GetHeading(front.Position, back.Position);

                    // Only the first collection point is used. With no links both arcs stay null
                    // and the point adds nothing.
                    var links = scenario.GetLinks(prp.CollectionPoints[0]);

                    Transport.RoadNetworks.Arc firstArc = null;
                    Transport.RoadNetworks.Arc secondArc = null;

                    if (links.Count == 1)
                    {
                        firstArc = links[0].Arc;
                    }
                    else if (links.Count >= 2)
                    {
                        firstArc = links[0].Arc;
                        secondArc = links[1].Arc;
                    }

                    if (firstArc != null && secondArc == null)
                    {
                        if (foundArcs.Add(firstArc))
                            possibleArcs.Add(firstArc);
                    }
                    else if (firstArc != null && secondArc != null)
                    {
                        var firstNode = links[0].Node;
                        Node firstNodeFront = null;
                        Node firstNodeBack = null;

                        // The arc's local heading is taken from the linked node to its successor,
                        // or from its predecessor when the node is last, so it follows the arc's
                        // node order.
                        if (firstNode.Sequence + 1 < firstArc.Nodes.Count)
                        {
                            firstNodeFront = firstNode;
                            firstNodeBack = firstArc.Nodes[firstNode.Sequence + 1];
                        }
                        else
                        {
                            firstNodeFront = firstArc.Nodes[firstNode.Sequence - 1];
                            firstNodeBack = firstNode;
                        }

                        var secondNode = links[1].Node;
                        Node secondNodeFront = null;
                        Node secondNodeBack = null;
                        if (secondNode.Sequence + 1 < secondArc.Nodes.Count)
                        {
                            secondNodeFront = secondNode;
                            secondNodeBack = secondArc.Nodes[secondNode.Sequence + 1];
                        }
                        else
                        {
                            secondNodeFront = secondArc.Nodes[secondNode.Sequence - 1];
                            secondNodeBack = secondNode;
                        }

                        double arcOneHeading = Zennetia.SyraLor.MathUtil.GetHeading(firstNodeFront.Position, firstNodeBack.Position);
                        double arcTwoHeading = Zennetia.SyraLor.MathUtil.GetHeading(secondNodeFront.Position, secondNodeBack.Position);

                        // Difference wrapped around 360, so headings of 359 and 1 count as 2 apart.
                        double diff1 = System.Math.Abs(heading - arcOneHeading);
                        double diff2 = System.Math.Abs(heading - arcTwoHeading);
                        // Example: a heading of 350 against an arc at 10 gives 340, then min(340,
                        // 20) = 20.
                        diff1 = System.Math.Min(diff1, 360 - diff1);
                        diff2 = System.Math.Min(diff2, 360 - diff2);

                        // On a tie the second arc is taken.
                        if (diff1 < diff2)
                        {
                            if (foundArcs.Add(firstArc))
                                possibleArcs.Add(firstArc);
                        }
                        else
                        {
                            if (foundArcs.Add(secondArc))
                                possibleArcs.Add(secondArc);
                        }
                    }
                }
                foundIndex++;
            }

            if (!hasCollectionPoints)
                throw new Exception("Der Route zum Nachfahren sind keine Sammelstellen zugeordnet");

            if (possibleArcs.Count <= 0)
                throw new Exception("Für das ausgewählte Szenario konnten keine Streckenabschnitte gefunden werden, die mit den Sammelstellen in der Route zum Nachfahren verbunden sind");

            var pathFinder = Algorithms.Routing.Asterisk.NewInstance(scenario.Network);
            // For picked arcs [A, B, C] this adds A, the path from A's end to B's begin, B, and
            // the path from B to C. Path arcs equal to either endpoint are skipped so they are not
            // added twice.
            for (int i = 0; i < possibleArcs.Count - 1; i++)
            {
                var lastArc = possibleArcs[i];
                var currentArc = possibleArcs[i + 1];

                arcRoute.Add(lastArc, true);

                foreach (var arc in pathFinder.Get(lastArc.End, currentArc.Begin))
                {
                    if (arc != lastArc && arc != currentArc)
                        arcRoute.Add(arc, false);
                }
            }

            // Each iteration adds only its left arc, so the last one is added here. With a single
            // picked arc the loop never runs and this line alone adds it.
            arcRoute.Add(possibleArcs.Last(), true);

            return arcRoute;
        }
    }
}
