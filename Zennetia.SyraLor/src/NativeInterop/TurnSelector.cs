/*
 * Decides whether a maneuver at an intersection is announced as a left turn, a right turn, both or
 * neither, and returns the answer as a SideFlags pair. ChooseTurn seeds the pair from the
 * description's own TurnLeft and TurnRight. It then lets HandleOffStreetTurn settle off-street and
 * overlay cases first. After that it either compares the turn with the through road's heading or
 * tests the left side and then the right side for a significant turn. TurnContext wraps a shared
 * IntersectionDescription with a few caller-set fields, and HandleOffStreetTurn may rewrite
 * ThroughLink and ChangesName before the later steps read them. Angles are signed, with negative
 * meaning left.
 */
namespace NativeInterop
{
    internal class TurnSelector
    {

        /// <summary>
        /// Lower bound used by IsSignificantTurn, compared after the angle has been normalised so
        /// that the tested side is positive.
        /// </summary>
        internal const short ShortTurnThreshold = 11;
        /// <summary>
        /// Degrees beyond which a turn counts as sharp in IsSignificantTurn and
        /// HandleOffStreetTurn.
        /// </summary>
        internal const short SharpTurnAngle = 30;
        /// <summary>
        /// Used by DecideTurnSide at three-way junctions to tell whether the opposite side already
        /// has a turn wider than this.
        /// </summary>
        internal const short WideTurnAngle = 30;
        public static SideFlags ChooseTurn(TurnContext context)
        {
            // Both flags start as the description's own TurnLeft and TurnRight, so any path below
            // that leaves a side unwritten keeps that seed.
            NativeInterop.TurnSelector.SideFlags result = new NativeInterop.TurnSelector.SideFlags();
            result.LeftTurn = context.TurnsLeft;
            result.RightTurn = context.TurnsRight;
            bool isThroughStreet = context.IsThroughStreet;
            Zennetia.SyraLor.Routing.DirectionLink outboundLink = context.OutboundLink;
            Zennetia.SyraLor.Routing.DirectionLink inboundLink = context.InboundLink;
            Zennetia.SyraLor.Routing.IntersectionAppearance appearance = context.Appearance;
            // The ^ binds tighter than &&, so this needs exactly one of the two links to be off
            // street, the pair to sit next to an overlay, and the appearance to not be a real
            // intersection.
            bool overlayOffStreet = outboundLink.OffStreet ^ inboundLink.OffStreet && NativeInterop.ProxyIntersection.IsOverlayAdjacent(appearance, outboundLink, inboundLink) && !appearance.isRealIntersection();
            // A true return ends the choice here. A false return may still have cleared
            // ThroughLink and ChangesName, which is why ThroughLink is read from the context only
            // after this call.
            if (NativeInterop.TurnSelector.HandleOffStreetTurn(context, overlayOffStreet, result, context.TurnAngle))
            {
                return result;
            }
            // Off a through street with a known through link, the side is whichever side of that
            // link the turn lies on. Otherwise left is tested before right, and at most one side
            // goes through DecideTurnSide.
            if (!isThroughStreet && context.ThroughLink != null)
            {
                NativeInterop.TurnSelector.ChooseByThroughLink(context, result);
            }
            else if (NativeInterop.TurnSelector.IsSignificantTurn(context, Zennetia.SyraLor.Navigation.TurnDirection.Left))
            {
                NativeInterop.TurnSelector.DecideTurnSide(context, Zennetia.SyraLor.Navigation.TurnDirection.Left, result);
            }
            else if (NativeInterop.TurnSelector.IsSignificantTurn(context, Zennetia.SyraLor.Navigation.TurnDirection.Right))
            {
                NativeInterop.TurnSelector.DecideTurnSide(context, Zennetia.SyraLor.Navigation.TurnDirection.Right, result);
            }
            return result;
        }

        /// <summary>
        /// Two independent flags, so a result can name left, right, both or neither.
        /// </summary>
        internal class SideFlags
        {
            public bool LeftTurn;

            public bool RightTurn;

            public SideFlags()
            {
            }

            public void SwapSides()
            {
                bool leftTurn = this.LeftTurn;
                this.LeftTurn = this.RightTurn;
                this.RightTurn = leftTurn;
            }

            /// <summary>
            /// Only Left and Right are handled; any other TurnDirection leaves both flags as they
            /// are. Writing false clears a seeded flag.
            /// </summary>
            public void SetSide(Zennetia.SyraLor.Navigation.TurnDirection turnDirection, bool value)
            {
                if (turnDirection == Zennetia.SyraLor.Navigation.TurnDirection.Left)
                {
                    this.LeftTurn = value;
                    return;
                }
                if (turnDirection == Zennetia.SyraLor.Navigation.TurnDirection.Right)
                {
                    this.RightTurn = value;
                }
            }
        }

        /// <summary>
        /// Most properties read the IntersectionDescription live on each access, so it must be set
        /// before use, and changes made to it through the context are seen by later reads.
        /// ThroughLink, LinkCount, ChangeHwy and APOffStreet are separate values that the caller
        /// sets.
        /// </summary>
        internal class TurnContext
        {

            public TurnContext()
            {
            }

            public bool IsThroughStreet
            {
                get
                {
                    return this.IntersectionDescription.descrVars.IsThroughStreet;
                }
            }

            private Zennetia.SyraLor.Routing.IntersectionDescription _intersectionDescription;

            public Zennetia.SyraLor.Routing.IntersectionDescription IntersectionDescription
            {
                get
                {
                    return this._intersectionDescription;
                }
                set
                {
                    this._intersectionDescription = value;
                }
            }

            private NativeInterop.DirectionBuilder.LinkHeading _throughLink;

            public NativeInterop.DirectionBuilder.LinkHeading ThroughLink
            {
                get
                {
                    return this._throughLink;
                }
                set
                {
                    this._throughLink = value;
                }
            }

            public Zennetia.SyraLor.Routing.DirectionLink InboundLink
            {
                get
                {
                    return this.IntersectionDescription.inbound;
                }
            }

            public double TurnAngle
            {
                get
                {
                    return this.IntersectionDescription.TurnAngle;
                }
            }

            public Zennetia.SyraLor.Routing.DirectionLink OutboundLink
            {
                get
                {
                    return this.IntersectionDescription.outbound;
                }
            }

            private int _linkCount;

            public int LinkCount
            {
                get
                {
                    return this._linkCount;
                }
                set
                {
                    this._linkCount = value;
                }
            }

            public Zennetia.SyraLor.Routing.IntersectionAppearance Appearance
            {
                get
                {
                    return this.IntersectionDescription.IntersectionAppearance;
                }
            }

            public bool ChangesName
            {
                get
                {
                    return this.IntersectionDescription.ChangesName;
                }
            }

            public bool HasSameNameLink
            {
                get
                {
                    return this.IntersectionDescription.descrVars.HasSameNameLink;
                }
            }

            public double MinTurnAngle
            {
                get
                {
                    return this.IntersectionDescription.MinTurn;
                }
            }

            private bool _changeHwy;

            public bool ChangeHwy
            {
                get
                {
                    return this._changeHwy;
                }
                set
                {
                    this._changeHwy = value;
                }
            }

            public double MaxLeftTurn
            {
                get
                {
                    return this.IntersectionDescription.MaxLeftTurnAngle;
                }
            }

            public bool OtherSameNameExists
            {
                get
                {
                    return this.IntersectionDescription.HasOtherSameName;
                }
            }

            public bool MultiDigitToSingleDigit
            {
                get
                {
                    return this.IntersectionDescription.MultiDigitToSingleDigitStreetLink;
                }
            }

            public double MaxRightTurn
            {
                get
                {
                    return this.IntersectionDescription.MaxRightTurnAngle;
                }
            }

            private bool _apOffStreet;

            public bool APOffStreet
            {
                get
                {
                    return this._apOffStreet;
                }
                set
                {
                    this._apOffStreet = value;
                }
            }

            public bool TurnsRight
            {
                get
                {
                    return this.IntersectionDescription.TurnRight;
                }
            }

            public bool TurnsLeft
            {
                get
                {
                    return this.IntersectionDescription.TurnLeft;
                }
            }
        }

        public TurnSelector()
        {
        }


		/// <summary>
		/// Returns true when the turn toward the given side is marked enough to announce. A through
		/// street that has a through link never qualifies.
		/// </summary>
		private static bool IsSignificantTurn(TurnContext context, Zennetia.SyraLor.Navigation.TurnDirection direction)
		{
			bool isThroughStreet = context.IsThroughStreet;
			double turnAngle = context.TurnAngle;
			Zennetia.SyraLor.Routing.DirectionLink inboundLink = context.InboundLink;
			Zennetia.SyraLor.Routing.DirectionLink outboundLink = context.OutboundLink;
			int linkCount = context.LinkCount;
			Zennetia.SyraLor.Routing.IntersectionAppearance appearance = context.Appearance;
			bool changesName = context.ChangesName;
			bool hasSameNameLink = context.HasSameNameLink;
			double minTurnAngle = context.MinTurnAngle;
			bool changeHwy = context.ChangeHwy;
			NativeInterop.DirectionBuilder.LinkHeading throughLink = context.ThroughLink;
			Zennetia.SyraLor.Routing.IntersectionDescription intersectionDescription = context.IntersectionDescription;
            if (direction == Zennetia.SyraLor.Navigation.TurnDirection.Left)
            {
                // Negating both values makes the tested side positive, so one set of right-side
                // thresholds serves both sides: a left turn of -45 becomes 45.
                turnAngle *= -1.0;
                minTurnAngle *= -1.0;
            }
            if (!isThroughStreet || throughLink == null)
            {
                // Angles of 11 degrees or less are never significant.
                if (turnAngle > ShortTurnThreshold)
                {
					Zennetia.SyraLor.Routing.Intersection.Link sourceLink = outboundLink.SourceLink;
                    // Passes unless all three of these hold: the outbound link ends at an
                    // endpoint, its source is the inbound link itself, and the appearance is a
                    // real intersection.
                    if (!outboundLink.ToAppearance.IsEndPoint() || sourceLink.LinkId != inboundLink.LinkId || (!appearance.isRealIntersection()))
                    {
                        // Needs a reason to mention the turn: a name change, an INTERINTER or RAMP
                        // outbound source, more than 135 degrees onto a MULTIDIGIT link, or, off a
                        // through street, a same-name link or an angle over 30.
                        if (changesName || sourceLink.Flags.INTERINTER || sourceLink.Flags.RAMP || ((turnAngle > 135.0 && sourceLink.Flags.MULTIDIGIT) || (hasSameNameLink && !isThroughStreet) || ((turnAngle > SharpTurnAngle) && (!isThroughStreet))))
                        {
                            // The | binds tighter than &&, so linkCount must exceed 2 and at least
                            // one of these must hold: the turn differs from the minimum turn at
                            // three decimals, the minimum exceeds 28, or ChangeHwy is set.
                            // Example: a 20-degree ramp turn at a three-link junction whose
                            // minimum turn is also 20, with no highway change, fails here.
                            if (((System.Math.Round(turnAngle, 3) != System.Math.Round(minTurnAngle, 3)) || (minTurnAngle > 28.0)) | changeHwy && linkCount > 2)
                            {
                                // Last, another traversable link must exist, or the turn must
                                // exceed 30 degrees.
                                if (((intersectionDescription.NumberOfTraversableOtherLinks() > 0) || (turnAngle > SharpTurnAngle)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// maxSideTurn is the maximum turn on the requested side and maxOppositeTurn the maximum on the
		/// opposite side, both sign-normalised like turnAngle. For Left, maxSideTurn = -MaxLeftTurn and
		/// maxOppositeTurn = -MaxRightTurn.
		/// </summary>
		private static void DecideTurnSide(TurnContext context, Zennetia.SyraLor.Navigation.TurnDirection direction, SideFlags sides)
		{
			bool isThroughStreet = context.IsThroughStreet;
			double turnAngle = context.TurnAngle;
			NativeInterop.DirectionBuilder.LinkHeading throughLink = context.ThroughLink;
			Zennetia.SyraLor.Routing.Intersection.Link inboundSource = context.InboundLink.SourceLink;
			Zennetia.SyraLor.Routing.Intersection.Link outboundSource = context.OutboundLink.SourceLink;
			var linkCount = context.LinkCount;
			bool changesName = context.ChangesName;
			bool hasSameNameLink = context.HasSameNameLink;
			bool changeHwy = context.ChangeHwy;
			double maxLeftTurn = context.MaxLeftTurn;
			bool otherSameNameExists = context.OtherSameNameExists;
			bool multiDigitToSingleDigit = context.MultiDigitToSingleDigit;
			double maxRightTurn = context.MaxRightTurn;
			// Several rules below apply only when neither source link is off street.
			bool bothOnStreet = !outboundSource.IsOffStreet && !inboundSource.IsOffStreet;
            double maxSideTurn;
            double maxOppositeTurn;
            if (direction == Zennetia.SyraLor.Navigation.TurnDirection.Left)
            {
                turnAngle *= -1.0;
                maxSideTurn = -maxLeftTurn;
                maxOppositeTurn = -maxRightTurn;
            }
            else
            {
                maxSideTurn = maxRightTurn;
                maxOppositeTurn = maxLeftTurn;
            }
            // A turn of at least 85 degrees onto a new name between on-street links is always
            // announced.
            if ((turnAngle >= 85.0) && changesName && bothOnStreet)
            {
                sides.SetSide(direction, true);
                return;
            }
            // With four or more links this branch runs in any of these cases: a wider turn exists
            // on this side by over a degree with both links on street, the MULTIDIGIT flag differs
            // between inbound and outbound, or a MULTIDIGIT inbound leads to an INTERINTER
            // outbound.
            if ((linkCount >= 4) && ((((maxSideTurn - turnAngle) > 1.0) && bothOnStreet) || ((!inboundSource.Flags.MULTIDIGIT && outboundSource.Flags.MULTIDIGIT) || (inboundSource.Flags.MULTIDIGIT && !outboundSource.Flags.MULTIDIGIT) || (inboundSource.Flags.MULTIDIGIT && outboundSource.Flags.INTERINTER))))
            {
                if ((otherSameNameExists || hasSameNameLink))
                {
                    sides.SetSide(direction, true);
                    return;
                }
                // Each link gets an equal share of 180 degrees. The division is on integers, so 4
                // links give 45 and 7 links give 25, not 25.7.
                double sectorWidth = 180 / linkCount;
                if (multiDigitToSingleDigit)
                {
                    // Shrinks the angle before the sector test: a 60-degree turn becomes 40 and so
                    // stays inside the 45-degree sector of a four-link junction.
                    turnAngle /= 1.5;
                }
                // A turn inside the sector returns without writing anything, which leaves the
                // seeded flag unchanged.
                if (System.Math.Abs(turnAngle) > sectorWidth)
                {
                    sides.SetSide(direction, true);
                }
                return;
            }
            if (linkCount == 3)
            {
                // At a three-way junction, a turn more than a degree short of the sharpest turn on
                // its side is cleared.
                if (System.Math.Abs(turnAngle - maxSideTurn) > 1.0)
                {
                    sides.SetSide(direction, false);
                    return;
                }
                // Also cleared is a turn under 35 degrees when the opposite side's maximum lies
                // below -30 in this normalised scale, unless a same-name link exists.
                if (turnAngle < 35.0 && maxOppositeTurn < -WideTurnAngle && !hasSameNameLink)
                {
                    sides.SetSide(direction, false);
                    return;
                }
            }
            // Every remaining case writes the flag. It is true only off a through street, with a
            // highway change or no through link, and with both links on street.
            sides.SetSide(direction, ((!isThroughStreet && (changeHwy || throughLink == null)) && bothOnStreet));
		}

		/// <summary>
		/// Sets exactly one side: left when the turn angle is smaller than the heading difference
		/// from the inbound end to the through link, otherwise right. Example: with the through
		/// link at 10, a turn at -40 gives left, a turn at 20 gives right, and an equal angle gives
		/// right.
		/// </summary>
		private static void ChooseByThroughLink(TurnContext context, SideFlags sides)
		{
			double turnAngle = context.TurnAngle;
			NativeInterop.DirectionBuilder.LinkHeading throughLink = context.ThroughLink;
			Zennetia.SyraLor.Routing.DirectionLink inboundLink = context.InboundLink;
            double throughHeadingDiff = Zennetia.SyraLor.MathUtil.HeadingDiff(inboundLink.EndHeading, throughLink.Heading);
			if (turnAngle < throughHeadingDiff)
			{
				sides.LeftTurn = true;
				sides.RightTurn = false;
				return;
			}
			sides.RightTurn = true;
			sides.LeftTurn = false;
		}

		private static bool HandleOffStreetTurn(TurnContext context, bool overlayOffStreet, SideFlags sides, double turnAngle)
		{
			// An overlay next to a qualifying stop is not handled here. The through link is
			// dropped and ChangesName is cleared on the shared description, and returning false
			// sends ChooseTurn on to the general rules, which then see these changes.
			if ((context.Appearance is Zennetia.SyraLor.Routing.OverlayIntersectionAppearance) && NativeInterop.TurnSelector.IsStopAdjacentAppearance(context.Appearance))
			{
				context.ThroughLink = null;
				context.IntersectionDescription.ChangesName = false;
				return false;
			}
			Zennetia.SyraLor.Navigation.TurnDirection turnDirection = Zennetia.SyraLor.Navigation.TurnDirection.Right;
			// From here on the angle is positive and its sign is kept in turnDirection.
			if (turnAngle < 0.0)
			{
				turnAngle *= -1.0;
				turnDirection = Zennetia.SyraLor.Navigation.TurnDirection.Left;
			}
			// For APOffStreet, only turns over 30 degrees set their side. True is returned either
			// way, so smaller turns keep the seeded flags.
			if (context.APOffStreet)
			{
				if (((turnAngle > SharpTurnAngle)))
				{
					sides.SetSide(turnDirection, true);
				}
				return true;
			}
			if (overlayOffStreet)
			{
				// An overlay off-street transition always sets the side. The name change is
				// recorded unless the outbound link ends at an endpoint.
				if (!context.OutboundLink.ToAppearance.IsEndPoint())
				{
					context.IntersectionDescription.ChangesName = true;
				}
				sides.SetSide(turnDirection, true);
				return true;
			}
			return false;
		}

        /// <summary>
        /// True when exactly one of the two links is off street and the off-street side does not
        /// meet a stop appearance, meaning the from link's end or the to link's start.
        /// </summary>
        private static bool IsOffStreetTransition(Zennetia.SyraLor.Routing.DirectionLink fromLink, Zennetia.SyraLor.Routing.DirectionLink toLink)
        {
            bool fromOffStreet = fromLink.OffStreet;
            bool toOffStreet = toLink.OffStreet;
            if (fromOffStreet ^ toOffStreet)
            {
                if (fromOffStreet && !(fromLink.ToAppearance is Zennetia.SyraLor.Routing.StopIntersectionAppearance))
                {
                    return true;
                }
                if (toOffStreet && !(toLink.m_From is Zennetia.SyraLor.Routing.StopIntersectionAppearance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only for a non-real appearance whose route or terminal side is a stop
        /// reached by an off-street link while the other side is on street. That stop must also
        /// have a directions address or share the proxy's primary name.
        /// </summary>
        internal static bool IsStopAdjacentAppearance(Zennetia.SyraLor.Routing.IntersectionAppearance appearance)
        {
            if (appearance.isRealIntersection())
            {
                return false;
            }
            Zennetia.SyraLor.Routing.IntersectionAppearance route = appearance.Route;
			NativeInterop.ProxyIntersection proxyIntersection = appearance.Inter as NativeInterop.ProxyIntersection;
            Zennetia.SyraLor.Routing.Intersection terminalIntersection = proxyIntersection.GetTerminalIntersection();
            if (route is Zennetia.SyraLor.Routing.StopIntersectionAppearance || terminalIntersection is Zennetia.SyraLor.Routing.StopIntersection)
            {
                Zennetia.SyraLor.Routing.Intersection.Link routeLink = route.UnderlyingIntersectionLinkTo(appearance);
                Zennetia.SyraLor.Routing.Intersection.Link terminalLink = proxyIntersection.LinkTo(terminalIntersection);
                // The route side is checked first, and the terminal side only when the route case
                // does not apply.
                if (route is Zennetia.SyraLor.Routing.StopIntersectionAppearance && routeLink.IsOffStreet && !terminalLink.IsOffStreet)
                {
                    Zennetia.SyraLor.Routing.StopIntersection routeStop = route.Inter as Zennetia.SyraLor.Routing.StopIntersection;
                    return routeStop.DirectionsGenerationAddress != null || routeStop.HasSamePrimaryName(proxyIntersection);
                }
                if (terminalIntersection is Zennetia.SyraLor.Routing.StopIntersection && terminalLink.IsOffStreet && !routeLink.IsOffStreet)
                {
                    Zennetia.SyraLor.Routing.StopIntersection terminalStop = terminalIntersection as Zennetia.SyraLor.Routing.StopIntersection;
                    return terminalStop.DirectionsGenerationAddress != null || terminalStop.HasSamePrimaryName(proxyIntersection);
                }
            }
            return false;
        }


		/// <summary>
		/// Builds the answer by OR-ing independent tests, so any one of them makes the turn
		/// ambiguous.
		/// </summary>
		internal static bool IsAmbiguousTurn(Zennetia.SyraLor.Routing.IntersectionDescription description, int linkCount, double turnAngle)
		{
			bool ambiguous = false;
			Zennetia.SyraLor.Routing.Intersection.Link outboundSource = description.outbound.SourceLink;
			Zennetia.SyraLor.Routing.Intersection.Link inboundSource = description.inbound.SourceLink;
			bool bothOnStreet = !outboundSource.IsOffStreet && !inboundSource.IsOffStreet;
            if (NativeInterop.ProxyIntersection.IsOverlayAdjacent(description.IntersectionAppearance, description.outbound, description.inbound))
            {
				// Next to an overlay, only a near U-turn of over 170 degrees back along the same
				// on-street link counts. This test reads the description's TurnAngle, not the
				// parameter.
				ambiguous |= (outboundSource.LinkId == inboundSource.LinkId && !outboundSource.IsOffStreet && !inboundSource.IsOffStreet && System.Math.Abs(description.TurnAngle) > 170.0);
			}
			else
			{
				// Otherwise the turn is ambiguous when the other links plus one account for
				// linkCount and both links are on street.
				ambiguous |= ((description.OtherLinks.Count + 1 == linkCount) & bothOnStreet);
			}
			// The thresholds below apply to the product of turnAngle and DrivingSide. Since -110
			// is below -100 and -90, the narrower cases only add products between -110 and -90: a
			// product of -95 is ambiguous only at a three-link junction with one non-MULTIDIGIT
			// traversable other link.
			if ((outboundSource.Flags.MULTIDIGIT && inboundSource.Flags.MULTIDIGIT && !description.ChangesName) & bothOnStreet)
			{
				if ((linkCount == 3 && description.OtherLinks.Count == 1 && !description.OtherLinks[0].Flags.MULTIDIGIT && description.LinkCanBeTraversedFromHere(description.OtherLinks[0])))
				{
					ambiguous |= (turnAngle * (double)description.DrivingSide < -90.0);
				}
				if (linkCount > 3 && description.HasOtherSameName && !description.descrVars.NoTwoWayLinks)
				{
					ambiguous |= (turnAngle * (double)description.DrivingSide < -100.0);
				}
				if (linkCount >= 3)
				{
					ambiguous |= (turnAngle * (double)description.DrivingSide < -110.0);
				}
			}
			return ambiguous;
		}
    }
}
