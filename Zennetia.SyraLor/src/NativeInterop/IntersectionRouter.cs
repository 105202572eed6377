/*
 * Chooses which link at an intersection continues the inbound road, or returns null when no single
 * link can be picked. SelectCandidate tries its cases in order: both links off-street, an exit
 * from a proxy intersection, a controlled-access mainline past one ramp, and then a scoring pass.
 * In the scoring pass MeasureCandidates must run before FindContinuation. It writes the name-match
 * counts into descrVars.FirstIndex and SecondIndex and returns the widest heading difference, and
 * FindContinuation reads all three. SelectCandidate also sets descrVars.IsThroughStreet on the
 * shared description.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using Math = System.Math;
namespace NativeInterop
{
    internal class IntersectionRouter {
        /// <summary>
        /// Keep lets a candidate be scored and Discard ignores it. Hold ignores it too, unless it
        /// could rival going straight, which aborts the whole choice.
        /// </summary>
        private enum LinkVerdict{
            Keep,
            Discard,
            Hold
        }
        /// <summary>
        /// Largest absolute value from MathUtil.HeadingDiff at which IsCompetingLink still treats a
        /// link as a rival to going straight.
        /// </summary>
        private const int MaxStraightAngle = 145;
        internal static DirectionBuilder.LinkHeading SelectCandidate(IntersectionDescription descr) {
            DirectionLink inbound = descr.inbound;
            Intersection.Link outboundLink = descr.outbound.SourceLink;
            // Reset first so that every early return leaves it false unless a later branch sets
            // it.
            descr.descrVars.IsThroughStreet = false;
            DirectionBuilder.LinkHeading result = null;
            // Two off street links result in us not having a direction and not
            // needing to.
            if (inbound.OffStreet && outboundLink.IsOffStreet) {
                return result;
            }
            // If the intersection is a proxy and the next link is off-street get off the street.
            if (descr.Intersection is ProxyIntersection && outboundLink.IsOffStreet) {
                return FindOffStreetExit(descr);
            }
            // If one of the links is a slip-road find it.
            result = FindMainlineContinuation(descr);
            if (result != null) {
                descr.descrVars.IsThroughStreet = true;
                return result;
            }
            // Must run before FindContinuation, because it fills FirstIndex and SecondIndex, which
            // FindContinuation reads.
            double maxAngleDiff = MeasureCandidates(descr);
            result = FindContinuation(descr, maxAngleDiff);
            // True only when the chosen continuation is the outbound link itself, matched by
            // street id and link number.
            descr.descrVars.IsThroughStreet = result != null && result.Link.linkid == outboundLink.Street && result.Link.linkno == outboundLink.LinkNo;
            return result;
        }
        private static DirectionBuilder.LinkHeading FindContinuation(IntersectionDescription descr, double angleDiffToCheckAgainst) {
            DirectionLink inbound = descr.inbound;
            int inboundMatchCount = descr.descrVars.FirstIndex;
            int matchingNamesCount = descr.descrVars.SecondIndex;
            RouteFlag inboundFlags = inbound.Flags;
            // The turn tolerance narrows as the inbound functional class number grows, and classes
            // up to 4 share the widest value. Class 2 gives 120 - 4*10 = 80, and class 6 gives 120
            // - 60 = 60.
            uint angleRange = (120 - (Math.Max(inboundFlags.FUNC_CLASS, 4) * 10));
            DirectionBuilder.LinkHeading result = null;
            // A kept candidate with a lower weight than this ends the search with null, and only
            // an equal weight can be chosen.
            int bestWeight = RoadWeight(inboundFlags);
            
            foreach (DirectionBuilder.LinkHeading candidate in descr.descrVars.Entries) {
                
                // When the inbound link is flagged INTERINTER, the heading comes from the link
                // before it, unless that link is a waypoint.
                double inboundHeading = inboundFlags.INTERINTER && !(inbound.Prev is WayPointLink) ? inbound.Prev.EndHeading : inbound.EndHeading;
                double headingDiff = MathUtil.HeadingDiff(inboundHeading, candidate.Heading);
                
                LinkVerdict verdict = ClassifyLink(candidate, inbound, descr);
                
                if (verdict != LinkVerdict.Discard) {
                    
                    // A held ramp or untraversable multi-digitized link still blocks the choice if
                    // it could rival going straight.
                    if (verdict == LinkVerdict.Hold && IsCompetingLink(headingDiff,  candidate.Link, inbound)) {
                        
                        return null;
                    }
                    if (verdict == LinkVerdict.Hold) {
                        continue;
                    }

                    int weight = RoadWeight(candidate.Link.Flags);
                    if (weight < bestWeight)
                        return null;
                    if (weight == bestWeight) {
                        
                        DirectionBuilder.LinkHeading match = null;
                        // No candidate shares the inbound name. Accept this link if no candidate
                        // shares the outbound name, or if it is neither two-way ('B') nor
                        // multi-digitized.
                        if (inboundMatchCount == 0) {
                            
                            if (matchingNamesCount == 0 || (candidate.Link.Flags.DIR_TRAVEL != 'B' && !candidate.Link.Flags.MULTIDIGIT)) {
                                // A second qualifying link, or one turning wider than angleRange,
                                // makes the choice ambiguous.
                                if (result != null || Math.Abs(headingDiff) > angleRange) {
                                    return null;
                                }
                                match = candidate;
                            }
                        } else if (inboundMatchCount == 1) {
                            
                            // Exactly one candidate shares the inbound name, and that one is taken
                            // if it lies within angleRange.
                            foreach (string name in candidate.Link.Names) {
                                
                                if (inbound.Name.IndexOf(name) != -1) {
                                    if (result != null || Math.Abs(headingDiff) > angleRange) {
                                        return null;
                                    }
                                    match = candidate;
                                    break;
                                }
                            }
                        } else if (inboundMatchCount == 2 && descr.descrVars.Entries.Count == 2 && Math.Abs(headingDiff) < angleDiffToCheckAgainst) {
                            
                            if (result != null || Math.Abs(headingDiff) > angleRange) {
                                return null;
                            }
                            match = candidate;
                        }
                        if (match != null) {
                            result = match;
                            // A matched link skips the competition test below.
                            continue;
                        }
                    }
                    // A kept link that was not matched, including one with a higher weight,
                    // cancels the choice if it could rival going straight.
                    if (IsCompetingLink(headingDiff, candidate.Link, inbound)) {
                        return null;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The checks run in order, so a ramp is judged by the inbound INTERINTER flag before its
        /// traversability is considered.
        /// </summary>
        private static LinkVerdict ClassifyLink(DirectionBuilder.LinkHeading candidate, DirectionLink inbound, IntersectionDescription descr) {
            Intersection.Link inboundLink = inbound.SourceLink;
            if (candidate.Link.linkid == inboundLink.Street && candidate.Link.linkno == inboundLink.LinkNo) {
                return LinkVerdict.Discard;
            }
            if (candidate.Link.Flags.MANEUVER) {
                return LinkVerdict.Discard;
            }
            if (candidate.Link.Flags.RAMP) {
                return !inboundLink.Flags.INTERINTER ? LinkVerdict.Discard : LinkVerdict.Hold;
            }
            if (!descr.LinkCanBeTraversedFromHere(candidate.Link)) {
                return !candidate.Link.Flags.MULTIDIGIT ? LinkVerdict.Discard : LinkVerdict.Hold;
            }
            return LinkVerdict.Keep;
        }
        
        /// <summary>
        /// Returns the largest absolute heading difference among links other than the inbound one.
        /// FirstIndex counts the links whose names appear in the inbound name. SecondIndex counts
        /// the links, excluding the outbound one, whose names appear in the outbound name. The
        /// break means each link adds at most one to each count.
        /// </summary>
        private static double MeasureCandidates(IntersectionDescription descr) {
            DirectionLink inbound = descr.inbound;
            Intersection.Link inboundLink = inbound.SourceLink;
            DirectionLink outbound = descr.outbound;
            Intersection.Link outboundLink = outbound.SourceLink;
            // Reset because the counters live on the shared description and keep values from
            // earlier use.
            descr.descrVars.FirstIndex = 0;
            descr.descrVars.SecondIndex = 0;
            double result = 0.0;
            foreach(DirectionBuilder.LinkHeading candidate in descr.descrVars.Entries) {
                if (candidate.Link.linkid != inboundLink.Street || candidate.Link.linkno != inboundLink.LinkNo) {
                    double inboundHeading = inboundLink.Flags.INTERINTER && !(inbound.Prev is WayPointLink) ? inbound.Prev.EndHeading : inbound.EndHeading;
                    double headingDiff = MathUtil.HeadingDiff(inboundHeading, candidate.Heading);
                    result = Math.Abs(headingDiff) > result ? Math.Abs(headingDiff) : result;
                    foreach (string name in candidate.Link.Names) {
                        if (inbound.Name != null && inbound.Name.IndexOf(name) != -1) {
							descr.descrVars.FirstIndex++;
                            break;
                        }
                    }
                    foreach (string name in candidate.Link.Names) {
                        if (candidate.Link.linkid != outboundLink.Street || candidate.Link.linkno != outboundLink.LinkNo) {
                            if (outbound.Name != null && outbound.Name.IndexOf(name) != -1) {
                                descr.descrVars.SecondIndex++;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Handles a controlled-access road that continues past a single non-controlled-access
        /// ramp. It returns the outbound link's entry, or null if the pattern or the entry is
        /// absent.
        /// </summary>
        private static DirectionBuilder.LinkHeading FindMainlineContinuation(IntersectionDescription descr) {
            DirectionLink inbound = descr.inbound;
            Intersection.Link outboundLink = descr.outbound.SourceLink;
            if (descr.OtherLinks.Count == 1 && inbound.Flags.CONTRACC && outboundLink.Flags.CONTRACC && !descr.OtherLinks[0].Flags.CONTRACC && descr.OtherLinks[0].Flags.RAMP) {
                foreach (DirectionBuilder.LinkHeading candidate in descr.descrVars.Entries) {
                    if (candidate.Link.linkid == outboundLink.Street && candidate.Link.linkno == outboundLink.LinkNo) {
                        return candidate;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Picks a single exit entry, and a second match makes the exit ambiguous and returns null.
        /// </summary>
        private static DirectionBuilder.LinkHeading FindOffStreetExit(IntersectionDescription descr) {
            DirectionLink outbound = descr.outbound;
            Intersection.Link inboundLink = descr.inbound.SourceLink;
            DirectionBuilder.LinkHeading result = null;
            if (!descr.Intersection.isRealIntersection) {
                // On an intersection that is not real, the exit is the entry for the inbound link
                // itself.
                foreach (DirectionBuilder.LinkHeading candidate in descr.descrVars.Entries) {
                    if (candidate.Link.linkid == inboundLink.Street && candidate.Link.linkno == inboundLink.LinkNo) {
                        if (result != null) {
                            return null;
                        }
                        result = candidate;
                    }
                }
            } else {
                //1) well defined street with possibly many links.
                //2) given instruction is the same street
                //3) given instruction isn't the same link as the outbound of the exitstreet
                foreach (DirectionBuilder.LinkHeading candidate in descr.descrVars.Entries) {
                    if (candidate.Link.linkid == inboundLink.Street && candidate.Link.linkno != inboundLink.LinkNo && candidate.Heading != outbound.Heading) {
                        if (result != null) {
                            return null;
                        }
                        result = candidate;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// A link competes when it is within MaxStraightAngle and its class number is at most one
        /// above the inbound's. It must also have a class below 5, a missing name on either side,
        /// or a shared raw name. For example, inbound class 5, candidate class 6, a diff of 30 and
        /// disjoint non-empty names give false.
        /// </summary>
        private static bool IsCompetingLink(double headingDiff, StreetLink link, DirectionLink inbound) {
            if (Math.Abs(headingDiff) <= MaxStraightAngle && link.Flags.FUNC_CLASS <= inbound.Flags.FUNC_CLASS + 1) {
                if (link.Flags.FUNC_CLASS < 5U || link.Names.Length == 0 || inbound.DetailedStreetName.RawNamesArray.Length == 0 || ArrayUtils.Intersects(link.Names, inbound.DetailedStreetName.RawNamesArray)) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// A lower value means a lower class number. Class 3 with ROUTE_TYPE '2' gives 32, and a
        /// blank route type gives 39, so an unset route type ranks after every digit of the same
        /// class.
        /// </summary>
        private static int RoadWeight(RouteFlag flags) {
            int result = ((int)flags.FUNC_CLASS) * 10;
            result += flags.ROUTE_TYPE == ' ' ? 9 : flags.ROUTE_TYPE - '0';
            return result;
        }
    }
}
