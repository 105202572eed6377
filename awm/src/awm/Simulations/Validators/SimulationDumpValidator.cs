/*
 * Checks a simulation dump before use. The dump must have a location and a non-negative duration.
 * Each failure throws a ValidationException whose message starts with the prefix given at
 * construction.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Simulations.Validators
{
    public class SimulationDumpValidator
    {
        string prefix = "";

        public SimulationDumpValidator(string prefix)
        {
            this.prefix = prefix;
        }

        public void Validate(SimulationDump item)
        {
            if (item.Location == null)
            {
                throw new ValidationException(prefix + "Sie müssen einen Standort für die Entladestelle auswählen");
            }

            // A duration of zero ticks passes, and only negative durations fail.
            if (item.Duration.Ticks < 0)
            {
                throw new ValidationException(prefix + "Die Dauer für die Entladestelle + '" + item.Location.ToStringIfNotNull() + "' muss 0 oder größer als 0 sein");
            }
        }
    }
}
