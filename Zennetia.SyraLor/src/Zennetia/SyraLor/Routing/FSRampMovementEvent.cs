
/*
 * Describes a ramp exit with a left-exit flag and an exit number, both serialized. It derives its
 * movement type from these and creates an FSRampMovement that wraps the event.
 */
namespace Zennetia.SyraLor.Routing
{
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    [Internal.Unobfuscated]
    [Internal.JSONSerializable]
    class FSRampMovementEvent : RampMovementEvent
    {
        [Internal.Serialize]
        public bool LeftExit = false;

        [Internal.Serialize]
        public string ExitNumber = "";

        public IntersectionDescription interDesc;

        public FSRampMovementEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }

        protected FSRampMovementEvent()
        {
        }

        /// <summary>
        /// With LeftExit true the result is only Exit; with it false and TurnDirection Right, it is
        /// Exit | ExitRamp | Right.
        /// </summary>
        internal override MovementType GetMovementType()
        {
            // Same flag rule as the freeway ramp, but based on Exit instead of RampMovement.
            MovementType type = MovementType.Exit | (LeftExit ? 0 : MovementType.ExitRamp | TurnDirection);
            return type;
        }

        public override Movement CreateMovement()
        {
            // The new movement is kept in m_Direction before being returned, so the event holds a
            // reference to it.
            m_Direction = new FSRampMovement(this);
            return (Movement)m_Direction;
        }
    }
}
