/*
 * Movement built from an FFRampMovementEvent that keeps the exit side and exit number and reports
 * the take-exit direction key.
 */
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Routing
{
    [Internal.JSONSerializable]
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    public class FFRampMovement : RampMovement
    {
        internal FFRampMovement(FFRampMovementEvent ev)
            : base(ev)
        {
            // Only two values result: Left for a left exit and None otherwise, so a right exit is
            // not marked here.
            if (ev.LeftExit)
                Direction = TurnDirection.Left;
            else
                Direction = TurnDirection.None;

            // Copied as is, so a default event yields an empty string rather than null.
            ExitNumber = ev.ExitNumber;
        }

        FFRampMovement()
        {
        }

        [Internal.Serialize]
        public TurnDirection Direction { get; private set; }
        [Internal.Serialize]
        public string ExitNumber { get; private set; }

        protected internal override string XmlDirectionId
        {
            get
            {
                return "gb_take_exit";
            }
        }
    }
}
