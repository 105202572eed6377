/*
 * Validates a collection vat by letting each of its service infos validate itself against the vat;
 * a name is not required.
 */
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class CollectionVatValidator : LayerObjectValidator<CollectionVat>
    {
        public CollectionVatValidator()
        {
            this.ValidateName = false;
        }

        protected override void ValidateSpecific(CollectionVat item)
        {
            foreach (var info in item.ServiceInfos)
            {
                info.Validate(item);
            }
        }
    }
}
