using System;
using System.Collections.Generic;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Simulations.CollectionPoints
{
    /// <summary>
    /// Eine Sammelstelle in der Simulation mit ihren simulierten Behältern.
    /// </summary>
    public class SimulationCollectionPoint
    {
        public SimulationCollectionPoint(CollectionPoint collectionPoint)
        {
            this.CollectionPoint = collectionPoint;
        }

        public CollectionPoint CollectionPoint { get; private set; }

        public List<SimulationCollectionVat> Vats { get; set; } = new List<SimulationCollectionVat>();

        /// <summary>
        /// Leert alle exponierten Behälter. Die Zeiten gelten für einen Lader und werden von der
        /// Besatzung umgerechnet; die Servicezeit der Sammelstelle fällt nur an, wenn etwas
        /// gesammelt wurde.
        /// </summary>
        public CollectionPointCollectionResult Collect(Crew crew)
        {
            var result = new CollectionPointCollectionResult(this) { CollectionPointType = this.CollectionPoint?.Type };
            foreach (var vat in this.Vats)
            {
                result.Add(vat.Collect());
            }

            if (result.IsCollected)
            {
                result.CollectionDuration = crew.Work(result.CollectionDuration);
                if (this.CollectionPoint != null)
                {
                    result.ServiceDuration = result.ServiceDuration.Add(crew.Work(TimeSpan.FromSeconds(this.CollectionPoint.ServiceTime)));
                }
            }
            return result;
        }
    }
}
