/*
 * Adds one rule to the shared layer-object checks: a point route must have a tour assigned, or a
 * ValidationException is thrown.
 */
using zalnetec.awm.Transport.PointRoutes;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class PointRouteValidator : LayerObjectValidator<PointRoute>
    {
        protected override void ValidateSpecific(PointRoute item)
        {
            if (item.Tour == null)
                throw new ValidationException("Sie müssen der Route eine Tour zuweisen!");
        }
    }
}
