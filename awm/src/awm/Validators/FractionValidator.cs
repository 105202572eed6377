/*
 * Rejects a waste fraction whose densities, default loading times or default vat volumes are
 * negative. The fields are checked in order, and the first negative one throws. The base class
 * requires a name before these checks run.
 */
using zalnetec.awm.Waste;
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Validators
{
    public class FractionValidator : LayerObjectValidator<Fraction>
    {
        protected override void ValidateSpecific(Fraction item)
        {
            // Each test is a strict less-than-zero comparison, so 0 passes for every field; for
            // example, DensityCompressed = 0 is accepted.
            if (item.DensityCompressed < 0)
                throw new ValidationException("Die gepresste Dichte muss größer als 0 sein");
            if (item.DensityUncompressed < 0)
                throw new ValidationException("Die ungepresste Dichte muss größer als 0 sein");
            if (item.DefaultLargeVatLoadingTime < 0)
                throw new ValidationException("Die Ladezeit für Großbehälter muss 0 oder größer als 0 sein");
            if (item.DefaultSmallVatLoadingTime < 0)
                throw new ValidationException("Die Ladezeit für Kleinbehälter muss 0 oder größer als 0 sein");
            if (item.DefaultSmallVatVolume < 0)
                throw new ValidationException("Das Standardvolumen für Kleinbehälter muss größer als 0 sein");
            if (item.DefaultLargeVatVolume < 0)
                throw new ValidationException("Das Standardvolumen für Großbehälter muss größer als 0 sein");
        }
    }
}
