/*
 * Extends the base step state with a MapMatchingResult created empty and a CurrentStreetLink that
 * starts null.
 */
using Zalnetec.MapMatching.Domain;

namespace Zalnetec.MapMatching.Algorithm
{
    public class QuddusMapMatchingState : MapMatchingState
    {
        public MapMatchingResult TemporaryMapMatchingResult { get; set; }

        public QuddusMapMatchingState() : base()
        {
            TemporaryMapMatchingResult = new MapMatchingResult();
        }

        public IMapMatchingLink CurrentStreetLink { get; set; }

    }
}
