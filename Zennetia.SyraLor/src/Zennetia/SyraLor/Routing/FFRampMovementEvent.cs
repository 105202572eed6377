/*
 * Holds the exit side and exit number for a ramp step, derives its movement flags and creates the
 * matching FFRampMovement, which copies both values.
 */
namespace Zennetia.SyraLor.Routing
{
    [Internal.Unobfuscated]
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    [Internal.JSONSerializable]
    class FFRampMovementEvent : RampMovementEvent
    {
        [Internal.Serialize]
        public bool LeftExit = false;

        [Internal.Serialize]
        public string ExitNumber = "";

        public FFRampMovementEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }

        protected FFRampMovementEvent()
        {
        }

        internal override MovementType GetMovementType()
        {
            // The conditional binds looser than |, so a left exit yields RampMovement alone. Any
            // other exit yields RampMovement | ExitRamp plus the flag from TurnDirection, e.g.
            // RampMovement | ExitRamp | Right.
            MovementType type = MovementType.RampMovement | (LeftExit ? 0 : MovementType.ExitRamp | TurnDirection);
            return type;
        }

        public override Movement CreateMovement()
        {
            // The created movement is also kept in m_Direction before it is returned.
            m_Direction = new FFRampMovement(this);
            return (Movement)m_Direction;
        }
    }
}
