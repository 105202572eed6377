using System.Collections.Generic;
using System.Linq;

using zalnetec.awm.Simulations.CollectionPoints;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Waste;

using Zalnetec.Library.Controllers;

namespace zalnetec.awm.Simulations.Vehicles
{
    public class SimulationVehicleCompartment : Verbose
    {
        /// <summary>
        /// Collections and DumpWeights start empty. CurrentWeight starts at 0, so a new compartment
        /// is empty.
        /// </summary>
        public SimulationVehicleCompartment(Fraction fraction, double alternativeDensityCompressed, double capacity)
            : base(false)
        {
            Fraction = fraction;
            Capacity = capacity;
            Collections = new List<CollectionPointCollectionResult>();
            DumpWeights = new List<double>();
            AlternativeDensityCompressed = alternativeDensityCompressed;
        }

        /// <summary>
        /// Fraktion die dieses Stauraumabteil aufnehmen kann
        /// </summary>
        public Fraction Fraction { get; private set; }

        /// <summary>
        /// Alternative Dichte in der Fraktion, bei abweichender Dichte (z.B. Dichte hub konzept)
        /// </summary>
        public double AlternativeDensityCompressed { get; set; }

        /// <summary>
        /// Kapazität dieses Staruaumabteils in Liter
        /// </summary>
        public double Capacity { get; private set; }

        /// <summary>
        /// Gewicht (unkomprimiert) der aufgenommenen Sammelgüter
        /// </summary>
        public double CurrentWeight { get; private set; }

        /// <summary>
        /// Volumen des Staruaumabteils
        /// </summary>
        public double CurrentVolume
        {
            // Returns 0 when Fraction is null. Otherwise the compressed volume is divided by 1000
            // before it is compared against Capacity.
            get { return Fraction?.ToCompressedVolume(CurrentWeight, AlternativeDensityCompressed) / 1000 ?? 0; }
        }

        /// <summary>
        /// Gesamtgewicht, das abgeladen wurde
        /// </summary>
        public double TotalWeight
        {
            get { return DumpWeights.Sum(); }
        }

        /// <summary>
        /// Anzahl der Entladungen
        /// </summary>
        public int NrOfDumps
        {
            get { return DumpWeights.Count; }
        }

        /// <summary>
        /// Anzahl der besuchten Sammelstellen in dieser Tour
        /// </summary>
        public int NrOfVisitedCollectionPoints { get; private set; }

        /// <summary>
        /// Liste der einzelne Sammelstellenbesuche
        /// </summary>
        public List<CollectionPointCollectionResult> Collections { get; private set; }

        /// <summary>
        /// Gewichte, die bei den einzelnen Entladungen abgeladen wurden
        /// </summary>
        public List<double> DumpWeights { get; set; }

        /// <summary>
        /// Setzt die Stauraumklappe auf eine leere Tour zurück
        /// </summary>
        /// <param name="keepCurrentWeight">Gibt an, ob das aktuelle Gewicht beibehalten werden soll</param>
        public void Reset(bool keepCurrentWeight = false)
        {
            // With keepCurrentWeight, the load carried over survives while dump history and visit
            // counts are cleared, for example when a tour starts with StartWeight aboard.
            if (!keepCurrentWeight)
            {
                CurrentWeight = 0;
            }
            DumpWeights.Clear();

            Collections.Clear();
            NrOfVisitedCollectionPoints = 0;
        }

        /// <summary>
        /// Gibt an, ob diese Stauraumklappe leer ist
        /// </summary>
        public bool IsEmpty()
        {
            // Exact comparison. Adding and then subtracting a double may leave a small remainder
            // that does not count as empty.
            return CurrentWeight == 0;
        }

        /// <summary>
        /// Gibt an, ob diese Stauraumklappe gefüllt ist
        /// </summary>
        public bool IsFull()
        {
            // Without a Fraction or with a capacity of 0 the compartment is never full, so it
            // never forces a dump.
            return Fraction != null && Capacity > 0 && CurrentVolume >= Capacity;
        }

        /// <summary>
        /// Legt ein Gewicht hinzu zu der bereits in der Stauraumklappe vorhandenen Menge
        /// </summary>
        public void Add(double weight)
        {
            CurrentWeight += weight;
        }

        /// <summary>
        /// Entleert die Stauraumklappe
        /// und setzt das abgeladene Gewicht in die Liste der abgeladenen Mengen ein
        /// </summary>
        public void Unload()
        {
            // Empty unloads are not recorded, so NrOfDumps counts only dumps that carried weight.
            if (CurrentWeight > 0)
            {
                DumpWeights.Add(CurrentWeight);
                CurrentWeight = 0;
            }
        }
        public CollectionPointCollectionResult Collect(SimulationCollectionPoint collectionPoint, Crew crew)
        {
            // Counts every visit, including points where nothing was collected, while Collections
            // keeps only collected results.
            NrOfVisitedCollectionPoints++;
            CollectionPointCollectionResult collectionResult = collectionPoint.Collect(crew);
            if (collectionResult.IsCollected)
            {
                Collections.Add(collectionResult);
                Add(collectionResult.Weight);
            }
            return collectionResult;
        }
    }
}
