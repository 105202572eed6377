/*
 * Public roundabout movement built from an internal RoundAboutMovementEvent. It copies the event's
 * exit number and turn direction into read-only serialized properties and names its direction text
 * by the key "gb_exit_roundabout".
 */
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [Unobfuscated,IncludeAllMembers(AllMembers=true),JSONSerializable]
    public class RoundAboutMovement : Movement
    {
        internal RoundAboutMovement (RoundAboutMovementEvent ev) : base(ev)
        {
            ExitNumber = ev.ExitNumber;
            TurnDirection = ev.TurnDirection;
        }
#pragma warning disable 169
        /// <summary>
        /// Leaves ExitNumber at 0 and TurnDirection at its default.
        /// </summary>
        private RoundAboutMovement () {
        }
#pragma warning restore 169
        [Serialize]
        public int ExitNumber { 
            get; 
            private set;
        }

        [Serialize(StartAtVersion="3.6.3.4")]
        public RoundAboutTurnDirection TurnDirection {
            get; 
            private set;
        }
    
        protected internal override string XmlDirectionId
        { 
            get {
                return "gb_exit_roundabout";
            }
        }
    }
}
