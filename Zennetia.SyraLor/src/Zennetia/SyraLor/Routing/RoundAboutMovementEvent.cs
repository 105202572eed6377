/*
 * Roundabout movement event that holds the exit number, the entry intersection and a turn
 * direction, and builds the matching RoundAboutMovement. The entry is serialized only in
 * navigation mode. CreateMovement stores the new movement in m_Direction and also returns it. Its
 * constructor copies ExitNumber and TurnDirection, so both must be set before CreateMovement is
 * called.
 */
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [Unobfuscated,IncludeAllMembers(AllMembers=true),JSONSerializable]
    internal class RoundAboutMovementEvent : MovementEvent
    {
        [Serialize]
        public int ExitNumber;

        [Serialize(OnlyIf=GeoStreamMode.Navigation)]
        public IntersectionDescription Entry;
        
        protected RoundAboutMovementEvent()
        {
        }

        public RoundAboutMovementEvent(IntersectionDescription entry, IntersectionDescription intr, Directions directions) : base(intr, directions)
        {
            Entry = entry;
        }

        internal RoundAboutTurnDirection TurnDirection { get; set; }

        /// <summary>
        /// True only for Left, Right, None and UTurn; any other value gives false.
        /// </summary>
        internal bool HasDefiniteTurnDirection {
            get {
                return TurnDirection == RoundAboutTurnDirection.Left ||
                       TurnDirection == RoundAboutTurnDirection.Right ||
                       TurnDirection == RoundAboutTurnDirection.None ||
                       TurnDirection == RoundAboutTurnDirection.UTurn;
            }
        }

        internal override MovementType GetMovementType()
        {
            // We want to keep exit number for compatability if possible
            return MovementType.Roundabout | (MovementType) ExitNumber;
        }

        public override Movement CreateMovement()
        {
            m_Direction = new RoundAboutMovement(this);
            return (Movement)m_Direction;
        }
    }
}
