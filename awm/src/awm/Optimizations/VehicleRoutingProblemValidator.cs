/*
 * Validator for vehicle routing problems whose Validate body is empty, so it accepts every
 * problem.
 */
using Zalnetec.Library.Data;

namespace zalnetec.awm.Optimizations
{
    public class VehicleRoutingProblemValidator : IValidator<VehicleRoutingProblem>
    {
        public void Validate(VehicleRoutingProblem item)
        {

        }
    }
}
