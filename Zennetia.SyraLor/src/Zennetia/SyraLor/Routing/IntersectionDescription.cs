/*
 * Holds what is known about one junction on a route: its position, entry and exit headings, street
 * names, packed yes/no flags, and the inbound, outbound and side street links. Descriptions are
 * chained into a doubly linked list through weak references, either by the constructor or by
 * ReLink. Headings of the side links are worked out lazily from their geometry, and IsLeftStreet
 * and IsRightStreet use them to sort those links into left and right of the turn. GetEntryHeading
 * and GetExitHeading can shift a heading where a divided road offers exactly one matching parallel
 * carriageway. Other queries decide whether a turn crosses traffic, count the side links that can
 * be taken, and find the next usable street name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// This class describes an intersection along the route.
    /// </summary>
    [JSONSerializable, Unobfuscated, NativeInterop.IncludeAllMembers(AllMembers = true)]
    internal class IntersectionDescription
    {
        /// <summary>
        /// Leaves OtherLinks null, loc empty, and both chain pointers unset. OtherLinks must be
        /// assigned before OtherHeadings or any method that walks the side links is used. ReLink
        /// restores the chain pointers.
        /// </summary>
        internal IntersectionDescription() { }

		/// <summary>
		/// Appends this description after last. interApp must not be null, since its Location is
		/// read right away. OtherLinks starts as an empty list.
		/// </summary>
		public IntersectionDescription(IntersectionDescription last, IntersectionAppearance interApp)
		{
			m_last = last;
			loc = interApp.Location;
			m_next = null;
			m_interApp = interApp;

			OtherLinks = new List<StreetLink>();

			// Setting the previous node's forward pointer makes the chain walkable both ways. A
			// null last makes this description the head of the chain.
			if (m_last != null)
				m_last.m_next = this;
		}
#region serialization fields
        /// <summary>
        /// Junction position. It is compared by exact equality with link end points throughout this
        /// class, so it has to equal a link vertex for a link to count as touching the junction.
        /// </summary>
        [Serialize]
        internal LatLon loc = LatLon.Empty;

        /// <summary>
        /// Storage for the FlagBit values, one bit per enum member, with 13 of the 16 bits used. It
        /// is serialized as a single number, so reordering FlagBit changes what stored data means.
        /// </summary>
        [Serialize]
        private ushort flags = 0;

        [Serialize]
        public double Time;

        [Serialize]
        public float MinTurn;

        [OptionalMember, Serialize(OnlyIf = GeoStreamMode.Navigation)]
        public List<StreetLink> OtherLinks = null;

		/// <summary>
		/// Cache behind OtherHeadings. Each entry i belongs to OtherLinks[i].
		/// </summary>
		private List<double> otherHeadings = null;

		[OptionalMember, Serialize(OnlyIf = GeoStreamMode.Navigation)]
		public List<double> OtherHeadings
		{
			get
			{
				// The cache is rebuilt only when it is missing or its length differs from
				// OtherLinks. Replacing links while keeping the same count reuses the earlier
				// headings.
				if (otherHeadings == null || otherHeadings.Count != OtherLinks.Count)
				{
					otherHeadings = new List<double>();
					for (int i = 0; i < OtherLinks.Count; ++i)
					{
						var points = OtherLinks[i].Points;
						// A link with fewer than two points has no direction, so 0 is stored. That
						// value looks the same as a true heading of north.
						if (points.Length < 2)
						{
							otherHeadings.Add(0);
						}
						else if (points[0] == loc)
						{
							// The link starts at the junction, so the heading from its first to
							// its second point is the direction leaving the junction along that
							// link.
							otherHeadings.Add(MathUtil.GetHeading(points[0], points[1]));
						}
						else if (points[points.Length - 1] == loc)
						{
							// The link ends at the junction, so the heading is taken backwards
							// from its last point, again pointing away from the junction.
							otherHeadings.Add(MathUtil.GetHeading(points[points.Length - 1], points[points.Length - 2]));
						}
						else
						{
							// The link touches the junction at neither end, so 0 is used as a
							// placeholder.
							otherHeadings.Add(0);
						}
					}
				}

				return otherHeadings;
			}
		}

        /// <summary>
        /// String view over EnterStreetNameDetails. The getter yields the concatenated name, or an
        /// empty string when no details are set. The setter always wraps the value as a single
        /// name, which replaces any multi-name details. The string is serialized only before a
        /// certain format version, and the details field from that version on.
        /// </summary>
        [Serialize(StopAtVersion = "4.21.0.0")]
        [OptionalMember]
        public string EnterStreetName
        {
            get { return this.EnterStreetNameDetails == null ? string.Empty : this.EnterStreetNameDetails.ConcatenatedName; }
            set { this.EnterStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value); }
        }

        [Serialize(StartAtVersion = "4.21.0.0")]
        [OptionalMember]
        internal StreetNameDetails EnterStreetNameDetails;

        [Serialize(StopAtVersion = "4.21.0.0")]
        [OptionalMember]
        public string ExitStreetName
        {
            get { return this.ExitStreetNameDetails == null ? string.Empty : this.ExitStreetNameDetails.ConcatenatedName; }
            set { this.ExitStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value); }
        }

        [Serialize(StartAtVersion = "4.21.0.0")]
        [OptionalMember]
        internal StreetNameDetails ExitStreetNameDetails;

        /// <summary>
        /// Unlike the other string views, this one reads PrimaryName instead of ConcatenatedName.
        /// It is backed by its own details field, separate from ExitStreetNameDetails.
        /// </summary>
        [OptionalMember]
        [Serialize(StartAtVersion = "3.6.0.3", StopAtVersion = "4.21.0.0")]
        public string PrimaryExitStreetName
        {
            get { return this.PrimaryExitStreetNameDetails == null ? string.Empty : this.PrimaryExitStreetNameDetails.PrimaryName; }
            set { this.PrimaryExitStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value); }
        }

        [Serialize(StartAtVersion = "4.21.0.0")]
        [OptionalMember]
        internal StreetNameDetails PrimaryExitStreetNameDetails;

        [Serialize]
		public double ExitDistance = 0;

        [Serialize(StopAtVersion = "4.21.0.0")]
        [OptionalMember]
        public string LeftStreetName
        {
            get { return this.LeftStreetNameDetails == null ? string.Empty : this.LeftStreetNameDetails.ConcatenatedName; }
            set { this.LeftStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value); }
        }

        [Serialize(StartAtVersion = "4.21.0.0")]
        [OptionalMember]
        internal StreetNameDetails LeftStreetNameDetails;

        [Serialize(StopAtVersion = "4.21.0.0")]
        [OptionalMember]
        public string RightStreetName
        {
            get { return this.RightStreetNameDetails == null ? string.Empty : this.RightStreetNameDetails.ConcatenatedName; }
            set { this.RightStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value); }
        }

        [Serialize(StartAtVersion = "4.21.0.0"), OptionalMember]
        internal StreetNameDetails RightStreetNameDetails;

        [Serialize]
        public float EntryHeading; // 0 = North,  180 = South in Degrees

        [Serialize]
        public float ExitHeading; // 0 = North,  180 = South in Degrees

        [Serialize]
		public FeatureInfo InboundStreet;

        [Serialize]
		public FeatureInfo OutboundStreet;

        [Serialize]
		public ushort InboundLink;

        [Serialize]
		public ushort OutboundLink;

        /// <summary>
        /// Not marked for serialization. It decides the sign used in the heading adjustments and in
        /// CrossableTurn; any value other than Left or Right gives a sign of 0 and no crossable
        /// turn.
        /// </summary>
        public DrivingSide DrivingSide;

        /// <summary>
        /// Backing fields for Type and SecondType. ShoveType and UnshoveType move values between
        /// them.
        /// </summary>
        [Serialize]
        private IntersectionType _Type;

        [Serialize]
        private IntersectionType _SecondType;

        /// <summary>
        /// Start of the route links on each side of the junction. GetEntryHeading walks outbound
        /// forward through Next, and GetExitHeading walks inbound backward through Prev.
        /// </summary>
        [Serialize]
        public DirectionLink inbound = null;

        [Serialize]
        public DirectionLink outbound = null;

#endregion

        /// <summary>
        /// The <see cref="MovementNode" /> that was used to create this IntersectionDescription.
        /// </summary>
        internal MovementNode Node = null;

        /// <summary>
        /// Neighbours are held weakly, so the chain does not keep them alive. The getter returns
        /// null once the target has been collected or was set to null.
        /// </summary>
        private WeakReference _weakM_lastRef = null;
        internal IntersectionDescription m_last {
            get { return (_weakM_lastRef == null || !_weakM_lastRef.IsAlive) ? null : (IntersectionDescription)_weakM_lastRef.Target; }
            set { this._weakM_lastRef = new WeakReference(value); }
        }
        /// <summary>
        /// Created on the first AddNote call. While it is null there are no notes.
        /// </summary>
        ArrayList notes = null;

        private WeakReference _weakM_nextRef = null;
        internal IntersectionDescription m_next {
            get { return (_weakM_nextRef == null || !_weakM_nextRef.IsAlive) ? null : (IntersectionDescription)_weakM_nextRef.Target; }
            set { this._weakM_nextRef = new WeakReference(value); }
        }
        
		/// <summary>
		/// Null after the parameterless constructor. Intersection checks for that case, but
		/// LocationIndex reads through this field without a check.
		/// </summary>
		IntersectionAppearance m_interApp = null;
		public double MaxLeftTurnAngle;
		public double MaxRightTurnAngle;
		public double TurnAngle;
		/// <summary>
		/// Extra per-description state. Its type is defined at the end of this class.
		/// </summary>
		internal DescriptionVars descrVars;

        /// <summary>
        /// Each member's ordinal is its bit position in flags. For example, TurnLeft2 is ordinal 2,
        /// so its mask is 4.
        /// </summary>
        private enum FlagBit
        {
            SideStreetDivider2,
            HasOtherSameName2,
            TurnLeft2,
            TurnRight2,
            EnterStreetFreeway2,
            ExitStreetFreeway2,
            EndOfStreet2,
            ChangesName2,
            HasLeft2,
            HasRight2,
            IsIllegal2,
            RealTurn2,
            MultiDigitToSingleDigitStreetLink2
        }

        /// <summary>
        /// Does this intersection indicate a turn off one street that
        /// just so happens to be named the same as the street being turned onto.
        /// </summary>
        public bool SideStreetDivider
        {
            // Every flag property follows this pattern: the getter tests one bit, and the setter
            // sets that bit with OR or clears it with AND against the complement.
            get { return (flags & GetFlagMask(FlagBit.SideStreetDivider2)) != 0; }
            set
            {
                // The complement is cast back because ~ on a ushort yields an int. For mask 1, ~1
                // is -2 as an int, and the cast gives 0xFFFE, which clears only bit 0.
                if (value)
                    flags |= GetFlagMask(FlagBit.SideStreetDivider2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.SideStreetDivider2);
            }
        }

        /// <summary>
        /// Denotes that this intersection has other other streets that carry
        /// the same name as this street.
        /// </summary>
        public bool HasOtherSameName
        {
            get { return (flags & GetFlagMask(FlagBit.HasOtherSameName2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.HasOtherSameName2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.HasOtherSameName2);
            }
        }

        /// <summary>
        /// Indicates that a turn signal should be activated to the left.
        /// </summary>
        public bool TurnLeft
        {
            get { return (flags & GetFlagMask(FlagBit.TurnLeft2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.TurnLeft2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.TurnLeft2);
            }
        }

        /// <summary>
        /// Indicates that a turn signal should be activated to the right.
        /// </summary>
        public bool TurnRight
        {
            get { return (flags & GetFlagMask(FlagBit.TurnRight2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.TurnRight2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.TurnRight2);
            }
        }

        /// <summary>
        /// Denotes that this intersection is a real turn, and not just a "transition" from one named segment to another.
        /// </summary>
        internal bool RealTurn
        {
            get { return (flags & GetFlagMask(FlagBit.RealTurn2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.RealTurn2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.RealTurn2);
            }
        }

        /// <summary>
        /// Indicates that this turn is entering a freeway.
        /// </summary>
        public bool EnterStreetFreeway
        {
            get { return (flags & GetFlagMask(FlagBit.EnterStreetFreeway2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.EnterStreetFreeway2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.EnterStreetFreeway2);
            }
        }

        /// <summary>
        /// Indicates that this turn is exiting a freeway.
        /// </summary>
        public bool ExitStreetFreeway
        {
            get { return (flags & GetFlagMask(FlagBit.ExitStreetFreeway2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.ExitStreetFreeway2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.ExitStreetFreeway2);
            }
        }

        /// <summary>
        /// Indicates that there are no other streets connected to this intersection.
        /// </summary>
        public bool EndOfStreet
        {
            get { return (flags & GetFlagMask(FlagBit.EndOfStreet2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.EndOfStreet2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.EndOfStreet2);
            }
        }

        /// <summary>
        /// Indicates that the street will change names if moving from the inbound 
        /// turn to the outbound turns.
        /// </summary>
        public bool ChangesName
        {
            get { return (flags & GetFlagMask(FlagBit.ChangesName2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.ChangesName2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.ChangesName2);
            }
        }

        /// <summary>
        /// NOTE: Please use <see cref="HasLeft"/>;
        /// </summary>
        [Obsolete("Please use 'HasLeft'.")]
        public bool Hasleft
        {
            // Obsolete aliases that read and write the same bit as HasLeft. Hasright does the same
            // for HasRight.
            get { return HasLeft; }
            set { HasLeft = value; }
        }

        /// <summary>
        /// Indicates that the outbound turn has a left turn side street.
        /// </summary>
        public bool HasLeft
        {
            get { return (flags & GetFlagMask(FlagBit.HasLeft2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.HasLeft2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.HasLeft2);
            }
        }

        /// <summary>
        /// NOTE: Please use <see cref="HasRight"/>
        /// </summary>
        [Obsolete("Please use 'HasRight'.")]
        public bool Hasright
        {
            get { return HasRight; }
            set { HasRight = value; }
        }

        /// <summary>
        /// Indicates that the outbound turn has a right turn
        /// side street.
        /// </summary>
        public bool HasRight
        {
            get { return (flags & GetFlagMask(FlagBit.HasRight2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.HasRight2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.HasRight2);
            }
        }

        /// <summary>
        /// Indicates that this intersection is the beginning of an
        /// illegal turn.
        /// </summary>
        public bool IsIllegal
        {
            get { return (flags & GetFlagMask(FlagBit.IsIllegal2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.IsIllegal2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.IsIllegal2);
            }
        }

        /// <summary>
        /// Indicates that this intersection has some geometry that intersects
        /// a second geometry along this route.
        /// </summary>
        public bool MultiDigitToSingleDigitStreetLink
        {
            get { return (flags & GetFlagMask(FlagBit.MultiDigitToSingleDigitStreetLink2)) != 0; }
            set
            {
                if (value)
                    flags |= GetFlagMask(FlagBit.MultiDigitToSingleDigitStreetLink2);
                else
                    flags &= (ushort)~GetFlagMask(FlagBit.MultiDigitToSingleDigitStreetLink2);
            }
        }

        /// <summary>
        /// The next Intersection Description object in the doubly linked list.
        /// </summary>
        public IntersectionDescription next
        {
            get { return m_next; }
        }

        /// <summary>
        /// The last Intersection Description object in the doubly linked list
        /// </summary>
        public IntersectionDescription last
        {
            get { return m_last; }
        }

        /// <summary>
        /// Shifts 1 by the member's ordinal. HasRight2 is ordinal 9, so the mask is 512.
        /// </summary>
        private ushort GetFlagMask(FlagBit bit)
        {
            return (ushort)(1 << (int)bit);
        }

        internal int LocationIndex { get { return m_interApp.LocationIndex; } }
        
        /// <summary>
        /// The <see cref="IntersectionAppearance"/> that this description is for.
        /// </summary>
        public IntersectionAppearance IntersectionAppearance { get { return m_interApp; } }

        /// <summary>
        /// Gets the intersection being referenced by this <see cref="IntersectionDescription"/>.
        /// Can be <see langword="null" />.
        /// </summary>
        public Intersection Intersection { get { return this.m_interApp == null ? null : this.m_interApp.Inter; } }

        /// <summary>
        /// The Latitude of this intersection.
        /// </summary>
        public double Lat { get { return loc.Lat; } }
        /// <summary>
        /// The Longitude of this intersection.
        /// </summary>
        public double Lon { get { return loc.Lon; } }
		/// <summary>
		/// Signed or unsigned difference between the stored entry and exit headings, as
		/// MathUtil.HeadingDiff defines it. The adjusted headings from GetEntryHeading and
		/// GetExitHeading are not used here.
		/// </summary>
		public double MovementDegrees { get { return MathUtil.HeadingDiff(this.EntryHeading, this.ExitHeading); } }
		/// <summary>
		/// True only when the appearance is a stop appearance and the stop's end point is a
		/// Waypoint. IsBreak applies the same test for Break.
		/// </summary>
		internal bool IsWaypoint { get { return (this.IntersectionAppearance is StopIntersectionAppearance && (this.IntersectionAppearance.Inter as StopIntersection).EndPoint is Waypoint); } }
		internal bool IsBreak { get { return (this.IntersectionAppearance is StopIntersectionAppearance && (this.IntersectionAppearance.Inter as StopIntersection).EndPoint is Break); } }
        
        /// <summary>
        /// The primary type of intersection that this Instruction is describing.
        /// </summary>
        internal IntersectionType Type { get { return _Type; } set { _Type = value; } }

        /// <summary>
        /// The secondary type of intersection that this Instruction is describing.
        /// </summary>
        internal IntersectionType SecondType { get { return _SecondType; } set { _SecondType = value; } }
        
        #region Funcs

		/// <summary>
		/// Picks the heading on arrival. For an end point, the outbound chain is walked and the
		/// first link with at least two points and a known StartHeading supplies the answer. If
		/// none qualifies, or the type is different, a divided inbound road is checked for exactly
		/// one suitable same-named divided side link. When one is found, the inbound end heading is
		/// shifted 40 degrees toward the driving side; otherwise the stored EntryHeading is
		/// returned.
		/// </summary>
		internal double GetEntryHeading()
		{
			if (Type == IntersectionType.int_EndPoint)
			{
				for (DirectionLink temp = outbound; temp != null; temp = temp.Next)
				{
					var points = temp.Points;
					if (points.Length >= 2 && !double.IsNaN(temp.StartHeading))
						return temp.StartHeading;
				}
			}

			if (inbound != null && inbound.Flags.MULTIDIGIT && !double.IsNaN(inbound.EndHeading))
			{
				// Sign of the driving side: Left gives -1, Right gives +1, and any other value
				// gives 0. With 0, the heading difference below is always 0 and the shift is also
				// 0.
				int side = DrivingSide == DrivingSide.Left ? -1 : DrivingSide == DrivingSide.Right ? 1 : 0;
				bool foundSwitchable = false;
				foreach (StreetLink streetLink in OtherLinks)
				{
					if (streetLink.Flags.MULTIDIGIT && LinkCanBeTraversedFromHere(streetLink))
					{
						bool isTheSameStreetName = false;
						foreach (var alias in streetLink.Names)
						{
							// Substring test: a link alias counts as a match if it appears
							// anywhere in the inbound name. For example, the alias "Main" matches
							// "Main St".
							if (inbound.Name.IndexOf(alias) != -1)
							{
								isTheSameStreetName = true;
								break;
							}
						}
						if (isTheSameStreetName)
						{
							var streetLinkPoints = new List<LatLon>(streetLink.Points);
							// Only side links with an end point exactly at the junction are
							// considered.
							if (streetLinkPoints.Count >= 2 && (streetLinkPoints[0] == loc || streetLinkPoints[streetLinkPoints.Count - 1] == loc))
							{
								// The points are copied into a new list, so reversing only
								// reorders the copy. After the reverse, index 0 sits at the
								// junction.
								if (streetLinkPoints[0] != loc) streetLinkPoints.Reverse();
								// The heading from point 1 to point 0 is the direction of travel
								// arriving at the junction along the side link. Multiplying by
								// side mirrors the difference for left-hand driving before it is
								// compared with 120.
								double headingDiff = MathUtil.HeadingDiff(inbound.EndHeading, MathUtil.GetHeading(streetLinkPoints[1], streetLinkPoints[0])) * side;
								if (headingDiff < 120)
								{
									// A second qualifying link makes the choice ambiguous, so the
									// flag is cleared and the search stops, and the stored
									// EntryHeading is used.
									if (foundSwitchable)
									{
										foundSwitchable = false;
										break;
									}
									foundSwitchable = true;
								}
							}
						}
					}
				}
				if (foundSwitchable)
				{
					// The result is not wrapped into 0 to 360. For right-hand driving with an end
					// heading of 350, the method returns 390.
					return inbound.EndHeading + 40 * side;
				}
			}

			return EntryHeading;
		}

		/// <summary>
		/// Mirror of GetEntryHeading for departure. For an end point, the inbound chain is walked
		/// backward and the first usable EndHeading is returned. Otherwise a single matching
		/// divided side link shifts the outbound start heading by 40 degrees toward the driving
		/// side, or else ExitHeading is returned.
		/// </summary>
		internal double GetExitHeading()
		{
			if (Type == IntersectionType.int_EndPoint)
			{
				for (DirectionLink temp = inbound; temp != null; temp = temp.Prev)
				{
					var points = temp.Points;
					if (points.Length >= 2 && !double.IsNaN(temp.EndHeading))
						return temp.EndHeading;
				}
			}

			if (outbound != null && outbound.Flags.MULTIDIGIT && !double.IsNaN(outbound.StartHeading))
			{
				int side = DrivingSide == DrivingSide.Left ? -1 : DrivingSide == DrivingSide.Right ? 1 : 0;
				bool foundSwitchable = false;
				foreach (StreetLink streetLink in OtherLinks)
				{
					// This is the mirror of GetEntryHeading. Here only other links that cannot be
					// traversed from this junction are considered, and the name test and heading
					// difference are taken against the outbound link.
					if (streetLink.Flags.MULTIDIGIT && !LinkCanBeTraversedFromHere(streetLink))
					{
						bool isTheSameStreetName = false;
						foreach (var alias in streetLink.Names)
						{
							if (outbound.Name.IndexOf(alias) != -1)
							{
								isTheSameStreetName = true;
								break;
							}
						}
						if (isTheSameStreetName)
						{
							var streetLinkPoints = new List<LatLon>(streetLink.Points);
							if (streetLinkPoints.Count >= 2 && (streetLinkPoints[0] == loc || streetLinkPoints[streetLinkPoints.Count - 1] == loc))
							{
                                if (streetLinkPoints[0] != loc) streetLinkPoints.Reverse();
								// The heading runs from the junction outward, from point 0 to
								// point 1. That is the direction of leaving along the side link,
								// to be compared with the outbound start heading.
								double headingDiff = MathUtil.HeadingDiff(outbound.StartHeading, MathUtil.GetHeading(streetLinkPoints[0], streetLinkPoints[1])) * side;
								if (headingDiff < 120)
								{
									if (foundSwitchable)
									{
										foundSwitchable = false;
										break;
									}
									foundSwitchable = true;
								}
							}
						}
					}
				}
				if (foundSwitchable)
				{
					// As with entry, the value is not wrapped. For left-hand driving with a start
					// heading of 10, the result is -30.
					return outbound.StartHeading + 40 * side;
				}
			}

			return ExitHeading;
		}

        /// <summary>
        /// Reset the link pointers for deserialization.
        /// </summary>
        /// <param name="last"></param>
        internal void ReLink(IntersectionDescription last)
        {
            // Does the same linking as the constructor, but also clears m_next. Calls must go in
            // order from head to tail, so each later call sets the forward pointer of the one
            // before it.
            m_last = last;
            if (m_last != null)
            {
                m_last.m_next = this;
            }
            m_next = null;
        }

        /// <summary>
        /// Adds a DrivingNoteEvent to this intersection description.
        /// </summary>
        /// <param name="note"></param>
        internal void AddNote(DrivingNoteEvent note)
        {
            // The list is created lazily, so descriptions without notes carry no list.
            if (notes == null) notes = new ArrayList();
            notes.Add(note);
        }

        /// <summary>
        /// Gets all the DrivingNoteEvents associated with this instruction.
        /// </summary>
        /// <returns></returns>
        internal DrivingNoteEvent[] GetNotes()
        {
            // Returns an empty array when there are no notes. Otherwise it returns a new array, so
            // changes to the result do not affect the stored notes.
            if (notes == null) return new DrivingNoteEvent[0];
            return (DrivingNoteEvent[])notes.ToArray(typeof(DrivingNoteEvent));
        }

        /// <summary>
        /// Shoves the SecondType into the primary Type.
        /// </summary>
        /// <returns></returns>
        internal IntersectionType ShoveType()
        {
            // Moves SecondType into Type, clears SecondType and returns the old Type for
            // UnshoveType. With Type A and SecondType B, afterwards Type is B and SecondType is
            // None, and A is returned.
            IntersectionType oldType = Type;
            this.Type = SecondType;
            this.SecondType = IntersectionType.int_None;
            return oldType;
        }

        /// <summary>
        /// Puts the current Type back into SecondType and restores originalType. Calling it right
        /// after ShoveType(A) gives back Type A and SecondType B.
        /// </summary>
        internal void UnshoveType(IntersectionType originalType)
        {
            this.SecondType = Type;
            this.Type = originalType;
        }

        /// <summary>
        /// True when the turn goes across oncoming lanes for the driving side and some traffic
        /// could be met. That is, either the outbound link is two-way or at least one side link
        /// does not lead only away from the junction.
        /// </summary>
        internal bool InstructionCrossesTraffic()
        {
            if (!this.CrossableTurn()) { return false; }
            if (AllOtherLinksLeaveIntersection()) { return false; }
            return true;
        }

        private bool AllOtherLinksLeaveIntersection()
        {
            // A two-way outbound link ('B') means traffic can come toward the turn, so the links
            // do not all lead away. outbound must not be null here.
            if (this.outbound.Flags.DIR_TRAVEL == 'B') { return false; }
            foreach (StreetLink otherLink in this.OtherLinks)
            {
                // Link must either be: One-way driven from its end towards its beginning, and its end is this intersection.
                if (otherLink.LastPoint == this.loc && otherLink.Flags.DIR_TRAVEL == 'T') { continue; }
                // Or one-way driven from its beginning towards its end, and its beginning is this intersection.
                if (otherLink.FirstPoint == this.loc && otherLink.Flags.DIR_TRAVEL == 'F') { continue; }
                // Otherwise, crossing with traffic is possible.  Return false
                return false;
            }
            //ALL OTHER LINKS ARE ONE-WAY and leave the intersection.
            return true;
        }

        /// <summary>
        /// A left turn under right-hand driving, or a right turn under left-hand driving, crosses
        /// the opposing lanes. Any other driving side never counts.
        /// </summary>
        private bool CrossableTurn()
        {
            if (this.DrivingSide == DrivingSide.Right && this.TurnLeft) return true;
            if (this.DrivingSide == DrivingSide.Left && this.TurnRight) return true;
            return false;
        }

		/// <summary>
		/// Returns the end points of each side link classified on the requested side.
		/// OtherHeadings[i] is paired with OtherLinks[i]. The result is an empty list when nothing
		/// matches, and any other direction throws ArgumentException.
		/// </summary>
		public List<Pair<LatLon, LatLon>> GetLeftOrRightStreetLinks(MovementType turnDir)
		{
			if (turnDir == MovementType.Left || turnDir == MovementType.Right)
			{
				var result = new List<Pair<LatLon, LatLon>>();
				for (int i = 0; i < OtherLinks.Count; ++i)
				{
					StreetLink streetLink = OtherLinks[i];
					double heading = OtherHeadings[i];

					if (turnDir == MovementType.Left && IsLeftStreet(streetLink, heading))
					{
						result.Add(new Pair<LatLon, LatLon>(streetLink.FirstPoint, streetLink.LastPoint));
					}
					if (turnDir == MovementType.Right && IsRightStreet(streetLink, heading))
					{
						result.Add(new Pair<LatLon, LatLon>(streetLink.FirstPoint, streetLink.LastPoint));
					}
				}
				return result;
			}
			throw new ArgumentException("GetSideLinksOfTurnType Accepts only \"MovementType.Left\" or \"MovementType.Right\".");
		}

		/// <summary>
		/// Looks only at the first side link that matches the requested side. It returns true when
		/// that link lacks the MANEUVER flag, and false when no link matches.
		/// </summary>
		internal bool LeftOrRightStreetLinkIsSafeToCount(MovementType turnDir)
		{
			if (turnDir == MovementType.Left || turnDir == MovementType.Right)
			{
				for (int i = 0; i < OtherLinks.Count; ++i)
				{
					StreetLink streetLink = OtherLinks[i];
					double heading = OtherHeadings[i];

					if ((turnDir == MovementType.Left && IsLeftStreet(streetLink, heading))
						|| (turnDir == MovementType.Right && IsRightStreet(streetLink, heading)))
					{
						return !streetLink.Flags.MANEUVER;
					}
				}
				return false;
			}
			throw new ArgumentException("GetSideLinksOfTurnType Accepts only \"MovementType.Left\" or \"MovementType.Right\".");
		}

        /// <summary>
        /// A link passes the name test if no left street name is set, or if the link's street
        /// carries that primary name. All headings are then rotated so that the reverse of
        /// EntryHeading becomes 0. For example, with entry 0, normalization is 180, exit 90 becomes
        /// 270 and a side link at 270 becomes 90. Since 90 is less than 270, the link is on the
        /// left.
        /// </summary>
        internal bool IsLeftStreet(StreetLink streetLink, double heading)
        {
			if (LeftStreetName == string.Empty || streetLink.Street.IsNamed(LeftStreetNameDetails.PrimaryName))
			{
				double normalization = 360 - (this.EntryHeading + 180) % 360;
				double newOutBound = (this.ExitHeading + normalization) % 360;
				double otherLinkHeading = (heading + normalization) % 360;
				if (otherLinkHeading < newOutBound)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Same rotation as IsLeftStreet, but the link must end up above the exit heading. With
        /// entry 0 and exit 0, the exit becomes 180 and a side link at 90 becomes 270. Since 270 is
        /// greater than 180, the link is on the right.
        /// </summary>
        internal bool IsRightStreet(StreetLink streetLink, double heading)
        {
			if (RightStreetName == string.Empty || streetLink.Street.IsNamed(RightStreetNameDetails.PrimaryName))
			{
				double normalize = 360 - (this.EntryHeading + 180) % 360;
				double newOutBound = (this.ExitHeading + normalize) % 360;
				double otherLinkHeading = (heading + normalize) % 360;
				if (otherLinkHeading > newOutBound)
				{
					return true;
				}
			}
			return false;
        }

        /// <summary>
        /// Returns true of the link can be traversed to/from/through in the direction passed in, where loc is the 'from' location.
        /// </summary>
        internal static bool LinkCanBeTraversedFromHere(StreetLink link, VehicleType type, LatLon loc)
        {
            // && binds tighter than ||. A link qualifies when it is two-way, when it is 'T' and
            // ends here, or when it is 'F' and starts here. These are the cases in which travel
            // leaves the junction along the link.
            bool lookThroughFlags = (link.Flags.DIR_TRAVEL == 'B' || link.Flags.DIR_TRAVEL == 'T' && link.LastPoint == loc || link.Flags.DIR_TRAVEL == 'F' && link.FirstPoint == loc);
            if (!lookThroughFlags) return false;
            // Passing the direction test is not enough. The link must also look like a road, or be
            // a pedestrian link when the vehicle is a pedestrian.
            return link.Flags.DoesLookLikeRoad || (type == VehicleType.Pedestrian && link.Flags.AR_PEDEST);  // roads & pedestrian streets can always be traversed         
        }

        internal bool LinkCanBeTraversedFromHere(StreetLink link)
        {
            // The vehicle type falls back to Any when there is no intersection, no routing object,
            // or a zero native pointer. In that case VehicleSpec is never read.
            return LinkCanBeTraversedFromHere(link, this.Intersection == null || this.Intersection.routing == null || this.Intersection.routing.RoutingPtr == IntPtr.Zero ? VehicleType.Any : this.Intersection.routing.VehicleSpec.VehicleType, this.loc);
        }

		/// <summary>
		/// Walks forward from outbound for at most 10 links, because the decrement comes after the
		/// test. It returns the first non-empty name found on a link flagged as neither INTERINTER
		/// nor RAMP, or an empty string if there is none.
		/// </summary>
		internal string GetTargetStreetName()
		{
			string name = null;
			DirectionLink link = this.outbound;
			int linksLeft = 10;
			while (name == null && link != null && linksLeft-- > 0)
			{
				if (!string.IsNullOrEmpty(link.Name))
				{
					var flags = link.Flags;
					if (!flags.INTERINTER && !flags.RAMP)
						name = link.Name;
				}
				link = link.Next;
			}
			return name ?? string.Empty;
		}

		/// <summary>
		/// Counts side links that LinkCanBeTraversedFromHere accepts. The count is 0 when
		/// OtherLinks is empty.
		/// </summary>
		internal int NumberOfTraversableOtherLinks()
		{
			int count = 0;
            foreach (StreetLink streetLink in OtherLinks)
            {
                if (this.LinkCanBeTraversedFromHere(streetLink))
                {
                    count++;
                }

            }
			return count;
		}

        #endregion

        /// <summary>
        /// Extra state attached to a description. Five yes/no values are packed into one byte, and
        /// the two indexes stay -1 until they are assigned.
        /// </summary>
        internal class DescriptionVars
        {
            internal List<NativeInterop.DirectionBuilder.LinkHeading> Entries;
            private byte varFlags;
            public int FirstIndex = -1;
            public int SecondIndex = -1;

            private byte GetFlagMask(VarFlagBit bit)
            {
                return (byte)(1 << (int)bit);
            }

            public bool NoTwoWayLinks
            {
                get { return (varFlags & GetFlagMask(VarFlagBit.NoTwoWayLinks)) != 0; }
                set
                {
                    if (value)
                        varFlags |= GetFlagMask(VarFlagBit.NoTwoWayLinks);
                    else
                        varFlags &= (byte)~GetFlagMask(VarFlagBit.NoTwoWayLinks);
                }
            }

            public bool HasSameNameLink
            {
                get { return (varFlags & GetFlagMask(VarFlagBit.HasSameNameLink)) != 0; }
                set
                {
                    if (value)
                        varFlags |= GetFlagMask(VarFlagBit.HasSameNameLink);
                    else
                        varFlags &= (byte)~GetFlagMask(VarFlagBit.HasSameNameLink);
                }
            }

            public bool IsHighway
            {
                get { return (varFlags & GetFlagMask(VarFlagBit.IsHighway)) != 0; }
                set
                {
                    if (value)
                        varFlags |= GetFlagMask(VarFlagBit.IsHighway);
                    else
                        varFlags &= (byte)~GetFlagMask(VarFlagBit.IsHighway);
                }
            }

            public bool SegmentOnComp
            {
                get { return (varFlags & GetFlagMask(VarFlagBit.SegmentOnComp)) != 0; }
                set
                {
                    if (value)
                        varFlags |= GetFlagMask(VarFlagBit.SegmentOnComp);
                    else
                        varFlags &= (byte)~GetFlagMask(VarFlagBit.SegmentOnComp);
                }
            }

            public bool IsThroughStreet
            {
                get { return (varFlags & GetFlagMask(VarFlagBit.IsThroughStreet)) != 0; }
                set
                {
                    if (value)
                        varFlags |= GetFlagMask(VarFlagBit.IsThroughStreet);
                    else
                        varFlags &= (byte)~GetFlagMask(VarFlagBit.IsThroughStreet);
                }
            }

            /// <summary>
            /// Each ordinal is a bit position in varFlags, so 5 of the 8 bits are used.
            /// IsThroughStreet, ordinal 4, has mask 16.
            /// </summary>
            private enum VarFlagBit
            {
                NoTwoWayLinks,
                HasSameNameLink,
                IsHighway,
                SegmentOnComp,
                IsThroughStreet
            }
        }
    }
}
