/*
 * Movement created by SFRampMovementEvent. It adds no data of its own and always reports the
 * take-ramp key, not the take-exit key used by FFRampMovement and FSRampMovement.
 */
namespace Zennetia.SyraLor.Routing
{
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    [Internal.JSONSerializable]
    public class SFRampMovement : RampMovement
    {
        internal SFRampMovement(SFRampMovementEvent ev)
            : base(ev)
        {
        }

        SFRampMovement()
        {
        }

        protected internal override string XmlDirectionId
        {
            get
            {
                return "gb_take_ramp";
            }
        }
    }
}
