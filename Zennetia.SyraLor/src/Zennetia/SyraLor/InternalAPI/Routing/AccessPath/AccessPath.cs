/*
 * Builds and holds an ordered list of PathPoints that describes how a vehicle leaves or reaches a
 * route stop. The list is either parsed from XML, fetched from a remote repository, or computed
 * locally from an AccessPathRequest. The local path reverse geocodes each request point, groups
 * the results into alternating on-street and off-street PathSegments, and routes each on-street
 * segment with U-turns disabled. It then appends the routed link geometry as PathPoints tagged
 * Control, Implicit or Direction. Every assignment to Points clears the U-turn flag and
 * revalidates, and validation runs the U-turn pass, which can promote interior points to key
 * points. Key points are finally exported as XML or marshalled into unmanaged memory, with each
 * buffer recorded in the caller's allocation list.
 */
#region Using Declarations

using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using Link = Zennetia.SyraLor.Routing.Intersection.Link;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Convert = System.Convert;

#endregion

#pragma warning disable 419
namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    #region Class Definition

    /// <summary>
    /// Points is the result of every constructor; the request, when present, is kept alongside it
    /// for Id, direction flags, XML output and regeneration.
    /// </summary>
    [JSONSerializable]
    public class AccessPath
    {
        #region Constants and Fields

        internal const double OnStreetInferenceThresholdMeters = 3.0;
        /// <summary>
        /// Snap threshold given to every RequestPoint rebuilt by
        /// GetAPRequestFromExistingControlPoints, where snapping is also prohibited.
        /// </summary>
        internal const float DefaultSnapThreshold = 10f;

        /// <summary>
        /// Backing store for AccessPathRequest; null when the path was built from a bare list or
        /// from XML without a request element.
        /// </summary>
        private AccessPathRequest apr;

        /// <summary>
        /// Set only by the XML constructor, when there were no PathPoint elements and the points
        /// were recomputed by routing the embedded request.
        /// </summary>
        internal bool GeneratedFromAPR;

        /// <summary>
        /// Replaced through the Points setter, so that the U-turn flag resets and validation runs;
        /// code that appends to the list directly bypasses both and must run the U-turn pass
        /// itself.
        /// </summary>
        private List<PathPoint> _points;
        /// <summary>
        /// Makes CheckAndFixUTurns run the promotion pass once per assigned list; the Points setter
        /// clears it and CheckAndFixUTurnsUnchecked sets it.
        /// </summary>
        private bool _uTurnsHaveBeenChecked;
        public readonly Version MinVersion = InternalJSONFormatter.AccessPathJSONVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty list, which validates cleanly because ValidateKeyPoints returns an
        /// empty string for an empty list in both directions.
        /// </summary>
        public AccessPath()
        {
            SyraLorLicense.RequireAccessPaths();
            Points = new List<PathPoint>();
        }

        /// <summary>
        /// Skips the license check that the other constructors make and keeps the caller's list
        /// reference itself, so later changes to that list show up here; an invalid list makes the
        /// setter throw ArgumentException.
        /// </summary>
        internal AccessPath(List<PathPoint> points)
        {
            Points = points;
        }

        /// <summary>
        /// Create an AccessPath
        /// </summary>
        /// <param name="request"></param>
        public AccessPath(AccessPathRequest request, CancellationToken cancelToken = null)
        {
            SyraLorLicense.RequireAccessPaths();

            // Request errors are checked before anything is stored, geocoded or routed.
            request.CheckForErrors();
            AccessPathRequest = request;

            // For a GeoStreamRepository the server supplies the finished points, so local
            // snapping, routing, the U-turn pass and the reversal below are all skipped.
            if (Repository.CurrentThreadRepository is GeoStreamRepository)
            {
                InitializeAccessPathFromRemoteServer(request);
                return;
            }

            // The empty list is validated here; the routed points are then appended directly, and
            // RoutePathSegments ends by running the U-turn pass because the setter is not used
            // again.
            Points = new List<PathPoint>();
            // Request points are taken in the order given by GetEnumerator(IsApproach) and grouped
            // into runs that share one on-street flag.
            List<PathSegment> segments = SnapAndSegmentPoints(request);
            RoutePathSegments(segments, cancelToken);
            
            // Points are generated with assumption that they are departing the truck, 
            // if they are arriving than they need to be reversed.
            if (request.NeedsReversal(request.IsApproach))
            {
                // Reverse works in place without the setter, so the U-turn flag set by
                // RoutePathSegments stays true and validation does not rerun.
                Points.Reverse();
            }
        }

        /// <summary>
        /// Create an AccessPath from a XmlElement
        /// </summary>
        /// <param name="pathNode"></param>
        /// <param name="cancelToken"></param>
        internal AccessPath(XmlElement pathNode, CancellationToken cancelToken = null)
        {
            SyraLorLicense.RequireAccessPaths();

            List<PathPoint> points = new List<PathPoint>();

            // Only AccessPathRequest and PathPoint children are read and other element names are
            // ignored; if several request elements appear, the last one wins.
            foreach (XmlElement node in pathNode.ChildNodes)
            {
                if (node.Name == "AccessPathRequest")
                {
                    AccessPathRequest = new AccessPathRequest(node);
                }

                if (node.Name == "PathPoint")
                {
                    string pathPointLocation = node.GetAttribute("Location");
                    if (node.HasAttribute("IsOnStreet") &&
                        node.HasAttribute("PointType") &&
                        node.HasAttribute("IsKeyPoint"))
                    {
                        // The name is matched case-insensitively; an unknown name makes Enum.Parse
                        // throw ArgumentException.
                        PathPoint.PointType pathPointType =
                            (PathPoint.PointType)
                            Enum.Parse(typeof(PathPoint.PointType), node.GetAttribute("PointType"), true);
                        LatLon location = new LatLon(pathPointLocation);
                        // Compared against lower-cased text, so the "True"/"False" written by
                        // GetXml through bool.ToString round-trips; any other text reads as false.
                        bool boolValue = node.GetAttribute("IsOnStreet").ToLower().Equals("true");
                        bool isKeyPoint = node.GetAttribute("IsKeyPoint").ToLower().Equals("true");
                        // Missing link ids default to OffStreetLinkId, which mirrors GetXml
                        // writing ids only when they differ from it; non-numeric text makes
                        // Convert.ToUInt64 throw.
                        ulong prevLinkID = node.HasAttribute("PrevLinkId")
                                               ? Convert.ToUInt64(node.GetAttribute("PrevLinkId"))
                                               : Link.OffStreetLinkId;
                        ulong nextLinkID = node.HasAttribute("NextLinkId")
                                               ? Convert.ToUInt64(node.GetAttribute("NextLinkId"))
                                               : Link.OffStreetLinkId;
                        points.Add(new PathPoint(pathPointType, location, boolValue, isKeyPoint, prevLinkID, nextLinkID));
                    }
                    else
                    {
                        throw new ArgumentException(
                            "Invalid XML. PathPoint element requires attributes IsOnStreet, PointType and IsKeyPoint.");
                    }
                }
            }

            // Explicit PathPoints take priority: when any were read, the embedded request is kept
            // only as data and no routing happens.
            if (points.Count != 0)
            {
                Points = points;
                return;
            }
            // With no PathPoints, the path is rebuilt by routing the embedded request with the
            // same cancellation token, which may reverse it as the request constructor does.
            if (AccessPathRequest != null && AccessPathRequest.ControlPoints.Count != 0)
            {
                // The temporary path's list is adopted directly; assigning it through the setter
                // validates it a second time and reruns the U-turn pass on it.
                var apWithRequest = new AccessPath(AccessPathRequest, cancelToken);
                Points = apWithRequest.Points;
                GeneratedFromAPR = true;
                return;
            }
            throw new ArgumentException("Invalid XML. <AccessPath> Elements must contain a list of <PathPoint> elements.\nOr an <AccessPathResquest>.");
        }

        #endregion

        #region Properties

        /// <summary>
        /// When null, Id falls back to an empty string and IsApproach and IsDeparture to false.
        /// </summary>
        public AccessPathRequest AccessPathRequest
        {
            get { return apr; }
            internal set { apr = value; }
        }

        [Serialize(StartAtVersion = "4.4.5.0"), OptionalMember]
        internal string Id
        {
            get
            {
                if (AccessPathRequest != null)
                {
                    return AccessPathRequest.Id;
                }
                return string.Empty;
            }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.4.5.0")]
        internal bool IsApproach
        {
            get { return AccessPathRequest != null && AccessPathRequest.IsApproach; }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.4.5.0")]
        internal bool IsDeparture
        {
            get { return AccessPathRequest != null && AccessPathRequest.IsDeparture; }
        }

        /// <summary>
        /// The setter stores the list, clears the U-turn flag and then validates. Validation runs
        /// the U-turn pass and may mark extra points as key points in place. An invalid list throws
        /// ArgumentException after the field has already been replaced.
        /// </summary>
        [Serialize]
        internal List<PathPoint> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                _uTurnsHaveBeenChecked = false;
                ValidateAccessPath();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The key points are accepted if they are consistent when read forward or backward, so one
        /// stored list can serve either direction; it throws only when both readings fail, and
        /// includes both messages. It then requires every Implicit point to be on-street and, when
        /// there are more than two points, to have an on-street neighbour.
        /// </summary>
        public void ValidateAccessPath()
        {
            List<PathPoint> keyPoints = GetOnlyKeyPoints();
            string approachErrors = ValidateKeyPoints(keyPoints);
            // GetOnlyKeyPoints returned a fresh list, so reversing it leaves Points untouched.
            keyPoints.Reverse();
            string departureErrors = ValidateKeyPoints(keyPoints);

            // Example: if the forward reading reports a link id mismatch but the reversed reading
            // returns an empty string, the path passes.
            if (approachErrors != string.Empty && departureErrors != string.Empty)
            {
                throw new ArgumentException("Not a valid Approach:\n" + approachErrors + "\n" + 
                    "\nOr Departure:\n" + departureErrors);
            }

            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].Type == PathPoint.PointType.Implicit)
                {
                    if (!Points[i].IsOnStreet)
                    {
                        throw new ArgumentException(string.Format(
                            "'Implicit' PathPoint in position {0} of {1} must be onstreet.", 
                            (i + 1), Points.Count));
                    }
                }

                if (Points[i].Type == PathPoint.PointType.Implicit && Points.Count > 2)
                {
                    if (!Points[i + 1].IsOnStreet && !Points[i - 1].IsOnStreet)
                    {
                        throw new ArgumentException(string.Format(
                            "'Implicit' PathPoint in position {0} of {1} must have an OnStreet PathPoint adjacent to itself.", 
                            (i + 1), Points.Count));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first problem found as text, or an empty string when none is found. An
        /// off-street key point must carry no link ids. An on-street key point followed by another
        /// on-street key point must have a PrevLinkID equal to the follower's NextLinkID. An
        /// on-street key point preceded by an on-street key point must have a NextLinkID equal to
        /// the predecessor's PrevLinkID.
        /// </summary>
        internal string ValidateKeyPoints(List<PathPoint> keyPoints)
        {
            for (int i = 0; i < keyPoints.Count; i++)
            {
                if (!keyPoints[i].IsOnStreet)
                {
                    if (keyPoints[i].NextLinkID != Link.OffStreetLinkId)
                    {
                        return string.Format("Extraneous Next Link Id on Point {0}.", keyPoints[i].Point.ToStringWithZ());
                    }
                    if (keyPoints[i].PrevLinkID != Link.OffStreetLinkId)
                    {
                        return string.Format("Extraneous Previous Link Id on Point {0}.", keyPoints[i].Point.ToStringWithZ());
                    }
                    continue;
                }

                // Example: on-street key points A then B with A.PrevLinkID 42 and B.NextLinkID 42
                // pass; if B.NextLinkID were OffStreetLinkId, the message names B as missing its
                // next id.
                if (i < keyPoints.Count - 1 && keyPoints[i + 1].IsOnStreet)
                {
                    if (keyPoints[i].PrevLinkID == Link.OffStreetLinkId)
                    {
                        return string.Format("Missing previous Link Id on Point {0}.", keyPoints[i].Point.ToStringWithZ());
                    }
                    else if (keyPoints[i].PrevLinkID != keyPoints[i + 1].NextLinkID)
                    {
                        if (keyPoints[i + 1].NextLinkID == Link.OffStreetLinkId)
                        {
                            return string.Format("Missing next Link Id on Point {0}.", keyPoints[i + 1].Point.ToStringWithZ());
                        }
                        else
                        {
                            return string.Format("Mismatch Link Id:\nPoint\t{0} prev:\t{1}\nOther\t{2} next:\t{3}",
                                keyPoints[i].Point.ToStringWithZ(), keyPoints[i].PrevLinkID,
                                keyPoints[i + 1].Point.ToStringWithZ(), keyPoints[i + 1].NextLinkID);
                        }
                    }
                }

                // Same pairing seen from the later point, so each pair of neighbouring on-street
                // key points is checked from both sides and the first failing check decides the
                // message.
                if (i > 0 && keyPoints[i - 1].IsOnStreet)
                {
                    if (keyPoints[i].NextLinkID == Link.OffStreetLinkId)
                    {
                        return string.Format("Missing next Link Id on Point {0}.", keyPoints[i].Point.ToStringWithZ());
                    }
                    else if (keyPoints[i].NextLinkID != keyPoints[i - 1].PrevLinkID)
                    {
                        if (keyPoints[i - 1].NextLinkID == Link.OffStreetLinkId)
                        {
                            return string.Format("Missing previous Link Id on Point {0}.", keyPoints[i - 1].Point.ToStringWithZ());
                        }
                        else
                        {
                            return string.Format("Mismatch Link Id:\nPoint\t{0} next:\t{1}\nOther\t{2} prev:\t{3}",
                                keyPoints[i].Point.ToStringWithZ(), keyPoints[i].NextLinkID,
                                keyPoints[i - 1].Point.ToStringWithZ(), keyPoints[i - 1].PrevLinkID);
                        }
                    }
                }
            }

            return string.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Snaps each request point and appends it to the last PathSegment, or opens a new segment
        /// when its on-street flag differs from that segment's. In Insert mode a point can also
        /// contribute a synthesised Implicit point at its geocoded intersection. That point is
        /// added to the end of the current on-street segment, or for the first point it opens an
        /// on-street segment after an off-street start.
        /// </summary>
        private List<PathSegment> SnapAndSegmentPoints(AccessPathRequest request)
        {
            // An empty location marks that no point has been kept yet, which selects the
            // first-point branches below.
            PathPoint previous = new PathPoint(PathPoint.PointType.Control, LatLon.Empty, false, false);
            List<PathSegment> segments = new List<PathSegment>();
            // Copied into a list so the loop can look ahead one request point.
            List<RequestPoint> requestPoints = new List<RequestPoint>(request.GetEnumerator(request.IsApproach));

            for (int i = 0; i < requestPoints.Count; i++)
            {
                RequestPoint reqPoint = requestPoints[i];
                PathPoint? implicitPathPoint;
                // Each request point is reverse geocoded here, and the look-ahead below geocodes
                // the following point again, so a point may be snapped twice.
                PathPoint current = SnapCheckIfOnStreet(reqPoint, request.StopLocation, out implicitPathPoint);

                if (implicitPathPoint != null)
                {
                    // Removes the implicit point when the previous point is off-street or too close to it,
                    // or, for the first point, when the next point is off-street or too close to it
                    if (previous.Point != LatLon.Empty)
                    {
                        if (!previous.IsOnStreet || request.PointsWithinMergeDistance(previous, implicitPathPoint.Value))
                        {
                            implicitPathPoint = null;
                        }
                    }
                    else if (i < requestPoints.Count - 1)
                    {
                        PathPoint? nextImplicitPathPoint;
                        // The look-ahead result only decides whether to keep the implicit point;
                        // the next iteration snaps that request point afresh.
                        PathPoint next = SnapCheckIfOnStreet(requestPoints[i + 1], request.StopLocation, out nextImplicitPathPoint);
                        if (!next.IsOnStreet || request.PointsWithinMergeDistance(implicitPathPoint.Value, next))
                        {
                            implicitPathPoint = null;
                        }
                    }
                }
                
                // The stop location and Prohibit points are kept even when close. A skipped point
                // does not become previous, so later distances are measured from the last kept
                // point, and any implicit point it produced is lost.
                if (previous.Point != LatLon.Empty && previous.IsOnStreet && current.IsOnStreet &&
                    current.Point != request.StopLocation && reqPoint.SnapBehavior != RequestPoint.Snap.Prohibit && request.PointsWithinMergeDistance(previous, current))
                {
                    // Skips an on-street point that is too close to the previous on-street point
                    continue;
                }

                previous = current;

                PathSegment segment;
                if (segments.Count > 0)
                {
                    segment = segments[segments.Count - 1];
                    
                    // Insert behaviour code
                    if (reqPoint.SnapBehavior == RequestPoint.Snap.Insert && implicitPathPoint != null && segment.IsOnStreet)
                    {
                        // It assumes that it can only be added to the last segment because of the check above
                        segment.Points.Add(implicitPathPoint.Value);
                    }

                    // Split the points into segments of OnStreet and OffStreet
                    if (segment.IsOnStreet != current.IsOnStreet)
                    {
                        segment = new PathSegment(current.IsOnStreet);
                        segments.Add(segment);
                    }
                    segment.Points.Add(current);
                }
                else
                {
                    // The first kept point always opens the first segment, whatever its street
                    // flag.
                    segment = new PathSegment(current.IsOnStreet);
                    segment.Points.Add(current);
                    segments.Add(segment);
                
                    // Insert behaviour code
                    if (reqPoint.SnapBehavior == RequestPoint.Snap.Insert && implicitPathPoint != null &&
                        !segment.IsOnStreet)
                    {
                        segment = new PathSegment(true);
                        segments.Add(segment);
                        segment.Points.Add(implicitPathPoint.Value);
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Builds a Route with U-turns disabled from the segment's points in order: the first and
        /// last become RouteStops and those in between become Waypoints. The Route is disposed when
        /// the using block exits, so only the returned Directions outlive it.
        /// </summary>
        internal static Directions GetAPDirectionsForSegment(PathSegment segment, CancellationToken cancelToken = null)
        {
            using (Route r = new Route())
            {
                r.Strategy.AllowUTurns = false;

                for (int i = 0; i < segment.Points.Count; i++)
                {
                    PathPoint pp = segment.Points[i];
                    if (i == 0 || i == segment.Points.Count - 1)
                    {
                        r.AddStopAtEnd(new RouteStop(pp.Point));
                    }
                    else
                    {
                        r.AddStopAtEnd(new Waypoint(pp.Point));
                    }
                }

				if( cancelToken == null )
					return r.GetQuickDirections();
				return r.GetQuickDirections( cancelToken );
            }
        }

        /// <summary>
        /// Walks every coordinate of every routed link in order and appends PathPoints to ap.Points
        /// through MergePointIfDuplicateOfPrevious. segPtIndex points at the next segment point
        /// still to be matched. A coordinate equal to it takes its Control or Implicit type and
        /// advances the index, while any other coordinate becomes a Direction point. Off-street
        /// link geometry next to an on-street link is used to carry that link's id onto a
        /// neighbouring point instead of adding another point.
        /// </summary>
        internal static void AddSegmentToPoints(AccessPath ap, DirectionLink[] dirLinks, PathSegment segment)
        {
            int segPtIndex = 0;

            // Holds the type of a coordinate skipped at the start of an off-street link until the
            // next coordinate visited, which then becomes a key point, blends the type and takes
            // the link's Next id.
            PathPoint.PointType? nextPointType = null;

            for (int i = 0; i < dirLinks.Length; i++)
            {
                DirectionLink link = dirLinks[i];

                for (int j = 0; j < link.Points.Length; j++)
                {
                    LatLon currentPoint = link.Points[j];
                    
                    bool skipPointInsertion = false;

                    ulong prevLinkId = Link.OffStreetLinkId;
                    ulong nextLinkId = Link.OffStreetLinkId;

                    StreetLink streetLink = link.GetStreetLink();

                    PathPoint.PointType currentPointType;

                    // Determines if this current point is a key point
                    var isKeyPoint = streetLink.FirstPoint == currentPoint ||
                                     streetLink.LastPoint == currentPoint ||
                                     (i == 0 && j == 0) ||
                                     (i == dirLinks.Length - 1 && j == link.Points.Length - 1) ||
                                     nextPointType != null;

                    // Checks if the current point is the request point of the segment by looking at the lat/lon 
                    bool isRequestedPoint = segment.Points[segPtIndex].Point.Equals(currentPoint);

                    // If this point is a requested point it has a certain type
                    // If it is implicit we assume it is a requested point and have to check the lat/lon to figure out if it actually is
                    // Additionally we sometimes have intermediary points if the route turns off a street in which case the type is a Direction type
                    currentPointType = GetPointType(isRequestedPoint, currentPoint, segment.Points[segPtIndex]);

                    
                    // Moves the requested lists if this is the request point of the segment
                    if (isRequestedPoint)
                    {
                        // Segment points are matched strictly in sequence, one per equal
                        // coordinate, so they must appear along the links in the same order.
                        segPtIndex++;
                    }

                    // Blend the point type with the any point type set previously.
                    // This only happens if the point type of the previous line was implicit.
                    if (nextPointType != null)
                    {
                        // The stronger of the two types survives, and the id of the current link's
                        // Next becomes this point's NextLinkID.
                        currentPointType = GetHighestPointType(currentPointType, nextPointType.Value);
                        nextLinkId = link.Next.LinkId;
                        nextPointType = null;
                    }

                    if (isKeyPoint)
                    {
                        // At a link's last coordinate, an on-street link supplies PrevLinkID. For
                        // an off-street link that follows an on-street one, the last added point,
                        // if it is not already a key point, is rebuilt as an on-street key point
                        // carrying the previous link's id, and this coordinate is not added.
                        if (link.Points[link.Points.Length - 1] == currentPoint)
                        {
                            // Fixes rounding errors and detects if there is an implicit point between the current line and the previous one
                            if (link.LinkId != Link.OffStreetLinkId)
                            {
                                prevLinkId = link.LinkId;
                            }
                            else if (link.Prev != null && link.Prev.LinkId != Link.OffStreetLinkId)
                            {
                                PathPoint lastAdded = ap.Points[ap.Points.Count - 1];

                                // The present code structure does not implement adding an implicit point
                                // if the last point was detected on a link rather than over an intersection or at the end of a link.
                                if (!lastAdded.IsKeyPoint)
                                {
                                    PathPoint.PointType theType = GetHighestPointType(currentPointType, lastAdded.Type);

                                    PathPoint fixedPoint = new PathPoint(theType, lastAdded.Point, true, true,
                                                                         link.Prev.LinkId, lastAdded.NextLinkID);
                                    ap.Points.RemoveAt(ap.Points.Count - 1);
                                    ap.Points.Add(fixedPoint);
                                }

                                skipPointInsertion = true;
                            }
                        }
                        // Both end checks are separate ifs, so a link whose first and last
                        // coordinates are equal goes through both; at the first coordinate an
                        // on-street link supplies NextLinkID.
                        if (link.Points[0] == currentPoint)
                        {
                            // Fixes rounding errors and detects if there is an implicit point between the current line and the next one
                            if (link.LinkId != Link.OffStreetLinkId)
                            {
                                nextLinkId = link.LinkId;
                            }
                            else if (link.Next != null && link.Next.LinkId != Link.OffStreetLinkId)
                            {
                                // An Implicit point was detected and will be correct next time round
                                nextPointType = currentPointType;
                                skipPointInsertion = true;
                            }
                        }
                    }

                    // If we skip this point it means we figured that the last point was an implicit points
                    // as it will already have been added we skip whilst setting the next point type adequately
                    if (!skipPointInsertion)
                    {
                        // Every routed point is marked on-street, including coordinates of
                        // off-street links; a coordinate repeating the previous one is merged
                        // rather than added.
                        PathPoint pp = new PathPoint(currentPointType, currentPoint, true, isKeyPoint, prevLinkId, nextLinkId);
                        ap.MergePointIfDuplicateOfPrevious(pp, ap.Points);
                    }
                }
            }
        }

        /// <summary>
        /// Ranks Control above Implicit above Direction; example: Implicit with Direction gives
        /// Implicit, Implicit with Control gives Control, and two Direction types give Direction.
        /// </summary>
        private static PathPoint.PointType GetHighestPointType(PathPoint.PointType pointType, PathPoint.PointType otherType)
        {
            PathPoint.PointType result = PathPoint.PointType.Direction;

            if (pointType == PathPoint.PointType.Control || otherType == PathPoint.PointType.Control)
            {
                result = PathPoint.PointType.Control;
            }
            else if (pointType == PathPoint.PointType.Implicit || otherType == PathPoint.PointType.Implicit)
            {
                result = PathPoint.PointType.Implicit;
            }

            return result;
        }

        /// <summary>
        /// Runs the U-turn pass first, since it can add key points, then returns a new list so
        /// callers may reorder it without touching Points.
        /// </summary>
        internal List<PathPoint> GetOnlyKeyPoints()
        {
            CheckAndFixUTurns();
            return new List<PathPoint>(ArrayUtils.FindAll<PathPoint>(Points, p => p.IsKeyPoint));
        }

        /// <summary>
        /// Skips the pass when it has already run for the current list; the Points setter re-arms
        /// it.
        /// </summary>
        internal void CheckAndFixUTurns()
        {
            if (_uTurnsHaveBeenChecked)
            {
                return;
            }

            CheckAndFixUTurnsUnchecked();
        }

        /// <summary>
        /// For each stretch between consecutive on-street key points, slides a three-point window
        /// over the points in between. When the path doubles back at the middle point, that point
        /// becomes a key point whose PrevLinkID and NextLinkID are both the stretch's link id.
        /// PathPoint is a value type, so the changed copy is written back into Points.
        /// </summary>
        private void CheckAndFixUTurnsUnchecked()
        {
            var onStreetKeyPointsIndexs = GetAllPairsOfConsecutiveOnstreetKeyPointIndexs();

            foreach (var point in onStreetKeyPointsIndexs)
            {
                LatLon previous = Points[point.StartIndex].Point;
                LatLon current = Points[point.StartIndex + 1].Point;
                // Example: key points at 4 and 7 test middles 5 and 6, with 7 as the last next;
                // adjacent key points such as 4 and 5 test nothing.
                for (int i = point.StartIndex + 2; i <= point.EndIndex; i++)
                {
                    PathPoint oldPoint = Points[i - 1];
                    LatLon next = Points[i].Point;
                    if (CheckPointsForUTurn(previous, current, next))
                    {
                        oldPoint.IsKeyPoint = true;
                        oldPoint.PrevLinkID = point.LinkId;
                        oldPoint.NextLinkID = point.LinkId;
                        Points[i - 1] = oldPoint;
                    }
                    previous = current;
                    current = next;
                }   
            }

            _uTurnsHaveBeenChecked = true;
        }

        /// <summary>
        /// Collects each pair of on-street key points with no key point between them, and an
        /// off-street key point breaks the chain. Whether to use PrevLinkID or NextLinkID is
        /// decided once per chain, by whether its first point has a PrevLinkID, but the id is read
        /// from each pair's start point.
        /// </summary>
        private List<UTurnCandidate> GetAllPairsOfConsecutiveOnstreetKeyPointIndexs()
        {
            List<UTurnCandidate> ret = new List<UTurnCandidate>();
            int prevIndex = -1;
            bool enteredLink = true;

            for (int i = 0; i < Points.Count; ++i)
            {
                if (!Points[i].IsKeyPoint)
                {
                    continue;
                }

                if (!Points[i].IsOnStreet)
                {
                    prevIndex = -1;
                    continue;
                }

                if (prevIndex == -1)
                {
                    enteredLink = Points[i].PrevLinkID != Link.OffStreetLinkId;
                }
                else
                {
                    ret.Add(new UTurnCandidate()
                                {
                                    StartIndex = prevIndex,
                                    EndIndex = i,
                                    LinkId = enteredLink ? Points[prevIndex].PrevLinkID : Points[prevIndex].NextLinkID
                                });
                }
                prevIndex = i;
            }

            return ret;
        }

        /// <summary>
        /// Reports a U-turn when FindClosestPointToLineSegment returns false, or when its percent
        /// is at or outside 0 and 1 and either IsInLineSegment check holds; a percent strictly
        /// between 0 and 1 never counts.
        /// </summary>
        private bool CheckPointsForUTurn(LatLon previous, LatLon current, LatLon next)
        {
            double percent;
            if (!MathUtil.FindClosestPointToLineSegment(current, previous, next, out percent))
            {
                return true;
            }

            return ((percent >= 1 || percent <= 0) &&
                    (MathUtil.IsInLineSegment(previous, current, next) || MathUtil.IsInLineSegment(next, previous, current)));
        }

        /// <summary>
        /// Routes one on-street segment and appends its link geometry to Points; GC.KeepAlive keeps
        /// directions reachable until its links have been consumed.
        /// </summary>
        private void RouteOnStreetPathSegment(PathSegment segment, CancellationToken cancelToken)
        {
            Directions directions = GetAPDirectionsForSegment(segment, cancelToken);
            AddSegmentToPoints(this, directions.GetDirectionLinks(), segment);            
            GC.KeepAlive(directions);
        }

        /// <summary>
        /// A coordinate that matches no segment point is Direction; a matched one is Implicit only
        /// when the segment point is Implicit at that exact location, and is otherwise Control.
        /// </summary>
        private static PathPoint.PointType GetPointType(bool isRequestedPoint, LatLon point, PathPoint pathPoint)
        {
            if (!isRequestedPoint)
            {
                return PathPoint.PointType.Direction;
            }
            if (pathPoint.Type == PathPoint.PointType.Implicit && pathPoint.Point == point)
            {
                return PathPoint.PointType.Implicit;
            }
            return PathPoint.PointType.Control;
        }

        
        /// <summary>
        /// Takes a list of PathSegments (AccessPaths broken up by whether or not they are on or off a road network)
        /// and routes them: on-street portions with more than one point are fed to the GetAPDirectionsForSegment method,
        /// which in turn calls the Route object's GetQuickDirections method, all other points are added as control points.
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="cancelToken"></param>
        /// <exception cref="RouteCanceledException"></exception>
        private void RoutePathSegments(List<PathSegment> segments, CancellationToken cancelToken)
        {
            // Cancellation is checked before each segment and also passed into routing, so an
            // already processed segment's points stay in Points when RouteCanceledException is
            // thrown.
            foreach (PathSegment segment in segments)
            {
				if( cancelToken != null && cancelToken.IsCancellationRequested )
					throw new RouteCanceledException();

                // A lone on-street point cannot be routed, so it is added like off-street points,
                // as a Control key point.
                if (segment.IsOnStreet && segment.Points.Count > 1)
                {
					RouteOnStreetPathSegment( segment, cancelToken );
                }
                else
                {
                    // mark each unvisited point as a control point and add in.
                    foreach (PathPoint pp in segment.Points)
                    {
                        PathPoint pathP = new PathPoint(PathPoint.PointType.Control, pp.Point, pp.IsOnStreet, true);
                        MergePointIfDuplicateOfPrevious(pathP, Points);
                    }
                }
            }
            // Runs unconditionally because all points were appended without going through the
            // Points setter.
            CheckAndFixUTurnsUnchecked();
        }

        /// <summary>
        /// Sends the request inside a one-element array to the server's Route.ashx handler and
        /// takes the first approach or departure of the returned stop; assigning it through the
        /// setter validates the result locally.
        /// </summary>
        private void InitializeAccessPathFromRemoteServer(AccessPathRequest request)
        {
            JSONCall call = new JSONCall("Route.ashx");

            GeoStreamRepository repo = Repository.CurrentThreadRepository as GeoStreamRepository;

            RouteStop returnStop = (RouteStop) call.Invoke(repo, "GetRouteStopWithAccessPaths" , GeoStreamMode.NotSpecified, new object[] {new[] {request}});

            if (request.IsApproach)
            {
                Points = returnStop.Approaches[0].Points;
            }
            else
            {
                Points = returnStop.Departures[0].Points;
            }
        }

        /// <summary>
        /// Appends the point unless it repeats the last point's location. In that case the last
        /// point becomes a key point if either one is, and each of its link ids still set to
        /// OffStreetLinkId is filled from the new point, while its type and street flag are kept.
        /// Example: last point Prev 7, Next off-street plus new point Prev 9, Next 12 gives Prev 7,
        /// Next 12.
        /// </summary>
        private void MergePointIfDuplicateOfPrevious(PathPoint point, List<PathPoint> list)
        {
            // Empty locations and a null list add nothing.
            if (point.Point == LatLon.Empty || list == null)
            {
                return;
            }

            if (list.Count == 0)
            {
                list.Add(point);
                return;
            }

            PathPoint lastPoint = list[list.Count - 1];
            if (point.Point != lastPoint.Point)
            {
                list.Add(point);
                return;
            }

            lastPoint.IsKeyPoint = lastPoint.IsKeyPoint || point.IsKeyPoint;
            if (lastPoint.PrevLinkID == Link.OffStreetLinkId)
            {
                lastPoint.PrevLinkID = point.PrevLinkID;
            }
            if (lastPoint.NextLinkID == Link.OffStreetLinkId)
            {
                lastPoint.NextLinkID = point.NextLinkID;
            }
            // PathPoint is a value type, so the updated copy replaces the stored one.
            list.RemoveAt(list.Count - 1);
            list.Add(lastPoint);
        }

        /// <summary>
        /// Attempts to snap a point to the nearest road link and, generates a synthesised implicit spot to be placed between the consecutive 
        /// off-street and on-street points in the Point list.
        /// </summary>
        /// <param name="reqPoint"></param>
        /// <param name="stopLocation"></param>
        /// <param name="implicitPathPoint"></param>
        /// <returns></returns>
        internal static PathPoint SnapCheckIfOnStreet(RequestPoint reqPoint, LatLon stopLocation, out PathPoint? implicitPathPoint)
        {
            implicitPathPoint = null;

            // Reverse geocoding is limited to links open to vehicles.
            ReverseGeoCodeArgs revGeoCodeArgs = new ReverseGeoCodeArgs(reqPoint.LatLon);
            revGeoCodeArgs.Mode = ReverseGeoCodeMode.VehiclesAllowedOnly;

            GeoCodeFull geoCoded = GeoCoder.ReverseGeoCodeFull(revGeoCodeArgs);
            
            if (geoCoded != null)
            {
                bool onStreet = false;
                LatLon trueLocation = reqPoint.LatLon;

                double distanceFromIntersection = reqPoint.LatLon.DistanceTo(geoCoded.Intersection, DistanceUnit.METERS);
                double distanceFromCrossSIntersection = reqPoint.LatLon.DistanceTo(geoCoded.CrossStreetIntersection, DistanceUnit.METERS);

                //1. Snap or Insert behaviour, provide implicit points by snapping requests
                if (reqPoint.SnapBehavior == RequestPoint.Snap.Insert)
                {
                    // The intersection is preferred over the cross street as the implicit
                    // location; no implicit point is made when it equals the request point once
                    // overlay and Z level are ignored.
                    if(geoCoded.Intersection.IsValid || geoCoded.CrossStreetIntersection.IsValid)
                    {
                        // The snap locations must not be the same latitude longitude as the current point
                        // which can happen if the point is in the middle of a link
                        LatLon snapLocation = geoCoded.Intersection;
                        if (!geoCoded.Intersection.IsValid && geoCoded.CrossStreetIntersection.IsValid)
                        {
                            snapLocation = geoCoded.CrossStreetIntersection;
                        }

                        if (!reqPoint.LatLon.WithNoOverlay.WithNoZLevel.Equals(snapLocation.WithNoOverlay.WithNoZLevel))
                        {
                            implicitPathPoint = new PathPoint(PathPoint.PointType.Implicit, snapLocation, true, true);
                        }
                    }
                }

                // When this is true the point is not moved: the stop location, Prohibit and Insert
                // points keep their coordinates and count as on-street only when they equal the
                // geocoded intersection, ignoring overlay and Z level.
                bool doSnapping = reqPoint.LatLon == stopLocation || reqPoint.SnapBehavior == RequestPoint.Snap.Prohibit || reqPoint.SnapBehavior == RequestPoint.Snap.Insert;
                
                if (doSnapping)
                {
                    // If this is the requested stop we don't snap it.
                    // It is already at the road!
                    return new PathPoint(PathPoint.PointType.Control, 
                                   reqPoint.LatLon,                   
                                   reqPoint.LatLon.WithNoOverlay.WithNoZLevel.Equals(geoCoded.Intersection.WithNoOverlay.WithNoZLevel),
                                   false);
                }

                // Snap to cross street or intersection location
                if (geoCoded.CrossStreetIntersection.IsValid &&
                    distanceFromCrossSIntersection <= reqPoint.SnapStreetLinkToIntersectionThresholdMeter)
                {
                    onStreet = true;
                    trueLocation = geoCoded.CrossStreetIntersection;
                }
                else  if(geoCoded.Intersection.IsValid && 
                    distanceFromIntersection <= reqPoint.SnapStreetLinkThresholdMeter)
                {
                    onStreet = true;
                    trueLocation = geoCoded.Intersection;
                }
                else if (reqPoint.SnapBehavior == RequestPoint.Snap.Allow)
                {
                    if (geoCoded.CrossStreetIntersection.IsValid && !geoCoded.Intersection.IsValid)
                    {
                        onStreet = true;
                        trueLocation = geoCoded.CrossStreetIntersection;
                    }
                    else if (geoCoded.Intersection.IsValid)
                    {
                        onStreet = true;
                        trueLocation = geoCoded.Intersection;
                    }
                }
                

                return new PathPoint(PathPoint.PointType.Control, trueLocation, onStreet, false);
            }
            

            // With no geocode result the point stays where requested and off-street.
            return new PathPoint(PathPoint.PointType.Control, reqPoint.LatLon, false, false);
        }

        #endregion

        #region Points and Paths

        /// <summary>
        /// Marshals the key points into an AccessPathUnmanaged struct in unmanaged memory. The key
        /// points must start or end at the stop's location, and are reversed when they start there,
        /// so the marshalled list always ends at the stop. The struct buffer is recorded in
        /// allocated so the caller can release it.
        /// </summary>
        internal IntPtr MakeUnmanaged(RouteStop routeStop, List<IntPtr> allocated)
        {
            SyraLorLicense.RequireAccessPaths();
       
            AccessPathUnmanaged apUn = new AccessPathUnmanaged();

            List<PathPoint> keyPoints = GetOnlyKeyPoints();

            if (keyPoints[0].Point != routeStop.Location)
            {
                if (keyPoints[keyPoints.Count-1].Point != routeStop.Location)
                {
                    throw new InvalidOperationException("AccessPath must begin or end at the route stop.");
                }
            }
            if (keyPoints[0].Point == routeStop.Location)
            {
                keyPoints.Reverse();
            }
            

            apUn.NumIntersectionPoints = (uint)keyPoints.Count;
            apUn.IntersectionPoints = PathPoint.Create(keyPoints, allocated);

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (AccessPathUnmanaged)));
            allocated.Add(buffer);
            // False is passed because the freshly allocated buffer holds no earlier structure to
            // free.
            Marshal.StructureToPtr(apUn, buffer, false);
            
            return buffer;
        }

        /// <summary>
        /// Builds an unmanaged array with one pointer per path, each pointing to that path's
        /// marshalled struct; null or empty input gives IntPtr.Zero. Example: three paths in a
        /// 64-bit process give a 24-byte array with entries at offsets 0, 8 and 16.
        /// </summary>
        internal static IntPtr MakeUnmanaged(RouteStop routeStop, List<AccessPath> paths, List<IntPtr> allocated)
        {
            IntPtr ptr = IntPtr.Zero;
            if (paths == null || paths.Count < 1)
            {
                return ptr;
            }

            ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)) * paths.Count);
            allocated.Add(ptr);
            for (int i = 0; i < paths.Count; i++)
            {
                Marshal.WriteIntPtr(ptr,
                                    Marshal.SizeOf(typeof(IntPtr)) * i,
                                    paths[i].MakeUnmanaged(routeStop, allocated));
            }

            return ptr;
        }

        /// <summary>
        /// Writes the request first and then one PathPoint element per point in list order, with
        /// the attributes the XML constructor requires. Link ids are written only for on-street key
        /// points and only when they differ from OffStreetLinkId, which the reader restores as the
        /// default.
        /// </summary>
        internal XmlElement GetXml(XmlDocument doc)
        {
            XmlElement pathElement = doc.CreateElement("AccessPath");
            if (AccessPathRequest != null)
            {
                XmlElement requestElement = AccessPathRequest.GetXml(doc);
                pathElement.AppendChild(requestElement);
            }

            foreach (PathPoint p in Points)
            {
                XmlElement pointElement = doc.CreateElement("PathPoint");
                XmlAttribute locationAttribute = doc.CreateAttribute("Location");
                XmlAttribute onStreetAttribute = doc.CreateAttribute("IsOnStreet");
                XmlAttribute keyPointAttribute = doc.CreateAttribute("IsKeyPoint");
                XmlAttribute pointType = doc.CreateAttribute("PointType");
                locationAttribute.Value = p.Point.ToStringWithZ();
                onStreetAttribute.Value = p.IsOnStreet.ToString();
                keyPointAttribute.Value = p.IsKeyPoint.ToString();
                pointType.Value = p.Type.ToString();
                pointElement.Attributes.Append(locationAttribute);
                pointElement.Attributes.Append(onStreetAttribute);
                pointElement.Attributes.Append(keyPointAttribute);
                pointElement.Attributes.Append(pointType);
                if (p.IsKeyPoint && p.IsOnStreet)
                {
                    if (p.PrevLinkID != Link.OffStreetLinkId)
                    {
                        XmlAttribute prevLinkId = doc.CreateAttribute("PrevLinkId");
                        prevLinkId.Value = p.PrevLinkID.ToString();
                        pointElement.Attributes.Append(prevLinkId);
                    }
                    if (p.NextLinkID != Link.OffStreetLinkId)
                    {
                        XmlAttribute nextLinkId = doc.CreateAttribute("NextLinkId");
                        nextLinkId.Value = p.NextLinkID.ToString();
                        pointElement.Attributes.Append(nextLinkId);
                    }
                }

                pathElement.AppendChild(pointElement);
            }

            return pathElement;
        }

        /// <summary>
        /// Departing order starts at the stop and arriving order does not, so the stored list is
        /// returned when it already fits and a reversed copy when it does not; an empty list is
        /// returned as is.
        /// </summary>
        internal IEnumerable<PathPoint> PointsInTravelOrder(RouteStop stop, bool isDeparting)
        {
            if (Points.Count < 1 ||
                (isDeparting && Points[0].Point == stop.Location) ||
                (!isDeparting && Points[0].Point !=  stop.Location))
            {
                return Points;
            }

            List<PathPoint> reversedPoints = new List<PathPoint>(Points);
            reversedPoints.Reverse();
            return reversedPoints;
        }

        #endregion

        /// <summary>
        /// Rebuilds a request from the Control and Implicit points in stored order, dropping
        /// Direction points. Each point has snapping prohibited, so SnapCheckIfOnStreet keeps it at
        /// its own location when the request is routed again.
        /// </summary>
        public AccessPathRequest GetAPRequestFromExistingControlPoints(string id, AccessPathRequest.Type type, LatLon stopLocation)
        {
            var apr = new AccessPathRequest(id, type, stopLocation,
                Points.FindAll(p => p.Type == PathPoint.PointType.Control || p.Type == PathPoint.PointType.Implicit)
                      .ConvertAll<RequestPoint>(p => new RequestPoint
                                                         {
                                                             LatLon = p.Point,
                                                             SnapBehavior = RequestPoint.Snap.Prohibit,
                                                             SnapStreetLinkThresholdMeter = DefaultSnapThreshold
                                                         }));
            return apr;
        }

        #region Nested type: PathSegment

        /// <summary>
        /// A run of consecutive points that share one on-street flag; the flag is fixed at
        /// construction and the list can be appended to but not replaced.
        /// </summary>
        internal class PathSegment
        {
            #region Constructors

            public PathSegment(bool newIsOnStreet)
            {
                Points = new List<PathPoint>();
                IsOnStreet = newIsOnStreet;
            }

            #endregion

            #region Properties

            public List<PathPoint> Points { get; private set; }

            public bool IsOnStreet { get; private set; }

            #endregion
        }

        #endregion

        #region Nested type: UTurnCandidate

        /// <summary>
        /// Index range between two consecutive on-street key points, and the link id given to any
        /// U-turn point found between them.
        /// </summary>
        private struct UTurnCandidate
        {
            public int StartIndex;
            public int EndIndex;
            public ulong LinkId;
        }

        #endregion
    }

    #endregion
}
#pragma warning restore 419
