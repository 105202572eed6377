/*
 * Accumulates coverage as a three-level tree: each collection point appears once, under it each
 * fraction appears once, and under that each distinct value string appears once. Add finds or
 * creates the nodes on the way down, so a repeated call with the same arguments changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    public class ClusteringCrossCoverageResult
    {
        public List<ClusteringCrossCoverageResultEntry> Entries { get; set; } = new List<ClusteringCrossCoverageResultEntry>();

        public void Clear()
        {
            Entries.Clear();
        }

        public void Add(CollectionPoint cp, Waste.Fraction fraction, string value)
        {
            // Linear search; points and fractions are matched with ==, so a new entry is created
            // only for a point that compares unequal to every existing one.
            var entry = Entries.FirstOrDefault(e => e.Point == cp);
            if (entry == null)
            {
                entry = new ClusteringCrossCoverageResultEntry()
                {
                    Point = cp
                };
                Entries.Add(entry);
            }

            var entryFraction = entry.Fractions.FirstOrDefault(e => e.Fraction == fraction);
            if (entryFraction == null)
            {
                entryFraction = new ClusteringCrossCoverageResultFractionEntry(entry, fraction);
                entry.Fractions.Add(entryFraction);
            }
            
            // Example: adding "B", "A", "B" for one point and fraction leaves Values as B, A, and
            // ValuesString sorts them to "A, B".
            if (!entryFraction.Values.Contains(value))
            {
                entryFraction.Values.Add(value);
            }
        }
    }
    
    public class ClusteringCrossCoverageResultEntry
    {
        public CollectionPoint Point { get; set; }

        public List<ClusteringCrossCoverageResultFractionEntry> Fractions { get; set; } = new();
    }

    public class ClusteringCrossCoverageResultFractionEntry
    {
        /// <summary>
        /// Parent.Point must already be set, since the constructor reads its vats. It stores the
        /// distinct CollectionsPerYear of every vat whose fraction is equal to, or within the
        /// hierarchy of, this fraction, and this set is fixed at creation.
        /// </summary>
        public ClusteringCrossCoverageResultFractionEntry(ClusteringCrossCoverageResultEntry parent, Waste.Fraction fraction)
        {
            this.Values = new List<string>();
            this.CollectionsPerYear = new HashSet<int>();
            this.Parent = parent;
            this.Fraction = fraction;
            foreach (var vat in parent.Point.Vats.Where(x => Waste.FractionHelper.IsEqualOrInHierarchy(x.Fraction, this.Fraction)))
            {
                this.CollectionsPerYear.Add(vat.CollectionsPerYear);
            }
        }

        public ClusteringCrossCoverageResultEntry Parent { get; private set; }

        public Waste.Fraction Fraction { get; private set; }

        public HashSet<int> CollectionsPerYear { get; private set; }

        public string CollectionsPerYearString => string.Join(",", CollectionsPerYear);

        public List<string> Values { get; set; }

        public string ValuesString => string.Join(", ", Values.OrderBy(s => s));
    }
}
