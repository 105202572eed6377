/*
 * Accepts every intersection: Validate performs no checks and returns for any input.
 */
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Validators
{
    public class IntersectionValidator : IValidator<Intersection>
    {
        public void Validate(Intersection item)
        {
            
        }
    }
}
