/*
 * Event for a ramp step flagged as joining a freeway together with the ramp's turn direction; it
 * creates an SFRampMovement and keeps it in m_Direction.
 */
namespace Zennetia.SyraLor.Routing
{
    [Internal.JSONSerializable]
    [Internal.Unobfuscated]
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    class SFRampMovementEvent : RampMovementEvent
    {
        protected SFRampMovementEvent()
        {
        }

        public SFRampMovementEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }

        internal override MovementType GetMovementType()
        {
            // TurnDirection adds Left, Right or nothing, e.g. JoinFreeway | Left for a ramp taken
            // to the left.
            return MovementType.JoinFreeway | TurnDirection;
        }

        public override Movement CreateMovement()
        {
            m_Direction = new SFRampMovement(this);
            return (Movement)m_Direction;
        }
    }
}
