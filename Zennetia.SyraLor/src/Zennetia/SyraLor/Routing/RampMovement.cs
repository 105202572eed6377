/*
 * Base for ramp movements that picks the street name shown in a ramp instruction, skipping names
 * that only repeat the exit number.
 */
namespace Zennetia.SyraLor.Routing
{
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    [Internal.Unobfuscated]
    [Internal.JSONSerializable]
    public abstract class RampMovement : Movement
    {
        internal RampMovement(RampMovementEvent ev)
            : base(ev)
        {
        }

        protected RampMovement()
        {

        }

        /// <summary>
        /// Candidates are tried in order: the movement's Street, the primary name of the last link,
        /// the intersection's primary exit street name, then its exit street name. An empty string
        /// means none was suitable.
        /// </summary>
        internal override string ChooseTargetStreet()
        {
            if (IsSuitableName(Street))
                return Street;
            if (IsSuitableName(Dir.LastLink.DetailedStreetName.PrimaryName))
                return Dir.LastLink.DetailedStreetName.PrimaryName;
            if (IsSuitableName(Dir.inter.PrimaryExitStreetName))
                return Dir.inter.PrimaryExitStreetName;
            if (IsSuitableName(Dir.inter.ExitStreetName))
                return Dir.inter.ExitStreetName;
            return string.Empty;
        }

        /// <summary>
        /// A name is suitable when it is non-empty and, for FFRampMovement or FSRampMovement, not
        /// exactly "Ramp " plus the exit number; e.g. "Ramp 12" is rejected for exit 12. Other ramp
        /// kinds accept any non-empty name.
        /// </summary>
        private bool IsSuitableName(string street)
        {
            if (!string.IsNullOrEmpty(street))
            {
                string number = null;
                FFRampMovement ffRamp = this as FFRampMovement;
                if (ffRamp != null)
                    number = ffRamp.ExitNumber;
                else
                {
                    FSRampMovement fsRamp = this as FSRampMovement;
                    if (fsRamp != null)
                        number = fsRamp.ExitNumber;
                }

                if (number == null || street != "Ramp " + number)
                    return true;
            }
            return false;
        }
    }
}
