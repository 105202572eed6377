using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Domain
{
    /// <summary>
    /// A path represents a connected list of IStreetLinks
    /// </summary>
    public class Path : IComparable
    {
        /// <summary>
        /// Leaves LastJunctionPoint unset; CreateCopy uses this constructor and sets every needed
        /// property itself.
        /// </summary>
        public Path()
        {
            StreetLinks = new List<IMapMatchingLink>();
            MMResult = new MapMatchingResult();
        }

        /// <summary>
        /// Path constructor. Normaly a path is created on the first waypoint of the streetlink at the location of the first drivelink waypoint.
        /// Sometimes it is preferable to start a path at the last waypoint of the streetlink at the location of the drivelink. In most cases this
        /// will be necessary if there was a large gap between the first street link.
        /// </summary>
        /// <param name="firstStreetLink"></param>
        /// <param name="driveLinkeReverse"></param>
        public Path(IMapMatchingLink firstStreetLink, bool driveLinkeReverse = false)
        {
            StreetLinks = new List<IMapMatchingLink>();
            StreetLinks.Add(firstStreetLink);
            MMResult = new MapMatchingResult();

            // With the reverse flag the path enters the first link at its last point, so later
            // extensions look for successors at its first point.
            if (driveLinkeReverse)
                LastJunctionPoint = firstStreetLink.LastPoint;
            else
                LastJunctionPoint = firstStreetLink.FirstPoint;
        }

        /// <summary>
        /// The List of IMapMatchingLinks that are part of the path
        /// </summary>
        public List<IMapMatchingLink> StreetLinks { get; set; }

        /// <summary>
        /// The MatchingResult which was computed so far for this path
        /// </summary>
        public MapMatchingResult MMResult { get; set; }

        /// <summary>
        /// Returns the last IStreetLink in the list or null if the list is empty
        /// </summary>
        public IMapMatchingLink LastStreetLink
        {
            get
            {
                if (StreetLinks != null && StreetLinks.Count > 0)
                    return StreetLinks.Last();

                return null;
            }
        }

        /// <summary>
        /// Returns the point on which the last path extension was attempted. May or may not be the same as LastStreetLink.LastPoint
        /// </summary>
        public LatLon LastJunctionPoint { get; set; }

        /// <summary>
        /// Specifies the index of the street segment on the last street link. Please note that the into angle, because of which a link is
        /// selected must not necessiarily come from the current street segment
        /// </summary>
        public int CurrentStreetSegment { get; set; }

        /// <summary>
        /// A value that represents the aggregated deviation of each drive point from its corresponding streetlink
        /// </summary>
        public double PathScore { get; private set; }

        public LatLon LastMapMatchedPoint { get; set; }

        /// <summary>
        /// The offset on the last matched Streetlink
        /// </summary>
        public double MatchedDistanceToLastLink { get; set; }

        /// <summary>
        /// Updates the pathscore with an update value.
        /// </summary>
        /// <param name="scoreUpdate"></param>
        public void UpdateScore(double scoreUpdate)
        {
            // Lower totals are better: CompareTo sorts ascending and the pruning keeps the front
            // of the sorted list. For example, deviations of 3.2 m and 1.5 m give a score of 4.7.
            PathScore += scoreUpdate;
        }


        /// <summary>
        /// Adds an IStreetLink to the end of the Link list
        /// </summary>
        /// <param name="link"></param>
        public void ExtendPath(IMapMatchingLink link)
        {
            // On an empty list the link is added without a connectivity check, and
            // LastJunctionPoint keeps its current value.
            if (StreetLinks.Count > 0)
            {
                //Assure that the given link is connected to the last link (or is the last link)

                IMapMatchingLink lastLink = StreetLinks.Last();

                // Re-adding the current last link flips LastJunctionPoint to its opposite end. A
                // different link must share an endpoint with the last link, and LastJunctionPoint
                // becomes the shared point.
                if (lastLink.Equals(link))
                {
                    //Link "extension" rather on same link
                    if (link.FirstPoint.Equals(LastJunctionPoint))
                        LastJunctionPoint = link.LastPoint;
                    else if (link.LastPoint.Equals(LastJunctionPoint))
                        LastJunctionPoint = link.FirstPoint;
                    else throw new Exception("Path can't be extended by streetlink which isn't reachable from the last streetlink!");
                }
                else
                {
                    //Real extension
                    if (lastLink.FirstPoint.Equals(link.FirstPoint) || lastLink.LastPoint.Equals(link.FirstPoint))
                        LastJunctionPoint = link.FirstPoint;
                    else if (lastLink.FirstPoint.Equals(link.LastPoint) || lastLink.LastPoint.Equals(link.LastPoint))
                        LastJunctionPoint = link.LastPoint;
                    else throw new Exception("Path can't be extended by streetlink which isn't reachable from the last streetlink!");

                    //The streetlink is an extension of the path
                }
            }

            StreetLinks.Add(link);
        }

        /// <summary>
        /// Creates a copy of this object with all streetlinks in the StreetLinks-List and the pathscore
        /// </summary>
        /// <returns></returns>
        public Path CreateCopy()
        {
            // The new list shares the link objects. CurrentStreetSegment is reset to 0, and
            // LastMapMatchedPoint and MatchedDistanceToLastLink are not carried over.
            return new Path()
            {
                StreetLinks = new List<IMapMatchingLink>(StreetLinks),
                PathScore = this.PathScore,
                CurrentStreetSegment = 0,
                MMResult = this.MMResult.CreateCopy(),
                LastJunctionPoint = this.LastJunctionPoint
            };
        }

        public Path CreateExtendedCopy(IMapMatchingLink extendLink)
        {
            var path = CreateCopy();
            path.ExtendPath(extendLink);
            return path;
        }

        /// <summary>
        /// Orders by PathScore only; a null or non-Path argument always sorts this path after it.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other != null && other is Path)
            {
                Path otherPath = other as Path;
                return this.PathScore.CompareTo(otherPath.PathScore);
            }
            else
                return 1;
        }


        public override string ToString()
        {
            // For example, a score of 12.34567 with 4 links gives "12.3457(4)".
            return PathScore.ToString("0.0000") + "(" + StreetLinks.Count.ToString() + ")";
        }

        /// <summary>
        /// This methods tests if the other Path has the same PathScore and the same StreetLinks in the same order
        /// </summary>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is Path)
            {
                var other = obj as Path;

                // Scores must match exactly as doubles, so paths that differ only by
                // floating-point rounding are unequal.
                if (other.PathScore != this.PathScore)
                    return false;

                if (this.StreetLinks.Count != other.StreetLinks.Count)
                    return false;

                for (int i = 0; i < this.StreetLinks.Count; i++)
                    if (!StreetLinks[i].Equals(other.StreetLinks[i]))
                        return false;
            }
            else
                return false;

            return true;
        }
    }
}
