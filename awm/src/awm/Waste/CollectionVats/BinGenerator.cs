/*
 * Creates a set number of new bins that share one volume, group and fraction, and places them
 * either all in one depot or at random across collection points. Implementation takes the depot
 * path when VatDepot is set and the collection-point path otherwise, and any exception there goes
 * to OnAborted. The point path filters the points and can first give each remaining point one bin.
 * It then draws random points until Count bins exist, and the Dont… flags limit which points may
 * take a bin. Validate repeats those filters so it can reject settings that the random loop could
 * never satisfy.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.ResultObjects;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Waste.CollectionVats
{
    public class BinGenerator : UseCase
    {
        public BinGenerator()
            : base("Behälter generieren", false)
        {

        }

        /// <summary>
        /// Total number of bins to create, including any one-per-point bins; Validate requires it
        /// to be greater than 0.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Copied to every new bin; Validate requires it to be greater than 0.
        /// </summary>
        public int Volume { get; set; }

        /// <summary>
        /// When set, every bin goes into this depot and the points are not used for placement.
        /// </summary>
        public CollectionVatDepot VatDepot { get; set; }
        /// <summary>
        /// Candidate points for the point path; may be null only when VatDepot is set.
        /// </summary>
        public IEnumerable<CollectionPoint> Points { get; set; }

        public Fraction Fraction { get; set; }
        public int CollectionsPerYear { get; set; }
        public string BinGroup { get; set; }
        /// <summary>
        /// Gives every filtered point one bin before the random draws, so Count must be at least
        /// the number of filtered points.
        /// </summary>
        public bool EveryCollectionPointNeedsAtLeastOneBin { get; set; }

        /// <summary>
        /// Skips points that already hold a bin of the chosen Fraction.
        /// </summary>
        public bool DontGenerateOnAlreadyEquippedPoints { get; set; } = false;
        /// <summary>
        /// Allows each point at most one bin from this run, so Validate requires Count not to
        /// exceed the number of filtered points.
        /// </summary>
        public bool DontGenerateOnAlreadyDistributedPoints { get; set; } = false;
        /// <summary>
        /// Leaves out points that hold any bin whose group matches this text, compared in lower
        /// case.
        /// </summary>
        public string DontGenerateOnCollectionPointsWithBinGroup { get; set; } = null;

        public override void Validate()
        {
            if (Volume <= 0)
            {
                throw new ValidationException("Das Volumen muss größer als 0 sein", "Volume");
            }
            if (Count <= 0)
            {
                throw new ValidationException("Die Anzahl muss größer als 0 sein", "Count");
            }
            if(Points == null && VatDepot == null)
            {
                throw new ValidationException("Die Liste der Sammelstellen ist nicht gesetzt und es wurde auch kein Behälterlager angegeben");
            }
            // Points cannot be null here, because the check above throws when both Points and
            // VatDepot are null.
            if(VatDepot == null && Points.Count() == 0)
            {
                throw new ValidationException("Es wurden keine Sammelstellen ausgewählt und es wurde auch kein Behälterlager angegeben");
            }
            if(Fraction == null)
            {
                throw new ValidationException("Es wurde keine Fraktion ausgewählt");
            }
            // Zero is accepted.
            if(CollectionsPerYear < 0)
            {
                throw new ValidationException("Die Anzahl Leerungen pro Jahr müssen eine positive Zahl sein");
            }

            // Repeats the filtering the generation uses to count usable points. Generation applies
            // the same filters when it selects the points.
            List<CollectionPoint> usableCollectionPoints = Points?.ToList() ?? new List<CollectionPoint>();
            if (DontGenerateOnAlreadyEquippedPoints == true)
                usableCollectionPoints = usableCollectionPoints.Where(p => p.Vats.Any(v => v.Fraction == Fraction) == false).ToList();
            if(DontGenerateOnCollectionPointsWithBinGroup != null)
                usableCollectionPoints = usableCollectionPoints.Where(x => x.Vats.Any(v => v.Group.ToStringIfNotNull().ToLower() == DontGenerateOnCollectionPointsWithBinGroup.ToLower()) == false).ToList();

            // Only the point path needs usable points; with a depot, the filtered list may be
            // empty.
            if(VatDepot == null && usableCollectionPoints.Count() == 0)
            {
                throw new ValidationException("Nach Anwendung aller Filter steht keine Sammelstelle zur Verfügung um die Behälter zu verteilen.");
            }
            // Combined with the one-bin-per-point check below, this forces Count to equal the
            // number of filtered points: with 4 points, Count 3 fails here, Count 5 fails below,
            // and only 4 passes, which leaves the random loop nothing to do.
            if(EveryCollectionPointNeedsAtLeastOneBin && Count < usableCollectionPoints.Count())
            {
                throw new ValidationException("Bei der Option 'Jede Sammelstelle benötigt einen Behälter' muss die Zahl der Behälter mindestens so groß sein, wie die Zahl der durch alle Parameter gefilterten Sammelstellen!");
            }
            // This check and the next together reject a Count above the number of filtered points
            // whenever each point may take only one bin, whatever the equipped filter is set to.
            // Without them the random loop would never find a free point; for example, 3 points
            // and Count 4 fail.
            if(DontGenerateOnAlreadyEquippedPoints == true && DontGenerateOnAlreadyDistributedPoints == true && Count > usableCollectionPoints.Count())
                throw new ValidationException("Für die aktuelle Konfiguration stehen Ihnen nicht genügend Sammelstellen zur Verfügung um die Behälter zu verteilen.");

            if(DontGenerateOnAlreadyEquippedPoints == false && DontGenerateOnAlreadyDistributedPoints == true && Count > usableCollectionPoints.Count())
                throw new ValidationException("Für die aktuelle Konfiguration stehen Ihnen nicht genügend Sammelstellen zur Verfügung um die Behälter zu verteilen.");
        }

        protected override void Implementation()
        {
            try
            {
                if (VatDepot != null)
                {
                    GenerateForDepot();
                }
                else
                {
                    GenerateForCollectionPoints();
                }
            }
            catch(Exception ex)
            {
                // Ends the run through OnAborted instead of letting the exception propagate.
                OnAborted(ex);
            }
        }

        private void GenerateForCollectionPoints()
        {
            // Maps each filtered point to the bins created for it during this run; the list counts
            // drive the one-bin-per-point rule.
            Dictionary<CollectionPoint, List<CollectionVat>> mapping = new Dictionary<CollectionPoint, List<CollectionVat>>();
            foreach (var p in Points)
            {
                if (DontGenerateOnAlreadyEquippedPoints == true && p.Vats.Any(v => v.Fraction == Fraction))
                    continue;
                // Keeps the point only when none of its bins has a group equal to the excluded
                // group, compared in lower case.
                if (DontGenerateOnCollectionPointsWithBinGroup == null || (p.Vats.Any(x => x.Group.ToStringIfNotNull().ToLower() == DontGenerateOnCollectionPointsWithBinGroup.ToLower()) == false))
                    mapping.Add(p, new List<CollectionVat>());
            }

            // Counts the bins created so far. The first pass leaves it at the number of points, so
            // the random draws add only the rest: 5 points and Count 12 give 5 bins here and 7
            // random ones.
            int i = 0;
            if (EveryCollectionPointNeedsAtLeastOneBin)
            {
                i = 0;
                for(; i < mapping.Keys.Count; i++)
                {
                    var cpFirst = mapping.Keys.ElementAt(i);
                    mapping[cpFirst].Add(GenerateAndMoveBin(cpFirst, CollectionsPerYear));
                    OnProgressChanged(i, this.Count, true);
                }
            }

            var rnd = new Random();
            // Draws run until Count bins exist. Draws that the filters reject add nothing;
            // Validate ensures that at least one point remains to accept a bin.
            while (i < this.Count)
            {
                // Uniform draw over the filtered points; the same point can be drawn again.
                int x = rnd.Next(mapping.Keys.Count);
                var cp = mapping.Keys.ElementAt(x);
                // Accepts the draw when the equipped filter is off, when the point already
                // received a bin in this run, or when it holds no bin of this fraction.
                if (DontGenerateOnAlreadyEquippedPoints == false || mapping[cp].Count > 0 || cp.Vats.Any(v => v.Fraction == Fraction) == false)
                { // Hier wird abgefangen, dass eine Sammelstelle bereits Behälter haben kann.
                    // When each point may take only one bin, a point that already got one in this
                    // run is rejected and the loop draws again.
                    if(DontGenerateOnAlreadyDistributedPoints == false || mapping[cp].Count <= 0)
                    {
                        var vat = GenerateAndMoveBin(cp, CollectionsPerYear);
                        mapping[cp].Add(vat);
                        i++;
                        OnProgressChanged(i, this.Count, true);
                    }
                }
            }
            // Reports completion as 100 after the per-bin progress.
            OnProgressChanged(100);
            OnFinished("Behälter generiert");
        }

        /// <summary>
        /// Creates a bin with this run's volume, group and fraction, sets its emptyings per year
        /// and records an undated movement onto the point.
        /// </summary>
        private CollectionVat GenerateAndMoveBin(CollectionPoint cp, int collectionsPerYear)
        {
            var vat = CollectionVatHelper.Create();
            vat.Volume = this.Volume;
            vat.Group = this.BinGroup;
            if (this.Fraction != null)
            {
                vat.Fraction = this.Fraction;
            }
            CollectionVatHelper.SetCollectionsPerYear(new List<CollectionVat> { vat }, collectionsPerYear);
            vat.Movements.Add(CollectionVatHelper.Move(vat, null, cp, null));
            return vat;
        }

        /// <summary>
        /// Depot variant of the method above: same bin settings, but it sets no emptyings per year
        /// and the movement goes into the depot.
        /// </summary>
        private CollectionVat GenerateAndMoveBin(CollectionVatDepot depot)
        {
            var vat = CollectionVatHelper.Create();
            vat.Volume = this.Volume;
            vat.Group = this.BinGroup;
            if (this.Fraction != null)
            {
                vat.Fraction = this.Fraction;
            }
            vat.Movements.Add(CollectionVatHelper.Move(vat, depot, null, null));
            return vat;
        }

        /// <summary>
        /// Places Count bins into VatDepot, one call per bin.
        /// </summary>
        private void GenerateForDepot()
        {
            for (int i = 0; i < this.Count; i++)
            {
                GenerateAndMoveBin(VatDepot);
            }
        }
    }
}
