/*
 * Builds a Directions object from an ordered coordinate array and a sequence of caller-declared
 * movements and notes. Each AddMovement or AddNote call checks its indices against Points and
 * reverse-geocodes its start point. A departure then seeds the first intersection, and any other
 * movement goes to CreateNewInterPoint, which chains DirectionLinks between imaginary
 * intersections over the points since the previous movement. Movement events are emitted one step
 * late: the movement held in mInter, mInfo, mMoveType and mNoteType becomes an event when the next
 * movement is added, and GenerateDirections emits the final one and accumulates link times. Calls
 * must start with a departure, use non-decreasing indices and end with an arrival before
 * GenerateDirections is called.
 */
namespace Zennetia.SyraLor.Routing
{
	using Zennetia.SyraLor.Exceptions;
	using Zennetia.SyraLor.Geocoding;
	using NativeInterop;
	using System;
	using System.Collections.Generic;
	
	
	/// <summary>
	/// A factory class for creating turn-by-turn directions objects through the SyraLor core.
	/// </summary>
	/// <remarks>
	/// Movements are added in order through AddMovement() and AddNote(). The first movement added must be a
	/// departure and the last one an arrival before GenerateDirections() is called.
	/// </remarks>
	public class DirectionsFactory
	{
		/// <summary>
		/// The result under construction: every link, intersection description and event is added
		/// to it, and GenerateDirections returns this same instance.
		/// </summary>
		private Directions mDirs = new Directions();
        /// <summary>
        /// Routing session given to every imaginary intersection and appearance that
        /// ConstructImaginaryIntersection builds.
        /// </summary>
        private IRoutingSession mRouting = new NativeRouting();
		
		/// <summary>
		/// mInter is the pending intersection whose movement event has not yet been emitted, and
		/// mLastInter is the one before it; the ramp events read mLastInter.outbound. mInter stays
		/// null until a departure is added.
		/// </summary>
		private IntersectionDescription mLastInter, mInter;
		/// <summary>
		/// mLastIndex is the point index where the pending movement began. mCurIndex is the end
		/// index of the last accepted movement, or -1 before any, and later movements may not start
		/// before it.
		/// </summary>
		private int mLastIndex = 0, mCurIndex = -1;
        /// <summary>
        /// mME is the latest event built by CreateMovement and mLastME the one before, linked
        /// through prev; a departure seeds mLastME with a DepartEvent.
        /// </summary>
        private DrivingEvent mLastME, mME;
		/// <summary>
		/// Info, type and optional note of the pending movement, captured when it was added and
		/// consumed when CreateMovement is next called for mInter.
		/// </summary>
		private MovementInfo mInfo;
		private MovementType mMoveType;
		private NoteType? mNoteType;
        /// <summary>
        /// Appearance of the departure point, built in CreateFirstInter.
        /// </summary>
        private IntersectionAppearance mCurPt;
        /// <summary>
        /// End index of the last forward leading-road segment chosen in GetLeadingRoadPoints; the
        /// backward pass and the inner-link segment start from it.
        /// </summary>
        private int mSIPtNdx;
		private LatLon[] mPoints;
		
		/// <summary>
		/// DirectionsFactory Constructor
		/// </summary>
		/// <param name="pts">A representative array of geographically ordered collections of coordinates.</param>
		/// <remarks>
		/// The DirectionsFactory requires an array of length &gt;= 2.
		/// </remarks>
		public DirectionsFactory(LatLon[] pts)
		{
			// At least two points are needed so that a departure and an arrival can have a segment
			// between them.
			if (pts.Length > 1)
			{
				Points = pts;
			}
			else
			{
				throw new DirectionsFactoryPointsException("DirectionsFactory requires at least 2 points");
			}
			mCurIndex = -1;
		}
		
		/// <summary>
		/// The setter has no length check, so the two-point rule is enforced only by the
		/// constructor.
		/// </summary>
		internal LatLon[] Points
		{
			get
			{
				return mPoints;
			}
			set
			{
				mPoints = value;
			}
		}
		
		/// <summary>
		/// Adds the movement event.
		/// </summary>
		/// <param name="startIndex">Index to start Address Point.</param>
		/// <param name="endIndex">Index to ending Address Point.</param>
		/// <param name="type">Movement type.</param>
		/// <param name="info">Street and Localization information for the movement.</param>
		public void AddMovement(int startIndex, int endIndex, MovementType type, MovementInfo info)
		{
			// The public overload carries no note type, so the movement adds no note when it is
			// emitted.
			AddMovement(startIndex, endIndex, type, null, info);
		}
		
		/// <summary>
		/// Add a turn-by-turn instruction note to the directions.
		/// </summary>
		/// <param name="noteLocationIndex">Index of the Points array to add the note to - this is also used as the start and end index of the movement event.</param>
		/// <param name="type">Type of note to add.</param>
		/// <param name="info">Display information to use for the note.</param>
		public void AddNote(int noteLocationIndex, NoteType type, MovementInfo info)
		{
			// A note is a zero-length movement at one index with type None, so it passes the same
			// validation, including the departure-first rule and the index order check.
			AddMovement(noteLocationIndex, noteLocationIndex, MovementType.None, type, info);
		}
		
		/// <summary>
		/// The checks run in order (index ranges, departure first, start not after end, no overlap
		/// with the previous movement), then the start point must reverse-geocode. mCurIndex is
		/// advanced only after the builders return.
		/// </summary>
		private void AddMovement(int fromIndex, int toIndex, MovementType movementType, NoteType? noteType, MovementInfo info)
		{
			if (fromIndex < 0 || fromIndex >= Points.Length)
			{
				throw new IndexOutOfRangeException("DirectionsFactory recieved turn-start-index of " + fromIndex + ", out of range of Points[]");
			}
			if (toIndex < 0 || toIndex >= Points.Length)
			{
				throw new IndexOutOfRangeException("DirectionsFactory recieved turn-end-index of " + toIndex + ", out of range of Points[]");
			}
			// mInter is null only before CreateFirstInter has run, so this check forces the first
			// call to carry the Depart flag.
			if (mInter == null && !HasFlags(movementType, MovementType.Depart))
			{
				throw new DirectionsFactoryMovementsException("The first movement added must have a MovementType of MovementType.Depart");
			}
			if (fromIndex > toIndex)
			{
				throw new DirectionsFactoryPointsException("A movement's start index into the points array cannot be greater than the movement's end index.");
			}
			// A movement may start exactly where the previous one ended, but not before it. For
			// example, after a movement spanning 3 to 7, a start of 7 is accepted and a start of 6
			// throws.
			if (fromIndex < mCurIndex)
			{
				throw new DirectionsFactoryPointsException("The current turn cannot lie within the previous turn.");
			}
			
			LatLon curPoint = Points[fromIndex];
			Address curAddress;
			// Only whether an address is found matters here; a null result rejects the movement.
			if (null == (curAddress = GeoCoder.ReverseGeoCode(curPoint)))
			{
				throw new DirectionsFactoryDataException("All added movements must be within a currently loaded Dalradex Connect GBFS file");
			}
            // A default info lets the link and event builders read speed, street and heading
            // fields without null checks.
            if (info == null)
            {
                info = new MovementInfo();
            }
			
			// A Depart flag sends even a later call through CreateFirstInter, which restarts the
			// chain at this index.
			if (HasFlags(movementType, MovementType.Depart))
			{
				CreateFirstInter(fromIndex, movementType, info);
			}
			else
			{
				CreateNewInterPoint(fromIndex, toIndex, movementType, noteType, info);
			}
			
			// Recorded only after the intersections are built, so the next call's overlap check
			// compares against this end index.
			mCurIndex = toIndex;
		}

		/// <summary>
		/// Extends the link chain from the pending intersection to this movement's start point,
		/// emits the pending movement, then builds the description that becomes the new pending
		/// intersection.
		/// </summary>
		private void CreateNewInterPoint(int fromIndex, int toIndex, MovementType movementType, NoteType? noteType, MovementInfo info)
		{
            int lastIndex;
            // Get the real starting point (previous index) because there could be some adjacent intersections, 
            //and add the leading intersection.
			LatLon[] leadingRoadPts = GetLeadingRoadPoints(mLastIndex, fromIndex, true, out lastIndex);
			// Remove Duplicates.
			leadingRoadPts = FilterDuplicateLatLonPts(leadingRoadPts);
			// Create Ourselves A New Intersection
			IntersectionAppearance adjIntStart = ConstructImaginaryIntersection(leadingRoadPts[leadingRoadPts.Length -1],
				mInter.IntersectionAppearance);
			
			// The outbound link and exit heading must be set before CreateMovement, because turn
			// and roundabout events read currentInter.outbound and TargetStreet is taken from its
			// Name.
			mInter.outbound = CreateDirectionLink(mInter.IntersectionAppearance, adjIntStart, leadingRoadPts, mInfo);
			mInter.ExitHeading = (float)mInter.outbound.StartHeading;
			
			mDirs.AddLink(mInter.outbound);

            // Create the movement for the current intersection.
			CreateMovement(mInter, mInfo, mMoveType);
			
			// Get the points leading back from the start of this movement.
			LatLon[] prevMovement = GetLeadingRoadPoints(fromIndex, mLastIndex, false, out lastIndex);
			
			// Remove duplicates.
			prevMovement = FilterDuplicateLatLonPts(prevMovement);
			
			// First Check to See if Previous intersection already created a LatLon link on the intersection. if so, link
			// the last link in the new direction movement to the completed intersection, instead of creating new mock intersection.
			DirectionLink newLink;
			
			// Make a new endpoint containing inbound and outbound links joining the current movement and previous with
			// the same intersection location.
			IntersectionAppearance newDesc;
			IntersectionDescription desc;
			// Three cases follow. If both segments share their first and last points, the existing
			// outbound link is reused. If the forward segment ends where the backward one begins,
			// one link and one pass-through description bridge the gap. Otherwise an inner link
			// from mSIPtNdx to the backward start is added first, giving two links and two
			// pass-through descriptions.
			if (leadingRoadPts[0] == prevMovement[0] &&
                leadingRoadPts[leadingRoadPts.Length - 1] == prevMovement[prevMovement.Length - 1])
			{
				newDesc = mInter.outbound.ToAppearance;
				newLink = mInter.outbound;
            }
            else if (leadingRoadPts[leadingRoadPts.Length -1] == prevMovement[0])
			{
				var tmpDesc = mInter.outbound.ToAppearance;
				newDesc = ConstructImaginaryIntersection(Points[fromIndex], tmpDesc);
				newLink = CreateDirectionLink(tmpDesc, newDesc, prevMovement, mInfo);
                mDirs.AddLink(newLink);
                
    			var dir = CreateIntersectionForLink(mInter, mInter.outbound.ToAppearance, mInter.outbound, newLink);
    			// Index -1 leaves mLastIndex unchanged, but it still shifts mInter, mLastInter and
    			// mLastME and stores this movement's info, type and note as pending.
    			AddIntersectionDescriptionToDirections(-1, dir, info, movementType, noteType);
    			
            }
			else
			{
				var tmpDesc = mInter.outbound.ToAppearance;
				var adjIntEnd = ConstructImaginaryIntersection(prevMovement[0], tmpDesc);
                
                // Covers the points from the forward segment's end (mSIPtNdx) up to the index
                // where the backward segment was trimmed.
                var innerPointLinks = GetCurrentInnerIntersectionsLinkPoints(mSIPtNdx, lastIndex);
                // remove duplicates again.
                innerPointLinks = FilterDuplicateLatLonPts(innerPointLinks);
                
				var innerIDLink = CreateDirectionLink(tmpDesc, adjIntEnd,
				         innerPointLinks, mInfo);
	            mDirs.AddLink(innerIDLink);
	            
    			var dir = CreateIntersectionForLink(mInter, tmpDesc, mInter.outbound, innerIDLink);
    			AddIntersectionDescriptionToDirections(-1, dir, info, movementType, noteType);
	            
                newDesc = ConstructImaginaryIntersection(Points[fromIndex], adjIntEnd);

                newLink = CreateDirectionLink(adjIntEnd, newDesc, prevMovement, mInfo);
                mDirs.AddLink(newLink);
                
                dir = CreateIntersectionForLink(mInter, adjIntEnd, innerIDLink, newLink);
    			AddIntersectionDescriptionToDirections(-1, dir, info, movementType, noteType);
			}

			// The final description is placed exactly at Points[fromIndex], replacing any type the
			// helper set with int_EndPoint alone.
			desc = mDirs.CreateIntersectionDescriptionForDirections(mInter, newDesc);
			
			// Assign the closest point as the intersection point to the intersection.
			desc.Type = IntersectionType.int_EndPoint;
			desc.loc = Points[fromIndex];
			
			desc.inbound = newLink;
			// The entry heading is the end heading of whichever link the case above chose as
			// inbound.
			desc.EntryHeading = (float)desc.inbound.EndHeading;

            // An arrival gets its own two-point link from its start to Points[toIndex];
            // ArrivalMovementEvent later uses this link as the inbound of its end description.
            if (HasFlags(movementType, MovementType.Arrive))
            {
                IntersectionAppearance arriveIA = ConstructImaginaryIntersection(Points[toIndex], newDesc);
                desc.outbound = CreateDirectionLink(newDesc, arriveIA,
                    new LatLon[] {newDesc.Location, arriveIA.Location}, info);
                mDirs.AddLink(desc.outbound);
            }

			// Passing fromIndex makes this the new mLastIndex, so the next movement's forward pass
			// starts here.
			AddIntersectionDescriptionToDirections(fromIndex, desc, info, movementType, noteType);
		}
		
		private LatLon[] GetCurrentInnerIntersectionsLinkPoints(int fromIndex, int toIndex)
		{
            // The range is inclusive: fromIndex 4 and toIndex 6 copy three points.
            int count = (toIndex - fromIndex) + 1;
            var pts = new LatLon[count];
			System.Array.Copy(Points, fromIndex, pts, 0, count);

			return pts;
		}
		
		/// <summary>
		/// Walks from fromIndex toward toIndex in the given direction and stops at the first point
		/// whose coordinates equal Points[toIndex]. It remembers the first point more than 100 m
		/// from Points[fromIndex] and returns an ascending slice. For example, going forward from 2
		/// to 9 with point 5 the first one 130 m away, it returns Points[2..5] and sets mSIPtNdx to
		/// 5.
		/// </summary>
		private LatLon[] GetLeadingRoadPoints(int fromIndex, int toIndex, bool forward, out int lastNonIntersectionDuplicateIndex)
		{
			int  direction;
			if (forward)
			{
				direction = 1;
			}
			else
			{
			  	direction = -1;
			}
			
			int badPtIndex = -1;
			bool notFinished = true;
			
			for (int i = fromIndex; notFinished; i += direction)
			{
			    var curpos = Points[i];
				if (curpos == Points[toIndex])
				    break;
				double dist = Points[fromIndex].DistanceTo(curpos, DistanceUnit.METERS);
				// remember the first point that lies more than 100m from the start
				if (badPtIndex == -1 && dist > 100)
				{
					badPtIndex = i;
				}
				
				// The walk continues only while i stays within the span between fromIndex and
				// toIndex.
				notFinished = i >= Math.Min(fromIndex, toIndex) && !(i > Math.Max(fromIndex, toIndex));
			}
			
			// Stays -1 unless the backward branch starts the slice at badPtIndex.
			lastNonIntersectionDuplicateIndex = -1;
			
			int startIndex, endIndex;
			if (forward)
			{
				if (badPtIndex != -1)
				{
					startIndex = fromIndex;
					endIndex = mSIPtNdx = badPtIndex;
				}
				else
				{
					startIndex = fromIndex;
					endIndex = mSIPtNdx = toIndex;
				}
			}
			else
			{
			    // Backward example: with mLastIndex 2, mSIPtNdx 5 and fromIndex 9, if point 7 is
			    // the first more than 100 m from Points[9], then 5 < 7, so Points[7..9] is
			    // returned and 7 is reported for the inner link 5..7.
			    var pointAtSIndex = Points[mSIPtNdx];
			    var pointAtFromIndex = Points[fromIndex];
				if (pointAtSIndex == pointAtFromIndex)
				{
					startIndex = toIndex;
					endIndex = fromIndex;
				}
				else if (badPtIndex != -1)
				{
					if (mSIPtNdx >= badPtIndex)
					{	
						startIndex = mSIPtNdx;
						endIndex = fromIndex;
					}
					else
					{
						startIndex = lastNonIntersectionDuplicateIndex = badPtIndex;
						endIndex = fromIndex;
					}
				}
				else
				{
					startIndex = mSIPtNdx;
					endIndex = fromIndex;
				}
			}
			
			// The count is inclusive of both ends, and the array is always copied in ascending
			// order whatever the walk direction.
			int count = endIndex - startIndex + 1;
			var pts = new LatLon[count];
			System.Array.Copy(Points, startIndex, pts, 0, count);

			return pts;
		}
		
		private bool HasFlags(MovementType portion, MovementType whole)
		{
			// True when any bit of whole is set in portion, so a multi-bit whole matches on
			// partial overlap.
			return (portion & whole) != 0;
		}
		
		// removes consecutive duplicate points.
		private LatLon[] FilterDuplicateLatLonPts(LatLon[] rPts)
		{
			var lpts = new List<LatLon>();
			
		    LatLon curPt = LatLon.Empty;
			foreach(LatLon tmpPt in rPts)
			{
				if (tmpPt != curPt)
				{
					lpts.Add(tmpPt);
				}
				curPt = tmpPt;
			}
			
			return lpts.ToArray();
		}
		
		private IntersectionDescription CreateIntersectionForLink(IntersectionDescription inter, IntersectionAppearance appearance, DirectionLink inboundLink, DirectionLink outboundLink)
		{
			// The type is OR-ed in so bits set by the Directions helper are kept. Headings are set
			// only for non-null links, so the one-sided descriptions built in CreateFirstInter
			// keep one heading at its default.
			IntersectionDescription desc = mDirs.CreateIntersectionDescriptionForDirections(inter, appearance);
			
			desc.Type |= IntersectionType.int_EndPoint;
			desc.loc = appearance.Location;
			
			desc.inbound = inboundLink;
			desc.outbound = outboundLink;
			if (inboundLink != null)
			{
				desc.EntryHeading = (float)inboundLink.EndHeading;
			}
			if (outboundLink != null)
			{
				desc.ExitHeading = (float)outboundLink.StartHeading;
			}
			return desc;
		}
		
		private IntersectionAppearance ConstructImaginaryIntersection(LatLon aPoint, IntersectionAppearance oldAppr)
		{
            // Each call creates a fresh StopIntersection. The new appearance's route points back
            // to oldAppr, chaining appearances in creation order, and is null only for the
            // departure point.
            Intersection inter = new StopIntersection();
			inter.routing = mRouting;

			IntersectionAppearance closestIA = IntersectionAppearance.ConstructIntersectionAppearance(aPoint, inter, mRouting);
			closestIA.route = oldAppr;

			return closestIA;
		}
		
		/// <summary>
		/// Builds the single-point origin link at the departure appearance, with identical start
		/// and end and a time of 0, so it adds no travel time when times are accumulated.
		/// </summary>
		private WayPointLink CreateOriginEndpointLink(IntersectionAppearance adjIntEnd, MovementInfo info)
		{
			RouteStop pti = new RouteStop(adjIntEnd.Location);

			AddressEx seaddr = new AddressEx(-1, new string[] { info.ExitStreet }, info.City, 
			                                 info.Region, "", info.Country);
			
			Intersection.Link meta = new Intersection.Link();
			meta.flags.speed_lim = info.GetSpeedLimit(info.SpeedLimitUnit);
			meta.flags.mSpeedUnits = info.SpeedLimitUnit;
			meta.flags.cflags = new Char[12];
			meta.Start = adjIntEnd.Location;
			meta.End = adjIntEnd.Location;
			meta.RoutingNetwork = adjIntEnd.RoutingNetwork;
			
			LatLon[] points = { adjIntEnd.Location };

            WayPointLink wpl = new WayPointLink(pti, adjIntEnd, adjIntEnd, seaddr, points, meta);
			wpl.Time = 0;
			
			return wpl;
		}

		private DirectionLink CreateDirectionLink(IntersectionAppearance inter1, IntersectionAppearance inter2, 
			LatLon[] points, MovementInfo info)
		{
			Intersection.Link meta = new Intersection.Link();
			meta.flags.speed_lim = info.GetSpeedLimit(info.SpeedLimitUnit);
			meta.flags.mSpeedUnits = info.SpeedLimitUnit;
			meta.Start = inter1.Location;
			meta.End = inter2.Location;
			meta.RoutingNetwork = inter1.RoutingNetwork;
			
			AddressEx seAddr = new AddressEx(-1, new string[] { info.ExitStreet }, info.City, 
			                                 info.Region, "", info.Country);
			
            DirectionLink newlink = new DirectionLink(points, seAddr, inter1, inter2, meta);
			
            // Time is computed from the km/h speed whatever unit is stored, in hundredths of a
            // second. For example, 500 m at 36 km/h is 10 m/s, 50 s and Time 5000. A zero speed
            // gives an infinite or NaN value, which Convert.ToUInt32 rejects with an
            // OverflowException.
            double metersPerSecond = MathUtil.ConvertUnits(info.GetSpeedLimit(SpeedUnit.KilometersPerHour),
			                                               SpeedUnit.KilometersPerHour, SpeedUnit.MetersPerSecond);
			double distanceMeters = newlink.CalculateDistance(DistanceUnit.METERS);
			
			double sec = distanceMeters/metersPerSecond;
			newlink.Time = Convert.ToUInt32(sec*100);
			
			return newlink;
		}
		
		/// <summary>
		/// Sums link points from the first node of the most recent Movement in mDirs, following
		/// Next until it reaches currentInter.outbound, so the current outbound link itself is not
		/// counted. Departures return 0.
		/// </summary>
		private double GetMovementDistance(IntersectionDescription currentInter, MovementType curMove, DistanceUnit unit)
		{
			if (HasFlags(curMove, MovementType.Depart))
			{
				// There is no distance on departure.
				return 0;
			}
			
			Movement movement = null;
			
			for (int i = mDirs.Count - 1; i >= 0; i--)
			{
				var correctMovement = mDirs[i] as Movement;
				if (correctMovement != null)
				{
					// pick the last created movement that is a movement.
					movement = correctMovement;
					break;
				}
			}

			var startIDesc = movement.FirstNode.IntersectionDescription;
			var iDirLink = startIDesc.outbound;
			var dMeter = new DistanceMeter();
			while (iDirLink != currentInter.outbound)
			{
				dMeter.AddPoints(iDirLink.Points);
				iDirLink = iDirLink.Next;
			}
			
			return dMeter.Distance(unit);
		}
		
		private void CreateMovementNote(IntersectionDescription currentInter, NoteType noteType, MovementInfo info)
		{
			DrivingNoteEvent directNote = null;
			// Note types other than the five handled here produce no note.
			if (noteType == NoteType.StateChange)
			{
				directNote = new StateChangesNoteEvent(currentInter.loc, info.Region, currentInter,
					info.Country, mDirs);
			}
			else if (noteType == NoteType.NameChange)
			{
				directNote = new NameChangeNoteEvent(currentInter, mDirs);
			}
			else if (noteType == NoteType.FreewayEnds)
			{
				directNote = new FreewayEndsNoteEvent(currentInter, mDirs);
			}
			else if (noteType == NoteType.TollwayBegins)
			{
				directNote = new TollwayBeginsNoteEvent(currentInter, mDirs);
			}
			else if (noteType == NoteType.TollwayEnds)
			{
				directNote = new TollwayEndsNoteEvent(currentInter, mDirs);
			}
		
			if (directNote != null)
			{
				directNote.TargetStreet = info.ExitStreet;
				// Measured in radians, like the movement event distances.
				directNote.NoteDistance = GetMovementDistance(currentInter, MovementType.None, DistanceUnit.RADIANS);
				mDirs.directs.Add(directNote.CreateNote());
			}
		}
		
        /// <summary>
        /// The first matching flag wins, in the order Turn, Depart, Arrive, JoinFreeway,
        /// LeaveFreeway, ChangeFreeways, Split, ferry, Roundabout, so a type carrying both Turn and
        /// Arrive becomes a turn.
        /// </summary>
        private void CreateMovement(IntersectionDescription currentInter, MovementInfo info, MovementType movementType)
		{
			
			DrivingEvent movEvent = null;
			if (HasFlags(movementType, MovementType.Turn))
			{
				var turnEvent = new TurnMovementEvent(currentInter, mDirs);
				turnEvent.InterDesc = currentInter;
				turnEvent.TurnLeft = HasFlags(movementType, MovementType.Left);
				turnEvent.TurnRight = HasFlags(movementType, MovementType.Right);
				turnEvent.FirstLink = currentInter.inbound;
				turnEvent.LastLink = currentInter.outbound;
				turnEvent.NumLefts = 6;
				turnEvent.NumRights = 6;
				movEvent = turnEvent;
			}
			else if (HasFlags(movementType, MovementType.Depart))
			{
				var departure = new DepartureMovementEvent(currentInter, mDirs);
				departure.TargetStreet = info.ExitStreet;
				departure.heading = info.ExitHeading;
				
				// the departure movement needs a DepartEvent as its parent event, so create it.
				var departEv = new DepartEvent(currentInter, mDirs);
				departEv.next = departure;
				departure.prev = departEv;
				
				movEvent = departure;
			}
			else if (HasFlags(movementType, MovementType.Arrive))
			{
				var arrival = new ArrivalMovementEvent(currentInter, mDirs);
                arrival.interDesc = currentInter;
				arrival.TargetStreet = info.ExitStreet;
				arrival.heading = info.ExitHeading;
            	arrival.distance = GetMovementDistance(currentInter, movementType, DistanceUnit.RADIANS);

                // if an arrive intersection description is not created like this,
                // the arrival has no access to it's end-point links and interesction information.
                var idescForArrival = mDirs.CreateIntersectionDescriptionForDirections(currentInter, currentInter.IntersectionAppearance);
                // The inbound is the short arrival link built in CreateNewInterPoint, so the
                // arrival description ends at the destination point.
                idescForArrival.inbound = currentInter.outbound;

                var arriveEv = new ArriveEvent(idescForArrival, mDirs);
                arriveEv.prev = arrival;
				arrival.next = arriveEv;

				movEvent = arrival;
			}
			else if (HasFlags(movementType, MovementType.JoinFreeway))
			{
				movEvent = new SFRampMovementEvent(currentInter, mDirs);
				// Ramp events span from the previous intersection's outbound link to the current
				// inbound, so they depend on mLastInter being set.
				movEvent.FirstLink = mLastInter.outbound;
				movEvent.LastLink = currentInter.inbound;
			}
			else if (HasFlags(movementType, MovementType.LeaveFreeway))
			{
				movEvent = new FSRampMovementEvent(currentInter, mDirs);
				movEvent.FirstLink = mLastInter.outbound;
				movEvent.LastLink = currentInter.inbound;
			}
			else if (HasFlags(movementType, MovementType.ChangeFreeways))
			{
				movEvent = new FFRampMovementEvent(currentInter, mDirs);
				movEvent.FirstLink = mLastInter.outbound;
				movEvent.LastLink = currentInter.inbound;
			}
			else if (HasFlags(movementType, MovementType.Split))
			{
                // create a split movement event based on the turns available in the movement.
				if (HasFlags(movementType, MovementType.Left) || HasFlags(movementType, MovementType.Right) || 
					(info.EntryHeading != -1.0f && info.ExitHeading != -1.0f))
				{
					currentInter.TurnLeft = HasFlags(movementType, MovementType.Left);
					currentInter.TurnRight = HasFlags(movementType, MovementType.Right);
					movEvent = new SplitMovementEvent(currentInter, mDirs);
					((SplitMovementEvent)movEvent).interDesc = currentInter;
				}
			}
	       else if (HasFlags(movementType, MovementType.EmbarkFerry) || HasFlags(movementType, MovementType.DisembarkFerry) ||
					HasFlags(movementType, MovementType.ChangeFerry))
			{
				if (HasFlags(movementType, MovementType.EmbarkFerry))
				{
					currentInter.Type = IntersectionType.int_EmbarkFerry;
				}
				else if (HasFlags(movementType, MovementType.DisembarkFerry))
				{
					currentInter.Type = IntersectionType.int_DisembarkFerry;
				}
				else
				{
					currentInter.Type = IntersectionType.int_ChangeFerry;
				}
				
				movEvent = new FerryMovementEvent(currentInter, mDirs);
			}
			else if (HasFlags(movementType, MovementType.Roundabout))
			{
				movEvent = new RoundAboutMovementEvent(currentInter, currentInter, mDirs);
				movEvent.FirstLink = currentInter.inbound;
				movEvent.LastLink = currentInter.outbound;
			}

			// Create Associated movment event.
            if (movEvent is MovementEvent)
			{
				// For MovementEvent instances this overwrites any heading and TargetStreet set
				// above, taking the street from the outbound link's name.
				movEvent.distance = GetMovementDistance(currentInter, movementType, DistanceUnit.RADIANS);
				movEvent.heading = info.ExitHeading;
				movEvent.TargetStreet = currentInter.outbound.Name;
				
				mDirs.directs.Add((movEvent as MovementEvent).CreateMovement());
			}
			
			// The note comes from the pending mNoteType field; every caller passes the pending
			// mInter, mInfo and mMoveType, so it belongs to the same movement.
			if (mNoteType != null)
			{
				CreateMovementNote(currentInter, (NoteType)mNoteType, info);
			}
			
			// mME is replaced only when an event was built, so a skipped split or an unmatched
			// type keeps the previous event.
			if (movEvent != null)
			{
				mME = movEvent;
				mME.prev = mLastME;
			}
		}
		
		/// <summary>
		/// Sets up the departure: an origin link and two one-sided descriptions. The departure
		/// itself becomes the pending movement, so its event is built when the next movement is
		/// added, and its outbound link is set then in CreateNewInterPoint.
		/// </summary>
		private void CreateFirstInter(int newIndex, MovementType movementType, MovementInfo movewment)
		{
			mCurPt = ConstructImaginaryIntersection(mPoints[newIndex], null);
			
			DirectionLink closestLink;
            closestLink = CreateOriginEndpointLink(mCurPt, movewment);
            mDirs.AddLink(closestLink);

			// A departure not at index 0 first emits whatever movement is pending.
			if (newIndex != 0)
			{
			    CreateMovement(mInter, mInfo, mMoveType);
			}
		    
			IntersectionDescription iDesc = CreateIntersectionForLink(null, mCurPt, null, closestLink);
			DepartEvent depEv = new DepartEvent(iDesc, mDirs);

            // The second description is linked from the first and holds only the origin link as
            // inbound; it becomes the pending mInter.
            var iDesc1 = CreateIntersectionForLink(iDesc, mCurPt, closestLink, null);

			mLastInter = iDesc;
			mInter = iDesc1;
			mLastME = depEv;
			mLastIndex = newIndex;
			mInfo = movewment;
			mMoveType = movementType;
			// A departure never carries a note.
			mNoteType = null;
		}
		
		/// <summary>
		/// Shifts the pending state forward: the current intersection and event become the previous
		/// ones, and newIDesc with its info, type and note becomes pending.
		/// </summary>
		private void AddIntersectionDescriptionToDirections(int newPointIndex, IntersectionDescription newIDesc, 
                                                            MovementInfo info, MovementType movementType, 
                                                            NoteType? noteType)
		{
            if (newPointIndex > -1)
            {
                mLastIndex = newPointIndex;
            }

            mLastME = mME;
            mLastInter = mInter;
            mInter = newIDesc;
			mInfo = info;
            mMoveType = movementType;
            mNoteType = noteType;
		}
		
		/// <summary>
		/// Generates the directions based on requested movements.
		/// </summary>
		/// <returns>GPS Directions based on requested movement.</returns>
		/// <remarks>
		/// GenerateDirections is called once all movements have been added; the last movement added must be an arrival.
		/// Before the directions are returned, link times are accumulated along the route, while the first link of
		/// each departure keeps its own time.
		/// </remarks>
		public Directions GenerateDirections()
		{
		    // Both fields are set by CreateFirstInter, so this check fails only when no departure
		    // was added.
		    if (mInter == null || mLastInter == null)
		    {
		        throw new DirectionsFactoryMovementsException("Departure and Arrival movements must be created using AddMovement() before GenerateDirections() can be called");
		    }
		    if (!HasFlags(mMoveType, MovementType.Arrive))
		    {
		        throw new DirectionsFactoryMovementsException("The final movement added must be an Arrival");
		    }

            // Emits the pending arrival before times are corrected, so its links take part in the
            // accumulation.
            CreateMovement(mInter, mInfo, mMoveType);
            CorrectLinkTimes();
			return mDirs;
		}
		
		/// <summary>
		/// Sets each direction's Duration in whole seconds from its last link's own time, then
		/// makes the link times cumulative in serialized order. For example, times 300, 500 and 200
		/// become 300, 800 and 1000; if the second link is a departure's first link, they become
		/// 300, 500 and 700.
		/// </summary>
		private void CorrectLinkTimes()
		{
			var departMovs = new List<DepartureMovement>();
			
			// Set each direction's duration from its last link and collect the departure movements.
			foreach (object o in mDirs)
			{
				var direction = o as Direction;
				if (direction != null)
				{
				    if (direction.Dir != null && direction.Dir.LastLink != null)
				    {
				        // Durations are read before accumulation, and unsigned division truncates:
				        // 5050 hundredths gives 50 seconds.
				        direction.Dir.Duration = direction.Dir.LastLink.Time / 100u;
				    }
					
					if (direction is DepartureMovement)
					{
						departMovs.Add(direction as DepartureMovement);
					}
				}
			}
			
			for (int i = 0; i < mDirs.SerializedDirectionLinks.Length; i++)
			{
			    var linkAtIndex = mDirs.SerializedDirectionLinks[i];
			    uint oldTime = 0;
			    bool isGreater = true;
				foreach (DepartureMovement departMov in departMovs)
				{
				    var theDepartLink = departMov.Dir.FirstLink;
					if (theDepartLink == linkAtIndex)
					{
						// the first link of a departure does not accumulate earlier times.
						isGreater = false;
						break;
					}
				}
				
				if (isGreater && i > 0)
				{
					// accumulate the time of the previous link.
				    oldTime = mDirs.SerializedDirectionLinks[i - 1].Time;
				}
				
				// The previous link's time was already accumulated on the prior pass, so each link
				// carries the running total since the last departure.
				linkAtIndex.Time += oldTime;
			}
		}
	}
}
