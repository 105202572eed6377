/*
 * Classifies an intersection on a route from the flags, angles and name data in an
 * IntersectionDescription, and writes the result back into that description. Classify first asks
 * NotContinuingOnSameRoad whether the inbound and outbound links differ enough to need a closer
 * look. If they do, AdvancedDirectionCheck sets the intersection type and Classify returns false.
 * A frontage-to-maneuver change is marked as a Y split. Otherwise the sharpest left and right
 * angles are each tested with CanTakeTurn to set the turn and has-side flags.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    internal class IntersectionClassifier
    {
        /// <summary>
        /// Returns false when Type was decided here, either by the advanced check or as a Y split.
        /// Returns true after the left/right flag pass, which leaves Type untouched. Assumes
        /// OtherLinks has at least one entry, since every step reads its first element.
        /// </summary>
        public static bool Classify(IntersectionDescription description)
        {
            var appearance = description.IntersectionAppearance;
            var inbound = description.inbound;
            var outbound = description.outbound;
            var maxLeftTurnAngle = description.MaxLeftTurnAngle;
            var turnAngle = description.TurnAngle;
            var maxRightTurnAngle = description.MaxRightTurnAngle;

            bool isHighway = description.descrVars.IsHighway;

            StreetLink otherLink = description.OtherLinks[0];
            // The other link counts as traversable only when the description allows it from here
            // and its own flags say it looks like a traversable road. This combined value feeds
            // the same-road test, the advanced check and both turn tests.
            bool traverseInnerRoadAtSpeed = description.LinkCanBeTraversedFromHere(otherLink);
            traverseInnerRoadAtSpeed &= otherLink.Flags.DoesLookLikeTraversableRoad;

            if (NotContinuingOnSameRoad(description, otherLink, traverseInnerRoadAtSpeed))
            {
                AdvancedDirectionCheck(description, traverseInnerRoadAtSpeed);
                return false;
            }

            if (inbound.Flags.FRONTAGE && outbound.Flags.MANEUVER)
            {
                description.Type = IntersectionType.int_YSplit;
                return false;
            }

            // A side is considered only when its sharpest angle lies more than 5 degrees to that
            // side and beyond the actual turn angle. For example, a max left of -30 with a turn
            // angle of 0 enters this branch, while a max left of -3 does not.
            if (maxLeftTurnAngle < -5 && maxLeftTurnAngle < turnAngle)
            {
                if (CanTakeTurn(isHighway, maxLeftTurnAngle, TurnDirection.Left, description, traverseInnerRoadAtSpeed))
                {
                    description.TurnRight = true;
                }
                else
                {
                    description.HasLeft = traverseInnerRoadAtSpeed;
                }

            }

            if (maxRightTurnAngle > 5 && maxRightTurnAngle > turnAngle)
            {
                if (CanTakeTurn(isHighway, maxRightTurnAngle, TurnDirection.Right, description, traverseInnerRoadAtSpeed))
                {
                    description.TurnLeft = true;
                }
                else
                {
                    description.HasRight = traverseInnerRoadAtSpeed;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides the type once the links are known not to continue the same road; the left side
        /// wins when both sides qualify. If the chosen turn passes CanTakeTurn the point is a Y
        /// split. Otherwise the INTERINTER flags decide: equal flags give continue, a flag set only
        /// on inbound gives exit, and one set only on outbound gives entry.
        /// </summary>
        private static void AdvancedDirectionCheck(IntersectionDescription description, bool traverseInnerRoadAtSpeed)
        {
            var inbound = description.inbound;
            var outbound = description.outbound;
            var maxLeftTurnAngle = description.MaxLeftTurnAngle;
            var turnAngle = description.TurnAngle;
            var maxRightTurnAngle = description.MaxRightTurnAngle;

            bool isHighway = description.descrVars.IsHighway;
            StreetLink otherLink = description.OtherLinks[0];


            var dir = TurnDirection.None;
            double angle = 0.0;
           
            if (maxLeftTurnAngle < -5 && maxLeftTurnAngle < turnAngle)
            {
                dir = TurnDirection.Left;
                angle = maxLeftTurnAngle;
            }
            else if(maxRightTurnAngle > 5 && maxRightTurnAngle > turnAngle)
            {
                dir = TurnDirection.Right;
                angle = maxRightTurnAngle;
            }
            
            // When neither side qualifies, the direction is None and the angle is 0, so the
            // product in CanTakeTurn is 0 and cannot pass 20 or 40. Only traversability and the
            // highway flag then decide the result.
            if(CanTakeTurn(isHighway, angle, dir, description, traverseInnerRoadAtSpeed))
            {
                description.Type = IntersectionType.int_YSplit;
                return;
            }

            RouteFlag inFlags = inbound.Flags;
            if( inFlags.INTERINTER == outbound.Flags.INTERINTER)
            {
                description.Type = IntersectionType.int_Continue;
            }
            else if(inFlags.INTERINTER)
            {
                description.Type = IntersectionType.int_IntersectionExit;
            }
            else
            {
                description.Type = IntersectionType.int_IntersectionEntry;
            }

        }

        private static bool NotContinuingOnSameRoad(IntersectionDescription description, StreetLink otherLink, bool in1DoesLookLikeATraversableRoad)
        {
            var inbound = description.inbound;
            var outbound = description.outbound;
            var useContracc = description.descrVars.SegmentOnComp;

            
            var inFlags = inbound.Flags;
            var outFlags = outbound.Flags;
            
            bool allAreContraAccess = inFlags.CONTRACC && outFlags.CONTRACC && otherLink.Flags.CONTRACC;
            // Under C# precedence this groups as follows: not all three links are CONTRACC;
            // MULTIDIGIT differs between inbound and outbound; ROUNDABOUT, MANEUVER and RAMP
            // match; INTERINTER matches or SegmentOnComp is set; and the outbound MULTIDIGIT flag
            // differs from the traversable value passed in.
            bool notContinuing = !allAreContraAccess && inFlags.MULTIDIGIT != outFlags.MULTIDIGIT && 
                 inFlags.ROUNDABOUT == outFlags.ROUNDABOUT && inFlags.MANEUVER == outFlags.MANEUVER && 
                 inFlags.RAMP == outFlags.RAMP && inFlags.INTERINTER == outFlags.INTERINTER | 
                 useContracc && (outFlags.MULTIDIGIT && !in1DoesLookLikeATraversableRoad || 
                 !outFlags.MULTIDIGIT & in1DoesLookLikeATraversableRoad);
                        
            //Returns true when I should check the advanced direction.
            return notContinuing;                                                                                         
        }
        
        /// <summary>
        /// Speed categories are compared twice: inbound against outbound, and outbound against the
        /// first other link. A shared name elsewhere helps keep the turn only when the second pair
        /// matches.
        /// </summary>
        internal static bool CanTakeTurn(bool isHighway, double maxTurnAngle, TurnDirection direction, IntersectionDescription description, bool in1DoesLookLikeATraversableRoad)
        {
            bool isOKToKeepAsContinue = description.HasOtherSameName;

            var outboundFlags = description.outbound.Flags;
            //Did the inbound and outbound have the same speed category?
            bool sameSpeedIn = description.inbound.Flags.SPEED_CAT == outboundFlags.SPEED_CAT;
            
            bool sameSpeedOut = outboundFlags.SPEED_CAT == description.OtherLinks[0].Flags.SPEED_CAT;

            bool changesName = description.ChangesName;

            bool chancesAreNegViable = isOKToKeepAsContinue & sameSpeedOut;

            // The turn is rejected when the other link is not traversable, on a highway, when
            // the signed angle exceeds 40 degrees, or when it exceeds 20 degrees
            // with the same inbound speed category and no name-based reason to keep it.
            // Multiplying by the direction value is meant to make a turn toward that side
            // positive.
            if (!in1DoesLookLikeATraversableRoad | isHighway ||
                maxTurnAngle * (int)direction > 40d ||
                (maxTurnAngle * (int)direction > 20d && !chancesAreNegViable && !changesName) & sameSpeedIn)
            {
                // Worked case: the other link is traversable, not on a highway, the angle times
                // direction is 30, and inbound speeds are equal. The turn is then rejected unless
                // chancesAreNegViable or changesName is true. A product of 45 is rejected in every
                // case.
                return false;
            }

            return true;
        }

    }
}
