/*
 * Movement built from an FSRampMovementEvent: it keeps a Left or None direction and the exit
 * number, and always reports the take-exit direction key, as FFRampMovement does.
 */
using Zennetia.SyraLor.Navigation;

namespace Zennetia.SyraLor.Routing
{
    [Internal.JSONSerializable]
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    public class FSRampMovement : RampMovement
    {
        internal FSRampMovement(FSRampMovementEvent ev)
            : base(ev)
        {
            // A left exit maps to Left; everything else, right exits included, maps to None.
            if (ev.LeftExit)
                Direction = TurnDirection.Left;
            else
                Direction = TurnDirection.None;

            ExitNumber = ev.ExitNumber;
        }
        
        FSRampMovement()
        {
        }

        [Internal.Serialize]
        public TurnDirection Direction { get; private set; }
        [Internal.Serialize]
        public string ExitNumber { get; private set; }
        
        /// <summary>
        /// Same key as FFRampMovement, so both ramp kinds produce the same instruction text.
        /// </summary>
        protected internal override string XmlDirectionId
        {
            get
            {
                return "gb_take_exit";
            }
        }
    }
}
