
/*
 * Base event for ramp steps that derives a left or right turn flag for the ramp from the
 * intersection's turn data.
 */
namespace Zennetia.SyraLor.Routing
{
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    [Internal.JSONSerializable]
    abstract class RampMovementEvent : MovementEvent
    {
        protected RampMovementEvent()
        {
        }

        public RampMovementEvent(IntersectionDescription intr, Directions directions)
            : base(intr, directions)
        {
        }

        public MovementType TurnDirection
        {
            get
            {
                // When exactly one turn flag is set, it decides. When both or neither are set, the
                // turn angle decides: matching only the maximum left angle gives Left, and
                // matching only the maximum right angle gives Right. Anything else, including
                // matching both, stays None.
                MovementType TurnType = MovementType.None;

                if (inter.TurnLeft && !inter.TurnRight)
                    TurnType = MovementType.Left;
                else if (inter.TurnRight && !inter.TurnLeft)
                    TurnType = MovementType.Right;
                else if (inter.TurnAngle == inter.MaxLeftTurnAngle && inter.TurnAngle != inter.MaxRightTurnAngle)
                    TurnType = MovementType.Left;
                else if (inter.TurnAngle == inter.MaxRightTurnAngle && inter.TurnAngle != inter.MaxLeftTurnAngle)
                    TurnType = MovementType.Right;

                return TurnType;
            }
        }
    }
}
