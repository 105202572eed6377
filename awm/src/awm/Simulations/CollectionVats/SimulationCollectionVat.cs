/*
 * Models one simulated vat that holds waste of a fraction by weight. Collect empties the vat only
 * when IsExposed finds it full enough, and returns the collected weight, the collection time and
 * the vat itself. A vat that is not exposed keeps its weight and yields an empty result.
 */
using zalnetec.awm.Simulations.CollectionPoints;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Simulations.CollectionVats
{
    public class SimulationCollectionVat
    {
        public SimulationCollectionVat()
        {

        }

        public SimulationCollectionVat(
            int capacity,
            Fraction fraction,
            int exposeThreshold,
            double collectionTime,
            int collectionsPerYear)
        {
            this.Capacity = capacity;
            this.Fraction = fraction;
            this.ExposeThreshold = exposeThreshold;
            this.CollectionTime = collectionTime;
            this.CollectionsPerYear = collectionsPerYear;
        }

        public double CollectionTime { get; set; }
        public double Weight { get; set; }
        public int Capacity { get; set; }
        public int CollectionsPerYear { get; set; }
        public Fraction Fraction { get; set; }
        public int ExposeThreshold { get; set; }

        public bool IsExposed()
        {
            // Gewicht muss größer als 0 sein und
            // Über der Expositionsschwelle liegen, sonst wird nicht abgeholt.
            return this.Weight > 0 && this.Fraction.ToUncompressedVolume(this.Weight) >= (this.Capacity * (this.ExposeThreshold / 100.0));
        }

        public CollectionResult Collect()
        {
            var result = new CollectionResult();
            if (this.IsExposed())
            {
                result.Weight += this.Weight;
                // Subtracting the collected amount leaves the vat's weight at zero after
                // collection.
                this.Weight -= result.Weight;
                // CollectionTime is read as minutes.
                result.CollectionDuration += System.TimeSpan.FromMinutes(this.CollectionTime);
                // The result holds this vat itself, not a copy, so later changes to the vat show
                // through the result.
                result.Vats.Add(this);
            }
            // For a vat that is not exposed, the result has zero weight, zero time and no vats, so
            // its IsCollected is false.
            return result;
        }
    }
}
