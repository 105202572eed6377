/*
 * Builds the screen outline of a turn arrow for a route movement. The cursor classes walk the
 * movement's nodes point by point, and the renderer turns that walk into polygons and placed
 * rectangles on the map. NodeCursor steps forward and backward through node points, skipping a
 * node's last outbound point in favour of the neighbouring node's location. Each CursorSegment it
 * creates is cached on both end cursors and measures its length in metres lazily.
 * MovementOutlineRenderer converts its pixel sizes to metres and finds the movement's last cursor
 * at construction, and runs Calculate only from GetPolygons. Calculate places the arrow head at or
 * past the movement end, then walks backwards laying tail wings, spending its nudge distances as
 * it goes.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NativeInterop
{
	/// <summary>
	/// Marks one point of a movement node: index 0 is the node's own location and higher indexes
	/// read OutboundPoints. Neighbouring cursors are created on demand and linked both ways through
	/// shared segments, so stepping back and then forward again returns the same cursor object
	/// rather than a fresh one.
	/// </summary>
	internal class NodeCursor
	{
		/// <summary>
		/// Cached segment returned by PreviousSegment; null with the flag set
		/// means there is no earlier point.
		/// </summary>
		CursorSegment CachedPreviousSegment;

		public MovementNode Node;
		public int OutboundIndex;

		CursorSegment CachedNextSegment;
		
		public NodeCursor(MovementNode node, int index)
		{
			Node = node;
			this.OutboundIndex = index;
		}
		
		/// <summary>
		/// Index 0 yields Node.Location, not OutboundPoints[0]; any other index reads
		/// OutboundPoints directly and is not range-checked here.
		/// </summary>
		public LatLon Position
		{
			get
			{
				if (OutboundIndex == 0)
				{
					return Node.Location;
				}
				else
				{
					return Node.OutboundPoints[OutboundIndex];
				}
			}
		}

		/// <summary>
		/// Computed once and cached, even when the result is null; the setter lets the neighbouring
		/// cursor install the shared segment so neither side builds it again.
		/// </summary>
		public CursorSegment PreviousSegment
		{
			get
			{
				if (!PreviousSegmentCalculated)
				{
					NodeCursor previous = null;
					
					// See previous point in same array
					if (OutboundIndex > 0)
					{
						previous = new NodeCursor(Node, OutboundIndex - 1);
					}
					// Get previous from inbound
					else if (Node.Prev != null)
					{
						// only return inbound node if not spur,
						// ie. next location is not the same as current loc
						
						if (Node.Prev.OutboundPoints.Length > 2)
						{
							// Length - 2 skips the previous node's last outbound point, mirroring
							// NextSegment, which hands over to the next node's location instead of
							// visiting that point. Example: with 4 points the step back lands on
							// index 2.
							previous = new NodeCursor(Node.Prev,
							                       Node.Prev.OutboundPoints.Length - 2);
						}
						else if (Node.Prev.OutboundPoints.Length == 2
						         && !Node.Prev.OutboundPoints[0].EqualsNoZ(Node.Prev.OutboundPoints[1])
						        )
						{
							// spur check
							previous = new NodeCursor(Node.Prev, 0);
						}
					}
					
					// Making the same segment the earlier cursor's NextSegment means its forward
					// step leads back to this exact cursor.
					if (previous != null)
					{
						previous.NextSegment =
							CachedPreviousSegment =
							new CursorSegment(previous, this);
					}
					PreviousSegmentCalculated = true;
				}
				
				return CachedPreviousSegment;
			}
			set
			{
				CachedPreviousSegment = value;
				PreviousSegmentCalculated = true;
			}
		}
		
		/// <summary>
		/// Returns null whenever Node.Next is null, even if this node still has later outbound
		/// points.
		/// </summary>
		public CursorSegment NextSegment
		{
			get
			{
				if (!NextSegmentCalculated)
				{
					NodeCursor next = null;
					
					if (Node.Next != null)
					{
						// see next point on same node
						if ((OutboundIndex + 2) < Node.OutboundPoints.Length)
						{
							// Index + 2 < Length stops one short of the last outbound point.
							// Example: with 4 points, indexes 0 and 1 step within the node, and
							// index 2 hands over to the next node's cursor at index 0.
							next = new NodeCursor(Node, OutboundIndex + 1);
						}
						// only return it if its not the same location as last point of this node,
						// ie. spur
						else if (Node.OutboundPoints.Length > 2
						         || (Node.OutboundPoints.Length == 2
						             && !Node.OutboundPoints[0].EqualsNoZ(Node.OutboundPoints[1])
						            )
						        )
						{
							next = new NodeCursor(Node.Next, 0);
						}
					}
					
					if (next != null)
					{
						// Installing the segment as next.PreviousSegment means a later backward
						// step from next returns this cursor instead of building a new one.
						next.PreviousSegment = CachedNextSegment = new CursorSegment(this, next);
					}
					
					NextSegmentCalculated = true;
				}
				
				return CachedNextSegment;
			}
			set
			{
				CachedNextSegment = value;
				NextSegmentCalculated = true;
			}
		}		

		/// <summary>
		/// Separate flags are needed because a cached null segment is a valid result meaning no
		/// neighbour.
		/// </summary>
		bool PreviousSegmentCalculated, NextSegmentCalculated;
	}
	
	/// <summary>
	/// Directed step between two cursors; From is the earlier point in travel order.
	/// </summary>
	internal class CursorSegment
	{
		public NodeCursor From, To;
		
		public CursorSegment(NodeCursor start, NodeCursor end)
		{
			From = start;
			To = end;
			
			m_Distance = -1;
		}
		
		/// <summary>
		/// Measured once in metres on first read; -1 marks the length as not yet measured, and a
		/// zero-length segment caches 0 like any other value.
		/// </summary>
		public double	Length
		{
			get
			{
				if (m_Distance < 0)
				{
					m_Distance = From.Position.DistanceTo(To.Position, DistanceUnit.METERS);
				}
				return m_Distance;
			}
		}
		
		private double m_Distance;
	}

	/// <summary>
	/// Turns one Movement into turn-arrow geometry: polygons in map pixel coordinates collected in
	/// m_Polygons, plus rectangles handed to RenderContext.Place.
	/// </summary>
	internal class MovementOutlineRenderer
	{
		/// <summary>
		/// All size arguments arrive in pixels and are multiplied by dpiRatio first. arrowWidth
		/// sets the head width; arrowHeadWidth only sets the vertical 2.5D offset.
		/// </summary>
		public MovementOutlineRenderer(Movement movement, RenderContext context, double nudgeForwards,
		                       double nudgeOutwards, double arrowWidth, double arrowHeadWidth, double dpiRatio)
		{
			nudgeForwards *= dpiRatio;
			nudgeOutwards *= dpiRatio;
			arrowWidth *= dpiRatio;
			arrowHeadWidth *= dpiRatio;
						
			
			this.m_Movement = movement;
			this.m_Context = context;
			
			LatLon h, w;
			
			// Samples two points across the middle row of the map, so metresPerPixel is the ground
			// width of the view divided by its pixel width.
			h = context.Map.XYtoLatLon(0, context.Map.Size.Height / 2);
			w = context.Map.XYtoLatLon(context.Map.Size.Width - 1, context.Map.Size.Height / 2);
			
			// Example: a 1000 px wide map spanning 2000 m gives 2 m per pixel, so an arrowWidth of
			// 4 px becomes 8 m.
			double metresPerPixel = h.DistanceTo(w, DistanceUnit.METERS) / context.Map.Size.Width;
			
			// Holds metres, not pixels. The derived distances below scale it: with 8 m they are 12
			// m, 40 m and 20 m.
			this.m_ArrowHeadPixelWidth = metresPerPixel * arrowWidth;

			this.m_OneBackPixelDistance = this.m_ArrowHeadPixelWidth * 1.5;
			this.m_TwoBackPixelDistance = this.m_ArrowHeadPixelWidth * 5.0;
			this.m_OneBackPixelDistanceBigWing = this.m_ArrowHeadPixelWidth * 2.5;
			
			// Both nudges become metres as well; Calculate later spends them as budgets,
			// subtracting the distance it walks.
			this.m_NudgeForwardDistance = metresPerPixel * nudgeForwards;
			this.m_NudgeOutDistance = metresPerPixel * nudgeOutwards;
			// In 2.5D perspective the offset is the DPI-scaled arrowHeadWidth truncated to whole
			// pixels, e.g. 6 × 1.5 gives 9; otherwise there is no shift.
			this.m_Offset = context.Map.Perspective == MapPerspective.TwoPointFiveD
				? (int)(arrowHeadWidth)
				: 0;


			m_Polygons = new List<Point[]>();
			
			// Init must run after m_Movement is set, since it walks from the movement's first
			// node.
			Init();
		}
		
		/// <summary>
		/// Lifts a point by m_Offset pixels; only the rectangle corners passed to Place go through
		/// it, and the polygons stay unshifted.
		/// </summary>
		public Point ApplyPerspective(Point pt)
		{
			return new Point(pt.X, pt.Y - m_Offset);
		}

		/// <summary>
		/// Returns null when neither end of the movement lies within the map view. Otherwise it
		/// runs Calculate, which appends to m_Polygons and reduces the nudge fields before the list
		/// is returned.
		/// </summary>
		public List<Point[]> GetPolygons()
		{
			if (m_Context.Map.Contains(m_Start.Position)
			    || m_Context.Map.Contains(m_End.Position)
			   )
			{
				Calculate();
			}
			else
			{
				return null;
			}
			
			return m_Polygons;
		}

		/// <summary>
		/// Finds the head reference point beyond the movement end and walks back until there is
		/// room for the head. After placing the head, it walks further back laying tail wings until
		/// the nudge-forward budget runs out or the points end.
		/// </summary>
		void Calculate()
		{
            NodeCursor viewStart = null;
			LatLon headRefLocation; // refers to the start of the arrow head
            
            // A roundabout movement whose start and end lie within two head widths keeps the head
            // exactly at the end point, with no forward nudge.
            if ((m_Movement.MovementType & MovementType.Roundabout) != 0  
			    && m_Start.Position.DistanceTo(m_End.Position, DistanceUnit.METERS) < (2 * m_ArrowHeadPixelWidth)
			   )
			{
				headRefLocation = m_End.Position;
				viewStart = m_End;
			}
			else
			{
				viewStart = m_End;
				
				// Go forwards enough times to get the nudge distance of road
				while ((viewStart.NextSegment != null) && (viewStart.NextSegment.Length < m_NudgeOutDistance))
				{
					// Each whole segment shorter than the remaining distance is consumed. Example:
					// a nudge-out of 30 m over segments of 10, 15 and 40 m leaves 5 m on the 40 m
					// segment.
					m_NudgeOutDistance -= viewStart.NextSegment.Length;
					viewStart = viewStart.NextSegment.To;
				}
				
				// if we are at the last point
				if (viewStart.NextSegment == null)
				{
					headRefLocation = viewStart.Position;
				}
				else if (viewStart.NextSegment.Length > 1.0)
				{
					// Continuing the example, the head reference sits 5 / 40 = 0.125 of the way
					// along that segment.
					headRefLocation = MathUtil.Interpolate(viewStart.Position,
					                                       viewStart.NextSegment.To.Position,
					                                       m_NudgeOutDistance / viewStart.NextSegment.Length);
				}
				else
				{
					// Segments of 1 m or less are not interpolated, so a near-zero length is never
					// used as a divisor.
					headRefLocation = viewStart.Position;
				}
			}
			
			const double HEadDistance = 2.0;
			const double TailDistance = 2.0;
			
			// Set once the backward walk steps off the movement's first cursor; only then are the
			// nudge-forward budget and its early stops applied.
			bool passedMovementStart = false;
			
			// Straight-line distance, not distance along the road, decides when there is room for
			// the head.
			double headAccumulatedDistance = viewStart.Position.DistanceTo(headRefLocation, DistanceUnit.METERS);
		
			// Walks back until the head reference is at least two head widths away, e.g. 16 m for
			// an 8 m width.
			while (   (headAccumulatedDistance < (HEadDistance * m_ArrowHeadPixelWidth))
			       && (viewStart.PreviousSegment != null)
			      )
			{
				// The check runs before stepping, so the flag is set only when the walk moves back
				// past the start cursor, not when it merely reaches it.
				if (ReferenceEquals(viewStart.Node, m_Start.Node)
				    && viewStart.OutboundIndex == m_Start.OutboundIndex)
				{
					passedMovementStart = true;
				}
				
				viewStart = viewStart.PreviousSegment.From;

				headAccumulatedDistance = viewStart.Position.DistanceTo(headRefLocation, DistanceUnit.METERS);
			}
			
			if (headAccumulatedDistance < (HEadDistance * m_ArrowHeadPixelWidth))
			{
				// don't draw because theres not enough room for the arrow
				// the case we're under is for short ([two point)] exits
				return;
			}

			LatLon nodeCenter;
			
			// A gap of at least one width plus the two-back distance (48 m in the running example)
			// fits a full-size head between viewStart and the reference.
			if (headAccumulatedDistance >= (m_ArrowHeadPixelWidth + m_TwoBackPixelDistance))
			{
				// wedge head will be straight front, not offset

				if (passedMovementStart)
				{
					if (headAccumulatedDistance >= m_NudgeForwardDistance)
					{
						// Only the last nudgeForward metres before the head are used. Example: a
						// 30 m budget over a 60 m gap gives a ratio of 0.5, measured from
						// headRefLocation toward viewStart.
						double pos = m_NudgeForwardDistance / headAccumulatedDistance;

						PlaceArrowForPair(MathUtil.Interpolate(headRefLocation, viewStart.Position,
						                                       pos),
						                  headRefLocation);
						
						// no draw for clip, we don't need to keep dropping it back, this is the end of the arrow
						return;
					}
					else
					{
						PlaceArrowForPair(viewStart.Position, headRefLocation);
						// The whole gap is charged to the budget, and the tail continues further
						// back.
						m_NudgeForwardDistance -= headAccumulatedDistance;
					}
				}
				else
				{
					PlaceArrowForPair(viewStart.Position, headRefLocation);
				}
			}
			else
			{
				// Here the gap is shorter than a full head, so the ratio passed to Interpolate
				// exceeds 1: a 20 m gap against 48 m needed gives 2.4.
				double pos = (m_ArrowHeadPixelWidth + m_TwoBackPixelDistance) / headAccumulatedDistance;
				
				PlaceArrowForPair(viewStart.Position,
				                  MathUtil.Interpolate(viewStart.Position,
				                                       headRefLocation,
				                                       pos));
				
				if (passedMovementStart)
				{
					// Once the start is passed, a full head's length is charged to the budget; a
					// budget no larger than that leaves nothing for the tail.
					if (m_NudgeForwardDistance > (m_ArrowHeadPixelWidth + m_TwoBackPixelDistance))
					{
						m_NudgeForwardDistance -= m_ArrowHeadPixelWidth + m_TwoBackPixelDistance;
					}
					else
					{
						return;
					}
				}
			}

			// nodeCenter is the front end of the next tail wing; each wing runs from an earlier
			// point forward to here.
			nodeCenter = viewStart.Position;
			
			// Before the start is passed the budget is not reduced, so the loop ends only when no
			// earlier point exists. A budget already under two widths draws no tail at all.
			while (m_NudgeForwardDistance >= (TailDistance * m_ArrowHeadPixelWidth))
			{
				if (viewStart.PreviousSegment == null)
				{
					return;
				}
				
				if (ReferenceEquals(viewStart.Node, m_Start.Node)
				    && (viewStart.OutboundIndex == m_Start.OutboundIndex))
				{
					passedMovementStart = true;
				}
				
				viewStart = viewStart.PreviousSegment.From;

				double dist = viewStart.Position.DistanceTo(nodeCenter, DistanceUnit.METERS);

				// Next node start is still too small, go forwards
				if (dist < (TailDistance * m_ArrowHeadPixelWidth))
				{
					// nodeCenter stays put, so short steps accumulate until a point is at least
					// two widths away.
					continue;
				}

				if (passedMovementStart)
				{
					if (dist >= m_NudgeForwardDistance)
					{
						// Cuts the last wing at the remaining budget, measured from nodeCenter
						// toward the earlier point, then stops.
						double pos = m_NudgeForwardDistance / dist;

						WingForPair(MathUtil.Interpolate(nodeCenter, viewStart.Position,
						                                 pos),
						            nodeCenter);
						return;
					}
					else
					{
						WingForPair(viewStart.Position, nodeCenter);
						// The full wing length comes off the budget.
						m_NudgeForwardDistance -= dist;
					}
				}
				else
				{
					WingForPair(viewStart.Position, nodeCenter);
				}
				
				// The next wing ends where this one started.
				nodeCenter = viewStart.Position;
			}
		}

		/// <summary>
		/// Converts a heading in radians plus an offset in degrees into the screen point lying
		/// distance metres from refLocation on that bearing; offsets of ±90 give the two sides of
		/// the line.
		/// </summary>
		Point CalculateLocation(LatLon refLocation, double angleRad,
		                        double angleShiftDegrees, double distance)
		{
			double angleDegrees = MathUtil.ToDegrees(angleRad);
			
			// The angle to be drawn at
			double angle = angleDegrees + angleShiftDegrees;
			
			LatLon wingLeft = MathUtil.MoveAhead(refLocation, angle, distance, DistanceUnit.METERS);
			
			return GetPoint(wingLeft);
		}
		
		/// <summary>
		/// Projects a map coordinate to integer screen pixels through the map.
		/// </summary>
		Point GetPoint(LatLon loc)
		{
			int x, y;
			
			m_Context.Map.LatLontoXY(out x, out y, loc);
			
			return new Point(x, y);
		}


        private void AddPolygon(params Point[] pts)
		{
			m_Polygons.Add(pts);
		}
		
		/// <summary>
		/// Builds the head and shaft of the arrow, running from exitLoc to the tip at stopLoc. They
		/// are added as two five-point polygons that share the two shaft corners, and a rectangle
		/// is placed for each.
		/// </summary>
		void PlaceArrowForPair(LatLon exitLoc, LatLon stopLoc)
		{
            double arrowHeadRad = MathUtil.ToRadians(MathUtil.GetHeading(exitLoc, stopLoc));
            double distExitTip = exitLoc.DistanceTo(stopLoc, DistanceUnit.METERS);

			Point pt = GetPoint(stopLoc); // the tip of the wedge, at end
			
			// Ratios over distExitTip turn fixed metre offsets into fractions measured back from
			// the tip. With back distances of 12 m and 40 m over a 100 m pair, the ratios are 0.28
			// for centeredOn and 0.4 for retValLoc.
			LatLon centeredOn = MathUtil.Interpolate(stopLoc, exitLoc,
			                                         (m_TwoBackPixelDistance-m_OneBackPixelDistance) / distExitTip);

			Point refPt = GetPoint(centeredOn);

            // Shaft sides sit one width either side of the centre line at centeredOn; the head's
            // back corners below use 2.5 widths, so the head is wider than the shaft.
            LatLon refWingLeft = MathUtil.MoveAhead(centeredOn, MathUtil.ToDegrees(arrowHeadRad) - 90,
                                                    m_ArrowHeadPixelWidth, DistanceUnit.METERS);
            LatLon refWingRight = MathUtil.MoveAhead(centeredOn, MathUtil.ToDegrees(arrowHeadRad) + 90,
                                                     m_ArrowHeadPixelWidth, DistanceUnit.METERS);

			LatLon retValLoc = MathUtil.Interpolate(stopLoc, exitLoc, (m_TwoBackPixelDistance/distExitTip));

			Point retVal = GetPoint(retValLoc);

            LatLon bigBackLeft = MathUtil.MoveAhead(retValLoc, MathUtil.ToDegrees(arrowHeadRad) - 90,
                                                    m_OneBackPixelDistanceBigWing,
                                                    DistanceUnit.METERS);
			Point bigBackLeftPt = GetPoint(bigBackLeft);

            LatLon bigBackRight = MathUtil.MoveAhead(retValLoc, MathUtil.ToDegrees(arrowHeadRad) + 90,
                                                     m_OneBackPixelDistanceBigWing,
                                                     DistanceUnit.METERS);
			Point bigBackRightPt = GetPoint(bigBackRight);

			// the base point wings don't go back as far as the end wings, add their angle
            LatLon backWingLeft = MathUtil.MoveAhead(exitLoc, MathUtil.ToDegrees(arrowHeadRad) - 90,
                                                     m_ArrowHeadPixelWidth,
                                                     DistanceUnit.METERS);
			Point baseLeft = GetPoint(backWingLeft);

            LatLon backWingRight = MathUtil.MoveAhead(exitLoc, MathUtil.ToDegrees(arrowHeadRad) + 90,
                                                      m_ArrowHeadPixelWidth,
                                                      DistanceUnit.METERS);
			Point baseRight = GetPoint(backWingRight);

			
			Point exitPoint = GetPoint(exitLoc);
			
			double shaftRatio;
			double wedgeRatio;
			
			// Only shaftRatio is used: interpolating along the left shaft edge by it gives the
			// corner shared by the head and shaft polygons, and wedgeRatio is discarded.
			MathUtil.GetLineRatios(backWingLeft, refWingLeft, centeredOn, bigBackLeft,
			                       out shaftRatio, out wedgeRatio);

			// big wedge
			LatLon leftOutRight = MathUtil.Interpolate(backWingLeft, refWingLeft, shaftRatio);
			Point leftOutRightPt = GetPoint(leftOutRight);
			
			MathUtil.GetLineRatios(backWingRight, refWingRight, centeredOn, bigBackRight,
			                       out shaftRatio, out wedgeRatio);

			LatLon rightOutRight = MathUtil.Interpolate(backWingRight, refWingRight, shaftRatio);
			Point rightOutRightPt = GetPoint(rightOutRight);

            // The head polygon runs left corner, left back wing, tip, right back wing, right
            // corner; the shaft polygon runs from the exit sides through the same corners and
            // refPt.
            AddPolygon(new Point[] { leftOutRightPt, bigBackLeftPt, pt, bigBackRightPt, rightOutRightPt });
			AddPolygon(new Point[] { baseLeft, leftOutRightPt, refPt, rightOutRightPt, baseRight });

            // wedge tail
            double angle = MathUtil.GetLineBearing(exitPoint, pt);
            // Both rectangles share the exit-to-tip screen bearing. Each width is its pixel extent
            // along the arrow and each length its span across it, anchored at the left corner
            // lifted by ApplyPerspective.
            int width = (int)MathUtil.GetDistance(exitPoint, pt);
            int length = (int)MathUtil.GetDistance(baseLeft, baseRight);
            m_Context.Place(new System.Drawing.Rectangle(ApplyPerspective(baseLeft),
                                                         new System.Drawing.Size(width, length)),
                            0, angle);

            // wedge head
            width = (int)MathUtil.GetDistance(retVal, pt);
            length = (int)MathUtil.GetDistance(bigBackLeftPt, bigBackRightPt);
            m_Context.Place(new System.Drawing.Rectangle(ApplyPerspective(bigBackLeftPt),
                                                         new System.Drawing.Size(width, length)),
                            0, angle);
		}

        /// <summary>
        /// Builds one tail segment as a seven-point polygon: the two sides at stationLoc, then five
        /// points on a half-circle around nudgeLoc facing away from stationLoc.
        /// </summary>
        void WingForPair(LatLon stationLoc, LatLon nudgeLoc)
        {
            // Wing Left
            int arcPointCount = 5;
            int count = arcPointCount + 2;
            System.Drawing.Point[] pointCollection = new System.Drawing.Point[count];

            double stationNudgeHeading = MathUtil.ToRadians(MathUtil.GetHeading(stationLoc, nudgeLoc));

            pointCollection[0] = CalculateLocation(stationLoc, stationNudgeHeading, -90, m_ArrowHeadPixelWidth);
            pointCollection[pointCollection.Length - 1] = CalculateLocation(stationLoc, stationNudgeHeading, 90, m_ArrowHeadPixelWidth);

            for (int i = 0; i < arcPointCount; i++)
            {
                // Spreads the arc evenly from -90° to +90°: with 5 arc points the angles are -90, -45,
                // 0, 45, 90.
                double pointAngle = (180 * ((double)i / ((double)arcPointCount - 1))) - 90;
                pointCollection[i + 1] = CalculateLocation(nudgeLoc, stationNudgeHeading, pointAngle, m_ArrowHeadPixelWidth);
            }

            AddPolygon(pointCollection);

            // Points 0 and 1 are the left sides at stationLoc and at nudgeLoc, so this bearing
            // runs parallel to the wing.
            double angle = MathUtil.GetLineBearing(pointCollection[0], pointCollection[1]);
            // Index (5 + 1) / 2 = 3 is the arc's 0° point, the far tip of the cap, so distance
            // covers the full wing length; length spans the two station sides, two widths across.
            int distance = (int)MathUtil.GetDistance(GetPoint(stationLoc), pointCollection[(arcPointCount + 1) / 2]);
            int length = (int)MathUtil.GetDistance(pointCollection[0], pointCollection[pointCollection.Length - 1]);


            m_Context.Place(new System.Drawing.Rectangle(ApplyPerspective(pointCollection[0]),
                                                         new System.Drawing.Size(distance, length)),
                            0, angle);
        }


        Movement m_Movement;
		RenderContext m_Context;

        /// <summary>
        /// All four hold metres derived from m_ArrowHeadPixelWidth in the constructor.
        /// </summary>
        double m_OneBackPixelDistanceBigWing, m_OneBackPixelDistance, m_TwoBackPixelDistance, m_ArrowHeadPixelWidth;
        /// <summary>
        /// Budgets in metres that Calculate reduces as it walks, so their values change after a
        /// call.
        /// </summary>
        double m_NudgeForwardDistance, m_NudgeOutDistance;

        /// <summary>
        /// m_Start is the cursor at the first node's location; Init advances m_End to the cursor at
        /// the last node's location.
        /// </summary>
        NodeCursor m_Start, m_End;

        // Offset to draw in 2.5d
        int m_Offset;

        List<Point[]> m_Polygons;
		
		/// <summary>
		/// Starts both cursors at the first node and steps m_End forward until it reaches the last
		/// node, which must be reachable through NextSegment. The segments built here stay cached
		/// for Calculate's backward walk.
		/// </summary>
		void Init()
		{
			m_Start = m_End = new NodeCursor(m_Movement.FirstNode, 0);
			
			while (!ReferenceEquals(m_End.Node, m_Movement.LastNode))
			{
				m_End = m_End.NextSegment.To;
			}
		}
	}
}
