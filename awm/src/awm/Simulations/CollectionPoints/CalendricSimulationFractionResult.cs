/*
 * Collects the results of one waste fraction over a calendric simulation. Add merges another
 * result's dump count, collection entries and visited-point count into this one. Every weight,
 * count and vat figure is computed from the Collections list each time it is read, so it reflects
 * all Add calls made so far. The per-ride averages divide by NrOfRides, which stays 0 until
 * PrepareAverage is called. Until then the guarded averages return 0. Collections whose point
 * category is Privat count as system and Gewerbe as commercial; a collection with any other
 * category counts only in the totals.
 */
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Simulations.CollectionPoints
{
    public class CalendricSimulationFractionResult
    {
        public CalendricSimulationFractionResult(Fraction fraction)
        {
            // Collections starts empty, so the sums and counts read 0 until entries are added.
            this.Fraction = fraction;
            this.Collections = new List<CollectionPointCollectionResult>();
        }

        public Fraction Fraction { get; private set; }

        public List<CollectionPointCollectionResult> Collections { get; set; }

        /// <summary>
        /// Only PrepareAverage sets this; Add leaves it unchanged, so the ride count has to be
        /// supplied separately from the merged results.
        /// </summary>
        public int NrOfRides { get; private set; }

        public double CollectedWeight
        {
            get
            {
                return this.Collections.Sum(r => r.Weight);
            }
        }

        public double AverageWeightPerDay
        {
            get
            {
                // With no rides set, 0 is returned instead of dividing.
                if (this.NrOfRides == 0) return 0;
                return this.CollectedWeight / this.NrOfRides;
            }
        }

        public int NrOfDumps { get; set; }

        public double AverageNrOfDumps
        {
            get
            {
                return (double)this.NrOfDumps / this.NrOfRides;
            }
        }

        public double AverageWeightPerDump
        {
            get
            {
                if (this.NrOfDumps == 0) return 0;
                return this.CollectedWeight / this.NrOfDumps;
            }
        }

        public int NrOfOriginalCollectionPoints { get; set; }
        public int NrOfOriginalSystemCollectionPoints { get; set; }
        public int NrOfOriginalCommercialCollectionPoints { get; set; }
        public int NrOfVisitedCollectionPoints { get; set; }

        public int AverageNrOfVisitedCollectionPoints
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                // The quotient is truncated toward zero, not rounded: 25 visited points over 4
                // rides gives 6.25, returned as 6.
                return (int)((double)this.NrOfVisitedCollectionPoints / this.NrOfRides);
            }
        }

        public int NrOfCollectedCollectionPoints
        {
            get
            {
                return this.Collections.Count;
            }
        }

        public int NrOfCollectedSystemCollectionPoints
        {
            get
            {
                // A collection counts once here regardless of how many vats it emptied; the vat
                // split is counted in NrOfCollectedSystemVats.
                return this.Collections.Count(r => r.CollectionPointType.Category == CollectionPointTypeCategory.Privat);
            }
        }

        public int NrOfCollectedCommercialCollectionPoints
        {
            get
            {
                return this.Collections.Count(r => r.CollectionPointType.Category == CollectionPointTypeCategory.Gewerbe);
            }
        }

        public int AverageNrOfCollectedCollectionPoints
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                return (int)((double)this.NrOfCollectedCollectionPoints / this.NrOfRides);
            }
        }

        public int AverageNrOfCollectedSystemCollectionPoints
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                return (int)((double)this.NrOfCollectedSystemCollectionPoints / this.NrOfRides);
            }
        }

        public int AverageNrOfCollectedCommercialCollectionPoints
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                return (int)((double)this.NrOfCollectedCommercialCollectionPoints / this.NrOfRides);
            }
        }

        public double AverageWeightPerCollectionPoint
        {
            get
            {
                return this.CollectedWeight / this.NrOfCollectedCollectionPoints;
            }
        }

        public double AverageVolumePerCollectionPoint
        {
            get
            {
                if (this.Fraction == null) return 0;
                // The fraction converts the total collected weight into uncompressed volume once,
                // and that volume is then shared out per collection entry.
                return this.Fraction.ToUncompressedVolume(this.CollectedWeight) / this.NrOfCollectedCollectionPoints;
            }
        }

        public int NrOfCollectedVats
        {
            get
            {
                // Each collection's Vats count is summed, so a vat emptied in several collections
                // is counted once per collection.
                return this.Collections.Sum(r => r.Vats.Count);
            }
        }

        public int NrOfCollectedSystemVats
        {
            get
            {
                return this.Collections.Sum(r => (r.CollectionPointType.Category == CollectionPointTypeCategory.Privat) ? r.Vats.Count : 0);
            }
        }

        public int NrOfCollectedCommercialVats
        {
            get
            {
                return this.Collections.Sum(r => (r.CollectionPointType.Category == CollectionPointTypeCategory.Gewerbe) ? r.Vats.Count : 0);
            }
        }

        public int AverageNrOfCollectedVats
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                return (int)((double)this.NrOfCollectedVats / this.NrOfRides);
            }
        }

        public int AverageNrOfCollectedSystemVats
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                return (int)((double)this.NrOfCollectedSystemVats / this.NrOfRides);
            }
        }

        public int AverageNrOfCollectedCommercialVats
        {
            get
            {
                if (this.NrOfRides == 0) return 0;
                return (int)((double)this.NrOfCollectedCommercialVats / this.NrOfRides);
            }
        }

        public double AverageWeightPerCollectionVat
        {
            get
            {
                return this.CollectedWeight / this.NrOfCollectedVats;
            }
        }

        public double AverageVolumePerCollectionVat
        {
            get
            {
                if (this.Fraction == null) return 0;
                return this.Fraction.ToUncompressedVolume(this.CollectedWeight) / this.NrOfCollectedVats;
            }
        }

        /// <summary>
        /// Stores the ride count used as the divisor by the per-ride averages. It can be called
        /// before or after the Add calls, because the averages are computed when read.
        /// </summary>
        public void PrepareAverage(int nrOfRides)
        {
            this.NrOfRides = nrOfRides;
        }

        /// <summary>
        /// Merges another result into this one. Fraction and NrOfRides stay as they are.
        /// </summary>
        public void Add(CalendricSimulationFractionResult result)
        {
            this.NrOfDumps += result.NrOfDumps;
            // Entries are appended, not merged by point, so a point collected on several rides
            // appears once per ride. NrOfCollectedCollectionPoints therefore counts collections
            // rather than distinct points.
            this.Collections.AddRange(result.Collections);
            this.NrOfVisitedCollectionPoints += result.NrOfVisitedCollectionPoints;
        }
    }

}
