/*
 * Works out how many vats a collection point had before a day's movements, starting from the vats
 * it has now. Update counts the point's current vats per volume into both count sets. It then
 * undoes each movement in PreviousVatCounts and records every arrival or departure per volume in
 * Diff. VatCounts and VatMovements are dictionaries keyed by volume that return 0 for volumes they
 * have not seen. CollectionPoint and Movements must be set before Update runs. Diff is never
 * reset, so each extra call to Update adds the same movements to it again.
 */
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Kapselt die Bewegungen von Behältern an einem Sammelplatz an einem Tag.
    /// </summary>
    public class CollectionPointVatMovementHistory
    {
        public CollectionPoint CollectionPoint { get; set; }

        /// <summary>
        /// Bewegungen von Behältern des Sammelplatzes.
        /// </summary>
        public List<CollectionVatMovement> Movements { get; set; } = new List<CollectionVatMovement>();

        /// <summary>
        /// Anzahl der vorhandenen Behälter am Morgen.
        /// </summary>
        public VatCounts PreviousVatCounts { get; set; } = new VatCounts();

        /// <summary>
        /// Anzahl der vorhandenen Behälter am Abend.
        /// </summary>
        public VatCounts CurrentVatCounts { get; set; } = new VatCounts();

        public VatMovements Diff { get; set; } = new VatMovements();

        /// <summary>
        /// This collects the distinct volumes of moved vats and of vats at the point. Only the
        /// first part is sorted, which does not matter to Update.
        /// </summary>
        private List<int> GetVatVolumes()
        {
            List<int> result = Movements.Select(m => m.Vat).Select(v => v.Volume).Distinct().OrderBy(v => v).ToList();
            result.AddRange(CollectionPoint.Vats.Select(v => v.Volume).Distinct());
            return result.Distinct().ToList();
        }

        public void Update()
        {
            foreach (int volume in GetVatVolumes())
            {
                // Example: with two 240-liter vats and one 1100-liter vat at the point, both count
                // sets start as 240 → 2 and 1100 → 1.
                int count = CollectionPoint.Vats.Count(v => v.Volume == volume);
                CurrentVatCounts[volume] = count;
                PreviousVatCounts[volume] = count;
            }

            foreach (CollectionVatMovement movement in Movements)
            {
                // A vat whose new point is this point arrived during the day, so the morning count
                // had one fewer. Every other movement counts as a departure. Example: 240 → 2 with
                // one 240 arrival gives a previous count of 1 and GetDiff(240) = 1.
                if (movement.NewPoint == CollectionPoint)
                {
                    PreviousVatCounts[movement.Vat.Volume]--;
                    Diff.Added(movement.Vat.Volume);
                }
                else
                {
                    PreviousVatCounts[movement.Vat.Volume]++;
                    Diff.Removed(movement.Vat.Volume);
                }
            }
        }

        /// <summary>
        /// Anzahl der Behälter nach Volumen.
        /// </summary>
        public class VatCounts
        {
            private Dictionary<int, int> values = new Dictionary<int, int>();

            /// <summary>
            /// Reading a missing volume returns 0 and the setter creates the entry. This is why
            /// decrementing a volume that was never counted gives -1 instead of throwing.
            /// </summary>
            public int this[int volume]
            {
                get
                {
                    if (values.ContainsKey(volume))
                        return values[volume];

                    return 0;
                }
                set
                {
                    if (!values.ContainsKey(volume))
                        values.Add(volume, 0);

                    values[volume] = value;
                }
            }
        }

        public class AddedAndRemoved
        {
            public int Added { get; set; }
            public int Removed { get; set; }
        }

        public class VatMovements
        {
            private Dictionary<int, AddedAndRemoved> values = new Dictionary<int, AddedAndRemoved>();

            /// <summary>
            /// The entry for a volume is created on first use, and count defaults to one vat.
            /// </summary>
            public void Added(int volume, int count = 1)
            {
                if (!values.ContainsKey(volume))
                    values.Add(volume, new AddedAndRemoved());

                values[volume].Added += count;
            }

            public void Removed(int volume, int count = 1)
            {
                if (!values.ContainsKey(volume))
                    values.Add(volume, new AddedAndRemoved());

                values[volume].Removed += count;
            }

            public int GetAdded(int volume)
            {
                if (values.ContainsKey(volume))
                    return values[volume].Added;

                return 0;
            }

            public int GetRemoved(int volume)
            {
                if (values.ContainsKey(volume))
                    return values[volume].Removed;

                return 0;
            }

            /// <summary>
            /// A positive result means more vats arrived than left. Example: 3 added and 1 removed
            /// gives 2.
            /// </summary>
            public int GetDiff(int volume)
            {
                if (values.ContainsKey(volume))
                    return values[volume].Added - values[volume].Removed;

                return 0;
            }
        }
    }
}
