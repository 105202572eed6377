/*
 * Validates a collection point. It must have a time window with both a begin and an end; after
 * that, each of its vats is passed to the vat validator. Name checks are switched off for the
 * point and for its vats.
 */
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Validators
{
    public class CollectionPointValidator : LayerObjectValidator<CollectionPoint>
    {
        CollectionVatValidator collectionVatValidator;
        public CollectionPointValidator(CollectionVatValidator collectionVatValidator)
        {
            this.ValidateName = false;
            this.collectionVatValidator = collectionVatValidator;
        }

        protected override void ValidateSpecific(CollectionPoint item)
        {
            // The time-window checks come first, so a point with no window throws before any vat
            // is examined.
            if (item.TimeWindow == null)
            {
                throw new ValidationException("Die Sammelstelle besitzt kein Zeitfenster");
            }
            if (item.TimeWindow.Begin == null)
            {
                throw new ValidationException("Die Sammelstelle besitzt ein Zeitfenster das keinen Start hat");
            }
            if (item.TimeWindow.End == null)
            {
                throw new ValidationException("Die Sammelstelle besitzt ein Zeitfenster das kein Ende hat");
            }
            
            foreach (var vat in item.Vats)
            {
                // This is set before every vat, so the shared vat validator never requires vat
                // names here, whatever its flag held before.
                collectionVatValidator.ValidateName = false;
                collectionVatValidator.Validate(vat);
            }

        }
    }
}
