using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Data.Layers;
using Newtonsoft.Json;

namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Diese Klasse ist ein kleiner Hilfsschlüssel, um gewisse Funktionen mit der Fraktion abhängig zu machen.
    /// Dabei sind sie strikt von der eigentlichen Disposition, wie sie in dem jeweiligen Mobilen System gelebt wird.
    /// </summary>
    public static class FractionHelper
    {
        /// <summary>
        /// Loaded once on first use and never refreshed, so bin fractions added later are not seen.
        /// </summary>
        private static Lazy<List<Fraction>> binFractions = new Lazy<List<Fraction>>(() => Impl.Instance.Resources.GetBinFractions());

        /// <summary>
        /// Walks up the ParentFraction chain from possibleChild. Two nulls count as equal.
        /// </summary>
        public static bool IsEqualOrInHierarchy(this Fraction possibleChild, Fraction possibleParent)
        {
            if (possibleChild == possibleParent) { return true; }
            if (possibleChild?.ParentFraction == null) { return false; }
            return IsEqualOrInHierarchy(possibleChild.ParentFraction, possibleParent);
        }

        public static IEnumerable<Fraction> GetChildFractions(this Fraction fraction)
        {
            if (fraction == null) { return new List<Fraction>(); }
            return Impl.Instance.Resources
                .GetAll<Fraction>()
                .Where(f => f.ParentFraction == fraction);
        }

        /// <summary>
        /// A null parent means no parent and is always allowed.
        /// </summary>
        public static bool IsValidParentFraction(Fraction possibleParent, Fraction possibleChild)
        {
            if (possibleParent == null) { return true; }
            // Fractions with an external id or listed as bin fractions may not become parents.
            if (!string.IsNullOrEmpty(possibleParent.ExternalId)) { return false; }
            if (binFractions.Value.Any(
                    binFraction => binFraction == possibleParent))
            {
                return false;
            }
            if (IsEqualOrInHierarchy(possibleParent, possibleChild)) { return false; } // Blockiert möglichen Circle
            return true;
        }
    }
}
