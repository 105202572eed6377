/*
 * Adjusts which sections of an arc route carry a collection demand. RemoveMultipleDemands groups
 * demand sections by arc and, where an arc is collected more than once, clears demand on all but
 * one occurrence according to a CleanupMode. SetDemandIfSectionIsAvaible gives demand to one route
 * section whose arc the scenario links to a collection point. Both methods break ties by counting
 * direct neighbours in route.Sections that already have demand, so results depend on the flags
 * already set and on the order of calls.
 */
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.ArcRoutes
{
    public class ArcRouteDemandHelper
    {
        /// <summary>
        /// Decides which of several demand sections on the same arc keeps its demand; the others
        /// get Demand set to false.
        /// </summary>
        public enum CleanupMode
        {
            KeepFirstOccurence,
            KeepLastOccurence,
            /// <summary>
            /// Keeps the occurrence with the most direct route neighbours that have demand; on a
            /// tie the later occurrence in the group wins.
            /// </summary>
            KeepBestOccurenceInCollectionSequence
        }
        
        /// <summary>
        /// Removes multiple demands in one path section.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="mode"></param>
        /// <param name="sections"></param>
        public void RemoveMultipleDemands(ArcRoute route, CleanupMode mode, List<ArcRouteSection> sections = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            var sectionsByArcs = new Dictionary<Arc, List<ArcRouteSection>>();


            // Without a subset, all route sections are grouped; neighbour scoring below still
            // reads the full route.Sections.
            if (sections == null)
            {
                sections = route.Sections.ToList();
            }

            //Iterate over all sections and collect the sections with demand by their arc.
            foreach (var section in sections)
            {
                if (section.Demand)
                {
                    if (!sectionsByArcs.ContainsKey(section.Arc))
                        sectionsByArcs.Add(section.Arc, new List<ArcRouteSection>());

                    // A two-sided arc also gets a group for its reverse arc, holding the same
                    // section, so a later demand section on the reverse arc lands in that group
                    // and counts as a repeat. Example: a section on arc X with reverse Y fills
                    // groups X and Y; a later section on Y makes group Y hold two entries.
                    bool hasAddedBackardsArc = false;

                    //check if the arc type equals both sides:
                    if (section.Arc.Type == ArcType.BothSides && section.Arc.Reverse != null && !sectionsByArcs.ContainsKey(section.Arc.Reverse))
                    {
                        sectionsByArcs.Add(section.Arc.Reverse, new List<ArcRouteSection>());
                        hasAddedBackardsArc = true;
                    }

                    //collect the demands from the same arc that appear more than once on the route.
                    sectionsByArcs[section.Arc].Add(section);

                    if (hasAddedBackardsArc == true)
                    {
                        sectionsByArcs[section.Arc.Reverse].Add(section);
                    }

                }
            }

            foreach (var arc in sectionsByArcs.Keys)
            {
                if (sectionsByArcs[arc].Count > 1)
                {
                    switch (mode)
                    {
                        // Clears demand on every entry after the first in the group's route order.
                        case CleanupMode.KeepFirstOccurence:
                            for (int i = 1; i < sectionsByArcs[arc].Count; i++)
                            {
                                sectionsByArcs[arc][i].Demand = false;
                            }
                            break;
                        case CleanupMode.KeepLastOccurence:
                            for (int i = 0; i < sectionsByArcs[arc].Count - 1; i++)
                            {
                                sectionsByArcs[arc][i].Demand = false;
                            }
                            break;
                        case CleanupMode.KeepBestOccurenceInCollectionSequence:
                            ArcRouteSection selectedSection = null;
                            int sectionCountMax = 0;
                            foreach (var arrcSection in sectionsByArcs[arc])
                            {
                                var sectionCount = 0;
                                // Scores each occurrence 0, 1 or 2 by its adjacent sections with
                                // demand in the full route; flags cleared earlier in this loop
                                // already count as false.
                                var index = route.Sections.IndexOf(arrcSection);
                                if (index > 0 && route.Sections[index - 1].Demand)
                                {
                                    sectionCount++;
                                }
                                if (index < route.Sections.Count - 1 && route.Sections[index + 1].Demand)
                                {
                                    sectionCount++;
                                }
                                // Since sectionCountMax starts at 0, a selection is always made,
                                // and an equal score replaces the earlier choice. Example: scores
                                // 1, 2, 2 select the third entry.
                                if (sectionCount >= sectionCountMax)
                                {
                                    selectedSection = arrcSection;
                                    sectionCountMax = sectionCount;
                                }
                            }

                            // Loops over a copy because losing entries are removed from the group
                            // inside the loop.
                            foreach (var item in sectionsByArcs[arc].ToList())
                            {
                                if (item != selectedSection)
                                {
                                    item.Demand = false;
                                    sectionsByArcs[arc].Remove(item);
                                }
                            }

                            break;
                    }
                }
            }

            sw.Stop();
        }


        /// <summary>
        /// Sets the demand if the scenario path is aviable.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="scenario"></param>
        /// <param name="pointToBeCollected"></param>
        public void SetDemandIfSectionIsAvaible(ArcRoute route, Scenario scenario, CollectionPoint pointToBeCollected)
        {
            // Only route sections on arcs the scenario links to this collection point are
            // candidates.
            List<Arc> arcs = scenario.GetLinkedArcs(pointToBeCollected);

            List<ArcRouteSection> availablePathSections = route.Sections.ToList().Where(rs => arcs.Contains(rs.Arc)).ToList();

            //check if we have only one avaible route section
            if (availablePathSections.Count == 0)
                return;
            // A single candidate always gets demand, whether or not it already had it.
            if (availablePathSections.Count == 1)
            {
                availablePathSections.First().Demand = true;
                return;
            }
            //if more sections exsist and none of them has a demand yet, choose the best one
            if (availablePathSections.Any(rs => rs.Demand))
            {
                return;
            }

            // Scores each candidate by its direct neighbours with demand; with >= the last
            // candidate holding the highest score wins. Example: candidates at positions 3 and 7,
            // where only position 2 has demand, score 1 and 0, so position 3 is chosen.
            var pathCountByDemand = new Dictionary<ArcRouteSection, int>();
            int maxSections = 0;
            ArcRouteSection selectedSection = null;
            foreach (ArcRouteSection rs in availablePathSections)
            {
                pathCountByDemand.Add(rs, 0);
                var index = route.Sections.IndexOf(rs);
                if (index < route.Sections.Count - 1 && route.Sections[index + 1].Demand)
                {
                    pathCountByDemand[rs]++;
                }
                if (index > 0 && route.Sections[index - 1].Demand)
                {
                    pathCountByDemand[rs]++;
                }

                if (pathCountByDemand[rs] >= maxSections)
                {
                    maxSections = pathCountByDemand[rs];
                    selectedSection = rs;
                }
            }

            if (selectedSection != null)
            {
                selectedSection.Demand = true;
            }
        }
    }
}
