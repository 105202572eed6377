/*
 * Keeps per-part confidence scores and absence flags in two sparse maps, where an unset part reads
 * as score 0 and not absent. TotalScore sums only the scores that were set, and ForEachPart walks
 * every ConfidencePart value.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.Internal
{
    public class ConfidenceDetails
    {
        private readonly Dictionary<ConfidencePart, int> parts = new Dictionary<ConfidencePart, int>();
        private readonly Dictionary<ConfidencePart, bool> absents = new Dictionary<ConfidencePart, bool>();

        public ConfidenceDetails()
        {
        }

        internal static void ForEachPart(System.Action<ConfidencePart> action)
        {
            // Lists every declared ConfidencePart value, whether or not this instance has set it.
            IEnumerable<ConfidencePart> all = NativeInterop.EnumParser<System.Enum>.AllVals<ConfidencePart>();
            foreach (ConfidencePart part in all)
            {
                action(part);
            }
        }

        public int this[ConfidencePart which]
        {
            get
            {
                if (parts.ContainsKey(which))
                {
                    return parts[which];
                }
                else
                {
                    return 0;
                }
            }
            // Setting a part again replaces its score, so TotalScore counts each part once.
            set { parts[which] = value; }
        }

        public void SetPartIsAbsent(ConfidencePart part, bool isAbsent)
        {
            absents[part] = isAbsent;
        }

        public bool IsPartAbsent(ConfidencePart part)
        {
            // A part that was never recorded counts as present.
            if (!absents.ContainsKey(part))
            {
                return false;
            }
            return absents[part];
        }

        public int TotalScore
        {
            get
            {
                int total = 0;
                // Absence flags play no part in the sum.
                foreach (int i in parts.Values)
                {
                    total += i;
                }
                return total;
            }
        }
    }
}
