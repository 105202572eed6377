/*
 * Rejects any node that is not attached to an arc, reporting Arc as the failing member.
 */
using zalnetec.awm.Transport;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class NodeValidator : Zalnetec.Library.Data.IValidator<zalnetec.awm.Transport.Node>
    {
        public void Validate(Node item)
        {
            if (item.Arc == null)
                throw new ValidationException("Der Wegpunkt besitzt keine Kante", "Arc");
        }
    }
}
