/*
 * Validates a simulation fraction in three steps. It requires a Fraction, runs FractionValidator
 * on it, and then checks that the expose threshold is not negative. The first failure throws a
 * ValidationException.
 */
using zalnetec.awm.Validators;

using Zalnetec.Library;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Simulations.Validators
{
    public class SimulationFractionValidator : IValidator<SimulationFraction>
    {
        public void Validate(SimulationFraction item)
        {
            // This check comes first so that FractionValidator is never handed null.
            if (item.Fraction == null)
            {
                throw new ValidationException("Es wurde keine Fraktion ausgewählt");
            }
            (new FractionValidator()).Validate(item.Fraction);

            if (item.ExposeThreshold < 0)
            {
                throw new ValidationException("Der Mindestfüllgrad für die Bereitstellung der Fraktion '" + item.Name + "' muss 0 oder größer als 0 sein");
            }
        }
    }
}
