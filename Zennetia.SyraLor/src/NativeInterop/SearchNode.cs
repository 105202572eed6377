/*
 * Bidirectional search node that stores road segments reached from two sides and checks whether
 * each new segment can join the segments already found on the other side. TryFindForward and
 * MatchBackward put a segment into one side's dictionary and padded R-tree, then query the other
 * tree for nearby segments. Each nearby pair is checked for junctions: a shared vertex, a
 * roundabout, or links traced through the local repository's street graph. When junctions are
 * found, the owning searcher is asked for a route. The root node hands segments down to child
 * nodes, each of which has its own searcher over a grafted copy of the network. IsDirty and
 * HasNoCandidates record when searching should stop, based on segment counts and the child
 * searcher's cost budget.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.Measurement;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
	/// <summary>
	/// Non-root nodes register with their parent, which forwards segments to them through
	/// AddSegment.
	/// </summary>
	internal class SearchNode
	{
		/// <summary>The searcher that owns this node</summary>
		public RouteSearcher Session;

		/// <summary>The searcher created for this node</summary>
		public RouteSearcher ChildSession;

		/// <summary>The network copied for this node</summary>
		public AddressMatcher Network;

		/// <summary>Segments reached while searching backwards</summary>
		public Dictionary<uint, RouteSearcher.AddressMatch> BackwardSegments;

		/// <summary>Segments reached while searching forwards</summary>
		public Dictionary<uint, RouteSearcher.AddressMatch> ForwardSegments;

		/// <summary>Set when the root node ran out of candidates</summary>
		public bool HasNoCandidates;

		/// <summary>Segments handed down to the child nodes</summary>
		public List<RouteSearcher.AddressMatch> AddedSegments;

		/// <summary>
		/// True only when the node was built with a null parent; AddSegment works, and
		/// ReportProgress can set HasNoCandidates, only on the root.
		/// </summary>
		readonly bool isRoot;

		/// <summary>Index of the segments reached forwards</summary>
		readonly RTree forwardIndex;

		/// <summary>Index of the segments reached backwards</summary>
		readonly RTree backwardIndex;

		/// <summary>The number of segments after which a direction is complete</summary>
		readonly int segmentLimit;

		/// <summary>
		/// Set when a side fills up, when the child searcher cannot afford a reported cost, or when
		/// the wrapping TryFindForward gets a stop answer; AddSegment overwrites it on children, so
		/// it can also be cleared there.
		/// </summary>
		public bool IsDirty;

		/// <summary>
		/// Filled by the child constructors; AddSegment enqueues each new root segment into every
		/// child registered so far.
		/// </summary>
		readonly List<SearchNode> children = new List<SearchNode>();

		/// <summary>Distance by which each segment's bounds are grown</summary>
		static readonly Distance BoundsPadding = new Distance(400, DistanceUnit.METERS);

		/// <summary>
		/// Copies the matched span of the session's network and grafts the copy back with its id
		/// mapping before building the child searcher over that copy. A child created after the
		/// root has added segments is caught up by enqueueing the parent's AddedSegments, so it
		/// sees the same candidates whatever order the nodes are created in.
		/// </summary>
		public SearchNode(RouteSearcher session, AddressMatcher matcher, ref AddressMatcher.NodeSpan span,
				SearchNode parent, int segmentLimit)
		{
			this.isRoot = parent == null;
			this.segmentLimit = segmentLimit;
			if (!this.isRoot)
				parent.children.Add(this);
			this.Session = session;

			Dictionary<int, int> mapping;
			this.Network = matcher.CopyWithMapping(session.Network, ref span, true, out mapping);
			session.Network.AddGraft(this.Network, mapping);

			this.IsDirty = false;
			this.forwardIndex = new RTree();
			this.backwardIndex = new RTree();
			this.ForwardSegments = new Dictionary<uint, RouteSearcher.AddressMatch>();
			this.BackwardSegments = new Dictionary<uint, RouteSearcher.AddressMatch>();
			this.AddedSegments = new List<RouteSearcher.AddressMatch>();

			this.ChildSession = new RouteSearcher(session, this.Network, mapping, this, false, parent == null);
			this.ChildSession.Costs = this.ChildSession.IsAccessible
					? RouteSearcher.CostTable.Accessible
					: RouteSearcher.CostTable.Standard;
			// A searcher with no flags set gets Ramp as its default.
			if (this.ChildSession.SearchFlags == 0)
				this.ChildSession.SearchFlags = RouteSearcher.FlagSet.Ramp;

			if (!this.isRoot)
				foreach (RouteSearcher.AddressMatch match in parent.AddedSegments)
					this.ChildSession.EnqueueCandidate(match);
		}

		#region Methods

		/// <summary>
		/// Adds a segment found while searching forwards
		/// </summary>
		/// <param name="segmentId">The segment to add</param>
		/// <param name="match">Match detail</param>
		/// <param name="keepGoing">Output, whether the search should go on</param>
		/// <returns>Whether the segment connects to the segments already found</returns>
		/// <summary>
		/// Adds a segment found by a searcher; a segment that ends the search stops the searcher's
		/// fallback from going on.
		/// </summary>
		/// <returns>Whether the segment connects to the segments already found</returns>
		public bool TryFindForward(uint segmentId, RouteSearcher.AddressMatch match, RouteSearcher searcher, uint segmentRef, uint[] segmentIds)
		{
			// Runs the same connection check, but stores a stop answer by marking this node dirty
			// instead of returning it; searcher, segmentRef and segmentIds are not used here.
			bool keepGoing;
			bool connected = TryFindForward(segmentId, match, out keepGoing);
			if (!keepGoing)
				IsDirty = true;
			return connected;
		}

		public bool TryFindForward(uint segmentId, RouteSearcher.AddressMatch match, out bool keepGoing)
		{
			// The new segment goes on the backward side and is compared with the forward tree;
			// progress is reported only when it connects, so an unconnected segment leaves
			// keepGoing true.
			keepGoing = true;
			bool connected = ExpandCandidates(segmentId, match, BackwardSegments, backwardIndex, forwardIndex, false);

			if (!connected)
				return connected;

			keepGoing = ReportProgress(match.Cost);
			return connected;
		}

		/// <summary>
		/// Adds a segment found while searching backwards
		/// </summary>
		public bool MatchBackward(uint segmentId, RouteSearcher.AddressMatch match)
		{
			// Mirror of the check above: stores into the forward side, queries the backward tree,
			// and passes reverse so the new segment is the start of each connection.
			return ExpandCandidates(segmentId, match, ForwardSegments, forwardIndex, backwardIndex, true);
		}

		/// <summary>
		/// Hands a segment down to every child node; only the root node does this
		/// </summary>
		public void AddSegment(RouteSearcher.AddressMatch match)
		{
			if (!isRoot)
				return;

			// Copy because data will be modified
			RouteSearcher.AddressMatch copy = match;
			// A match that is already a copy is shared as is; otherwise a single flagged clone
			// goes to AddedSegments and to every child.
			if (!copy.IsCopy)
			{
				copy = copy.Clone();
				copy.IsCopy = true;
			}

			// Kept so that children constructed later receive this segment in their constructor.
			this.AddedSegments.Add(copy);

			foreach (SearchNode child in children)
			{
				child.ChildSession.EnqueueCandidate(copy);
				// Overwrites the child's flag with the root's ForwardReady.
				child.IsDirty = ForwardReady;
			}
		}

		/// <summary>
		/// Attempts to add a segment, returning whether it connects to the segments on the other side.
		/// </summary>
		/// <param name="segmentId">The segment to add.</param>
		/// <param name="match">Match detail</param>
		/// <param name="segments">Segments that are already in this direction</param>
		/// <param name="insertIndex">Tree receiving the new segment</param>
		/// <param name="queryIndex">Tree to compare against</param>
		/// <param name="reverse">Whether the new segment is the start of the connection</param>
		/// <returns>Whether or not the segment connects</returns>
		public bool ExpandCandidates(uint segmentId, RouteSearcher.AddressMatch match,
				Dictionary<uint, RouteSearcher.AddressMatch> segments, RTree insertIndex, RTree queryIndex, bool reverse)
		{
			// A segment already on this side counts as connected and is neither indexed nor
			// checked again.
			if (segments.ContainsKey(segmentId))
				return true;

			segments.Add(segmentId, match);

			int flags;
			bool startsOnEdge;
			// Only the point list is fetched now; the full geometry is wrapped in a loader and
			// fetched only if TryFindCrossings reads Geometry.
			LatLon[] points = ChildSession.CandidateGeometryFunc(segmentId, false, out flags, out startsOnEdge);
			IndexedSegment segment = new IndexedSegment(segmentId, points, flags, startsOnEdge,
					() => ChildSession.CandidateGeometryFunc(segmentId, true, out flags, out startsOnEdge));
			insertIndex.Insert(segment);

			IEnumerable<IRTreeItem> nearby = queryIndex.Query(segment.BoundingBox);
			// Starts true only while this side holds fewer than segmentLimit entries, counting the
			// new one. For example, with a limit of 3 the third segment starts false; with no
			// nearby segments, that starting value is what gets returned.
			bool connected = segments.Count < segmentLimit;
			// The non-short-circuit & runs CanConnect, and any route search it starts, for every
			// nearby segment; the result stays true only if all of them pass.
			foreach (IRTreeItem item in nearby)
			{
				IndexedSegment other = (IndexedSegment)item;
				// Keeps the from side in ForwardSegments and the to side in BackwardSegments,
				// which CanConnect looks up by segment id.
				if (reverse)
					connected = CanConnect(segment, other) & connected;
				else
					connected = CanConnect(other, segment) & connected;
			}

			return connected;
		}

		bool CanConnect(IndexedSegment from, IndexedSegment to)
		{
			// Segments whose padded bounds meet but that have no junction are treated as
			// compatible; only found junctions lead to a route query.
			List<GeocodeResult> junctions = FindJunctions(from, to);
			if (junctions.Count <= 0)
				return true;

			return Session.FindRoute(from.SegmentId, to.SegmentId,
					ForwardSegments[from.SegmentId], BackwardSegments[to.SegmentId],
					from.StreetType, to.StreetType, junctions);
		}

		List<GeocodeResult> FindJunctions(IndexedSegment first, IndexedSegment second)
		{
			GeocodeResult shared;
			// A shared vertex wins; the costlier crossing search runs only when there is none.
			if (TryFindSharedPoint(first, second, out shared))
				return new List<GeocodeResult> { shared };

			List<GeocodeResult> crossings;
			TryFindCrossings(first, second, out crossings);
			return crossings;
		}

		bool TryFindSharedPoint(IndexedSegment first, IndexedSegment second, out GeocodeResult result)
		{
			LatLon[] longer = first.Points;
			LatLon[] shorter = second.Points;
			if (shorter.Length > longer.Length)
			{
				LatLon[] swap = longer;
				longer = shorter;
				shorter = swap;
			}

			// Z levels are stripped on both sides, so points that differ only in level still
			// match.
			Set<LatLon> flat = new Set<LatLon>(ArrayUtils.ConvertAll<LatLon, LatLon>(longer, point => point.WithNoZLevel));

			foreach (LatLon point in shorter)
			{
				if (!flat.Contains(point.WithNoZLevel))
					continue;

				// When a segment starts on an edge, a roundabout through its first point takes
				// priority, checking the first segment before the second; any roundabout street is
				// accepted here.
				if (first.StartsOnEdge || second.StartsOnEdge)
				{
					LatLon start = first.StartsOnEdge ? first.Points[0] : second.Points[0];
					LatLon center = FindRoundaboutCenter(start, 0u, streetPoints => true);
					if (center != LatLon.Empty)
					{
						result = new GeocodeResult(center, SearchModeKind.Contains);
						return true;
					}
				}

				SearchModeKind kind;
				// The junction kind is picked by priority: a ramp on either side, then a major
				// road on either side, then a plain junction.
				if (first.IsRamp || second.IsRamp)
					kind = SearchModeKind.RampJunction;
				else if (first.IsMajorRoad || second.IsMajorRoad)
					kind = SearchModeKind.MajorJunction;
				else
					kind = SearchModeKind.Junction;

				result = new GeocodeResult(point, kind);
				return true;
			}

			result = GeocodeResult.Empty;
			return false;
		}

		bool TryFindCrossings(IndexedSegment first, IndexedSegment second, out List<GeocodeResult> results)
		{
			// Uses the lazily loaded full geometry; geometry and point arrays are swapped together
			// so each long and short pair comes from the same segment.
			bool major = first.IsMajorRoad || second.IsMajorRoad;
			LatLon[] longGeometry = first.Geometry;
			LatLon[] shortGeometry = second.Geometry;
			LatLon[] longPoints = first.Points;
			LatLon[] shortPoints = second.Points;

			if (shortGeometry.Length > longGeometry.Length)
			{
				LatLon[] swap = longGeometry;
				longGeometry = shortGeometry;
				shortGeometry = swap;
				swap = longPoints;
				longPoints = shortPoints;
				shortPoints = swap;
			}

			Set<LatLon> flat = new Set<LatLon>(ArrayUtils.ConvertAll<LatLon, LatLon>(longGeometry, point => point.WithNoZLevel));
			Set<LatLon> fineGrid = ExpandToGrid(flat, LatLon.GridDensity.Fine);
			// Built only when a major road is involved; otherwise it aliases the fine grid and is
			// never read.
			Set<LatLon> coarseGrid = major ? ExpandToGrid(flat, LatLon.GridDensity.Coarse) : fineGrid;

			int index = 0;
			results = new List<GeocodeResult>();

			for (int n = 0; n < shortGeometry.Length; n++)
			{
				LatLon point = shortGeometry[n];
				// Advances to the current geometry point in the short point list. This relies on
				// every geometry point appearing in Points in the same order, since index only
				// moves forward.
				while (!shortPoints[index].Equals(point))
					index++;

				LatLon[] nearby = point.GetNearbyPointsOnGrid(LatLon.GridDensity.Fine);
				// Major crossings trace primary links in the fine pass and leave ramp-like links
				// to the coarse pass; minor crossings trace both kinds at once.
				SearchFlags flags = SearchFlags.Primary | (major ? SearchFlags.None : SearchFlags.Secondary);
				StreetLink[] links = null;

				foreach (LatLon candidate in nearby)
				{
					if (!fineGrid.Contains(candidate))
						continue;

					GeocodeResult roundabout;
					// A roundabout touching the long segment ends the whole search with just its
					// centre.
					if (TryFindRoundabout(flat, point, second.SegmentId, out roundabout))
					{
						results.Add(roundabout);
						return true;
					}

					links = GetStreetLinks(shortPoints[index].WithNoZLevel);
					List<GeocodeResult> traced;
					// Only the first fine-grid hit per point is traced: a failed trace drops to
					// the coarse pass, and a successful one returns.
					if (!TraceLinks(flags, flat, longPoints, shortPoints, index, second.SegmentId, links, out traced))
						break;
					// A successful trace ends the whole crossing search, adding those results.
					results.AddRange(traced);
					return true;
				}

				if (!major)
					continue;

				// For major roads, the first coarse-grid hit is traced for secondary links only;
				// its results accumulate and the loop moves on instead of returning. links may
				// still be null here, in which case TraceLinks looks them up itself.
				foreach (LatLon candidate in point.GetNearbyPointsOnGrid(LatLon.GridDensity.Coarse))
				{
					if (!coarseGrid.Contains(candidate))
						continue;

					List<GeocodeResult> secondary;
					if (TraceLinks(SearchFlags.Secondary, flat, longPoints, shortPoints, index, second.SegmentId, links, out secondary))
						results.AddRange(secondary);
					break;
				}
			}

			return results.Count > 0;
		}

		Set<LatLon> ExpandToGrid(IEnumerable<LatLon> points, LatLon.GridDensity density)
		{
			Set<LatLon> grid = new Set<LatLon>();
			foreach (LatLon point in points)
				grid.AddRange(point.GetNearbyPointsOnGrid(density));
			return grid;
		}

		/// <summary>
		/// Accepts a roundabout only if one of its streets has a point, ignoring Z level, in the
		/// boundary set; the street with offset excludedId is skipped.
		/// </summary>
		bool TryFindRoundabout(Set<LatLon> boundary, LatLon point, uint excludedId, out GeocodeResult result)
		{
			LatLon center = FindRoundaboutCenter(point, excludedId,
					streetPoints => ArrayUtils.Any<LatLon>(streetPoints, p => boundary.Contains(p.WithNoZLevel)));

			bool found = center != LatLon.Empty;
			result = found ? new GeocodeResult(center, SearchModeKind.Contains) : GeocodeResult.Empty;
			return found;
		}

		/// <summary>
		/// Walks the roundabout streets touching the start point and returns the centre of their bounds,
		/// or LatLon.Empty when none of them is accepted.
		/// </summary>
		LatLon FindRoundaboutCenter(LatLon start, uint excludedId, Func<LatLon[], bool> accept)
		{
			// Walks breadth-first over points, handling each street once by its offset; only
			// streets whose first link has the roundabout flag add bounds and are expanded.
			Set<uint> visitedStreets = new Set<uint>();
			Set<LatLon> seen = new Set<LatLon>();
			if (excludedId != 0u)
				visitedStreets.Add(excludedId);

			Queue<LatLon> queue = new Queue<LatLon>();
			queue.Enqueue(start.WithNoZLevel);
			seen.Add(start.WithNoZLevel);

			bool accepted = false;
			BoundingBox bounds = new BoundingBox();

			while (queue.Count > 0)
			{
				LatLon current = queue.Dequeue();
				foreach (Street street in GetStreets(current))
				{
					if (visitedStreets.Contains(street.FeatureInfo.offset))
						continue;
					visitedStreets.Add(street.FeatureInfo.offset);

					if (!street.Links[0].Flags.ROUNDABOUT)
						continue;

					// Bounds grow for every roundabout street reached, not only accepted ones, so
					// the centre covers the whole connected group.
					bounds.Add(new BoundingBox(street.Points));
					accepted = accepted || accept(street.Points);

					LatLon first = street.Points[0];
					LatLon last = street.Points[street.Points.Length - 1];
					// A street whose ends coincide is a closed loop and adds no new points;
					// otherwise each end is queued once.
					if (!first.Equals(last))
					{
						EnqueueOnce(first, queue, seen);
						EnqueueOnce(last, queue, seen);
					}
				}
			}

			if (!accepted)
				return LatLon.Empty;
			return bounds.Center;
		}

		/// <summary>
		/// Follows the links leaving the given point until the other segment is reached
		/// </summary>
		bool TraceLinks(SearchFlags flags, Set<LatLon> boundary, LatLon[] longPoints, LatLon[] shortPoints,
				int index, uint excludedId, StreetLink[] initialLinks, out List<GeocodeResult> results)
		{
			// Walks breadth-first over (point, allowed direction, depth) states, starting at the
			// short segment's current point with both directions allowed.
			results = new List<GeocodeResult>();
			Set<ulong> visitedLinks = new Set<ulong>();
			Set<SearchState> seen = new Set<SearchState>();
			Queue<SearchState> queue = new Queue<SearchState>();

			LatLon origin = shortPoints[index].WithNoZLevel;
			SearchState start = new SearchState(origin, TravelDirection.Both, 0);
			queue.Enqueue(start);
			seen.Add(start);

			StreetLink firstLink = null;

			while (queue.Count > 0)
			{
				SearchState state = queue.Dequeue();
				LatLon point = state.Point;
				// The caller's links serve only the first dequeued state; later states look links
				// up at their own point.
				StreetLink[] links = initialLinks ?? GetStreetLinks(point.WithNoZLevel);
				initialLinks = null;

				foreach (StreetLink link in links)
				{
					if (!link.FirstPoint.Equals(point) && !link.LastPoint.Equals(point))
						continue;

					// Packs the link's offset into the high 32 bits and its number into the low
					// bits, so each link is followed at most once per trace.
					ulong key = ((ulong)link.linkid.offset << 32) + link.linkno;
					if (visitedLinks.Contains(key))
						continue;
					visitedLinks.Add(key);

					if (link.linkid.offset == excludedId)
						continue;

					ManeuverLink maneuver = FollowLink(link, flags, state);
					if (maneuver == null)
						continue;

					// Away from the origin, a link must leave at the Z level of the point it was
					// reached at, so crossings on different levels are not followed.
					if (!point.Equals(origin) && maneuver.FromPoint.ZLevel != point.ZLevel)
						continue;

					// Skips a link when exactly two short-segment points equal the current point
					// or the link's far end, as with a link joining two of its own vertices.
					if (ArrayUtils.Count<LatLon>(shortPoints, p => p.Equals(point) || p.Equals(maneuver.SnapPoint)) == 2)
						continue;

					// The first usable link is kept as the reference for the turn angle at the
					// origin.
					if (firstLink == null)
						firstLink = link;

					// Far ends off the long segment are queued for further tracing; ends on it
					// yield a start and end pair, and the walk keeps collecting pairs.
					if (!boundary.Contains(maneuver.ToPoint))
					{
						EnqueueOnce(new SearchState(maneuver.ToPoint, maneuver.Direction, state.Depth + 1), queue, seen);
						continue;
					}

					int longIndex = ArrayUtils.FindIndex<LatLon>(longPoints, p => p.Equals(maneuver.SnapPoint));
					double linkTurn = TurnAngle(longPoints, longIndex, link);
					double originTurn = TurnAngle(shortPoints, index, firstLink);
					// The sharper of the two turns, where the link meets the long segment or where
					// the first link left the short one, decides which point is the entry.
					bool sharper = linkTurn > originTurn;

					bool rampLike = IsRamp(link, state.Depth) && (flags & SearchFlags.Secondary) != 0;
					bool forward = maneuver.Direction == TravelDirection.Forward;

					LatLon entry = sharper ? maneuver.SnapPoint : origin;
					// Non-ramp traces give connector kinds; ramp traces give on-ramp kinds when
					// forward equals sharper and off-ramp kinds otherwise.
					SearchModeKind entryKind = !rampLike
							? SearchModeKind.ConnectorStart
							: (forward == sharper ? SearchModeKind.RampOnStart : SearchModeKind.RampOffStart);
					results.Add(new GeocodeResult(entry, entryKind));

					LatLon exit = sharper ? origin : maneuver.SnapPoint;
					SearchModeKind exitKind = !rampLike
							? SearchModeKind.ConnectorEnd
							: (forward == sharper ? SearchModeKind.RampOnEnd : SearchModeKind.RampOffEnd);
					results.Add(new GeocodeResult(exit, exitKind));
				}
			}

			return results.Count > 0;
		}

		ManeuverLink FollowLink(StreetLink link, SearchFlags flags, SearchState state)
		{
			bool primary = link.Flags.INTERINTER && (flags & SearchFlags.Primary) != 0;
			bool secondary = IsRamp(link, state.Depth) && (flags & SearchFlags.Secondary) != 0;
			if (!primary && !secondary)
				return null;

			ManeuverLink maneuver;
			// Orientation is judged ignoring Z level; a link not starting at the state's point is
			// taken as entered from its last point, with its direction reversed.
			if (link.FirstPoint.WithNoZLevel.Equals(state.Point.WithNoZLevel))
			{
				maneuver = new ManeuverLink
				{
					FromPoint = link.FirstPoint,
					ToPoint = link.LastPoint,
					Direction = ToDirection(link.Flags.DIR_TRAVEL, false)
				};
			}
			else
			{
				maneuver = new ManeuverLink
				{
					FromPoint = link.LastPoint,
					ToPoint = link.FirstPoint,
					Direction = ToDirection(link.Flags.DIR_TRAVEL, true)
				};
			}

			// For example, a state limited to Forward (1) meeting a link allowed only Reverse (2)
			// gives None (0), so the link is dropped; the starting Both (3) lets either through.
			maneuver.Direction = state.Direction & maneuver.Direction;
			if (maneuver.Direction == TravelDirection.None)
				return null;

			maneuver.SnapPoint = maneuver.ToPoint.WithNoZLevel;
			return maneuver;
		}

		bool IsRamp(StreetLink link, int depth)
		{
			if (link.Flags.RAMP)
				return true;
			// Besides flagged ramps, an unnamed one-way link that is not a roundabout counts as a
			// ramp only at depths 0 to 4.
			return link.Flags.DIR_TRAVEL != 'B' && !link.Flags.ROUNDABOUT && link.Names.Length == 0 && depth < 5;
		}

		TravelDirection ToDirection(char travel, bool reversed)
		{
			// 'F' gives Forward unless reversed; any other code gives Reverse, which flips to
			// Forward when reversed.
			if (travel == 'B')
				return TravelDirection.Both;
			if ((travel == 'F') != reversed)
				return TravelDirection.Forward;
			return TravelDirection.Reverse;
		}

		static StreetLink[] GetStreetLinks(LatLon point)
		{
			// When the current thread's repository is not a LocalRepository, an empty array is
			// returned, so tracing finds nothing.
			LocalRepository repository = Repository.CurrentThreadRepository as LocalRepository;
			if (repository == null)
				return new StreetLink[0];
			return repository.GetStreetLinks(point);
		}

		static Street[] GetStreets(LatLon point)
		{
			LocalRepository repository = Repository.CurrentThreadRepository as LocalRepository;
			if (repository == null)
				return new Street[0];
			return repository.GetStreets(point);
		}

		double TurnAngle(LatLon[] points, int index, StreetLink link)
		{
			LatLon vertex = points[index];
			// At index 0 the second point stands in for the previous one; the outgoing leg uses
			// the link point next to the vertex.
			LatLon previous = points[index > 0 ? index - 1 : 1];
			LatLon next = link.FirstPoint.Equals(vertex)
					? link.Points[1]
					: link.Points[link.Points.Length - 2];
			return AngleBetween(vertex, previous, next);
		}

		double AngleBetween(LatLon vertex, LatLon first, LatLon second)
		{
			double firstLon = first.Lon - vertex.Lon;
			double firstLat = first.Lat - vertex.Lat;
			double secondLon = second.Lon - vertex.Lon;
			double secondLat = second.Lat - vertex.Lat;
			// Bearings come from atan2 on raw degree differences, longitude over latitude, with no
			// projection.
			double difference = Math.Atan2(firstLon, firstLat) - Math.Atan2(secondLon, secondLat);
			// Adding 2π keeps the value positive before the remainder, and the fold into [0, π/2]
			// treats going straight and reversing alike. Bearings 0 and π/2 give (−π/2 + 2π) % π =
			// π/2, so the result is π/2; bearings 0 and π give 0.
			double folded = (difference + 2 * Math.PI) % Math.PI;
			return Math.Min(folded, Math.PI - folded);
		}

		void EnqueueOnce<T>(T item, Queue<T> queue, Set<T> seen)
		{
			if (seen.Contains(item))
				return;
			queue.Enqueue(item);
			seen.Add(item);
		}

		/// <summary>
		/// Marks the node dirty once the child searcher can no longer afford the given cost
		/// </summary>
		/// <returns>Whether the search should go on</returns>
		public bool ReportProgress(int cost)
		{
			// Checks the budget, including the child searcher's handicap, only while the node is
			// not yet dirty; a root that has handed down no segments is then marked as having
			// none.
			if (!IsDirty && !ChildSession.CanAfford(cost + ChildSession.HandicapCost))
			{
				IsDirty = true;
				if (isRoot && AddedSegments.Count == 0)
					HasNoCandidates = true;
			}

			if (ForwardReady)
				IsDirty = true;

			// Returns false from the moment HasNoCandidates is set; nothing here clears it.
			return !HasNoCandidates;
		}

		#endregion
		#region Properties

		/// <summary>Returns true if enough segments were found forwards</summary>
		public bool ForwardReady
		{
			get
			{
				// Counts every stored segment on this side, including ones that did not connect.
				return ForwardSegments.Count >= segmentLimit;
			}
		}

		/// <summary>Returns true if enough segments were found backwards</summary>
		public bool BackwardReady
		{
			get
			{
				return BackwardSegments.Count >= segmentLimit;
			}
		}

		#endregion
		#region Nested types

		/// <summary>
		/// One reached segment in an R-tree: its id, its point list, its street type and ramp flag
		/// decoded from flags, padded bounds, and full geometry loaded on first use and then
		/// cached.
		/// </summary>
		public class IndexedSegment : IRTreeItem
		{
			public uint SegmentId;
			public LatLon[] Points;
			public StreetType StreetType;
			public bool IsRamp;
			public bool StartsOnEdge;

			readonly RTreeRect bounds;
			LatLon[] geometry;
			readonly Func<LatLon[]> geometryLoader;

			public IndexedSegment(uint segmentId, LatLon[] points, int flags, bool startsOnEdge, Func<LatLon[]> geometryLoader)
			{
				this.SegmentId = segmentId;
				this.Points = points;
				this.geometryLoader = geometryLoader;
				this.StreetType = Street.StreetTypeFromFlags(flags);
				this.IsRamp = Street.IsRampFromFlags(flags);
				this.StartsOnEdge = startsOnEdge;

				BoundingBox box = new BoundingBox(points);
				// The padding makes the opposite-side query also return segments that pass within
				// 400 m without overlapping.
				box.InflateByDistance(BoundsPadding);
				this.bounds = new RTreeRect(box);
			}

			public RTreeRect BoundingBox
			{
				get
				{
					return bounds;
				}
			}

			/// <summary>The full geometry, loaded on first use</summary>
			public LatLon[] Geometry
			{
				get
				{
					if (geometry == null)
						geometry = geometryLoader();
					return geometry;
				}
			}

			public bool IsMajorRoad
			{
				get
				{
					// Street types with an enum value of 4 or lower count as major roads.
					return (int)StreetType <= 4;
				}
			}
		}

		/// <summary>
		/// One step along a link: the entry point, the far point, the far point without Z level for
		/// matching, and the allowed direction.
		/// </summary>
		class ManeuverLink
		{
			public LatLon FromPoint;
			public LatLon ToPoint;
			public LatLon SnapPoint;
			public TravelDirection Direction;
		}

		/// <summary>
		/// A point reached while tracing links, with the direction still allowed and the number of
		/// links followed to get there.
		/// </summary>
		class SearchState
		{
			public LatLon Point;
			public TravelDirection Direction;
			public int Depth;

			public SearchState(LatLon point, TravelDirection direction, int depth)
			{
				this.Point = point;
				this.Direction = direction;
				this.Depth = depth;
			}
		}

		/// <summary>
		/// Both is the union of Forward and Reverse, so directions can be intersected with &amp;.
		/// </summary>
		[Flags]
		enum TravelDirection
		{
			None = 0,
			Forward = 1,
			Reverse = 2,
			Both = 3,
		}

		[Flags]
		enum SearchFlags
		{
			None = 0,
			Primary = 1,
			Secondary = 2,
		}

		#endregion
	}
}
