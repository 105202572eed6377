/*
 * Holds the result of comparing an existing collection point with an imported one. It records the
 * scalar fields that changed, the bins that were added, changed or deleted, per-bin detail diffs,
 * and tours gained or lost. The constructor creates every list empty, so callers can append
 * without null checks. BinChangesInfo turns the bin lists into a compact one-line summary, and
 * HasChanges reports whether the diff carries anything to apply.
 */
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Waste.CollectionPoints.Synchronisation
{
    public class CollectionPointSynchronisationDiff : IComparable<CollectionPointSynchronisationDiff>
    {
        public CollectionPointSynchronisationDiff() {
            NewBins = new List<CollectionVat>();
            ChangedBins = new List<CollectionVat>();
            DeletedBins = new List<CollectionVat>();
            BinChanges = new List<CollectionVatSynchronisationDiff>();
            NewTours = new List<Tour>();
            RemovedTours = new List<Tour>();
        }

        public CollectionPoint ExistingPoint{ get; set; }

        public CollectionPoint ImportedPoint { get; set; }

        public List<CollectionVat> NewBins { get; set; }

        public List<CollectionVat> ChangedBins { get; set; }

        public List<CollectionVatSynchronisationDiff> BinChanges { get; set; }

        public List<CollectionVat> DeletedBins { get; set; }

        public string BinChangesInfo {
            get {
                // Entries appear in the order new, changed, deleted, joined by single spaces. For
                // example, a new bin with 26 collections per year, fraction Paper and 240 litres
                // gives "+(26x Paper 240L)", and a deleted one gives the same text with a leading
                // minus.
                List<string> changings = new List<string>();

                foreach (var item in NewBins) {
                    // New bins with a chip number format the fraction with ToStringIfNotNull; all
                    // other entries read Fraction.Name directly, so they expect a fraction to be
                    // set.
                    if (!string.IsNullOrEmpty(item.Chipnumber)) {
                        changings.Add(string.Format("+({0}x {1} {2}L)", item.CollectionsPerYear, item.Fraction.ToStringIfNotNull(), item.Volume));
                    }
                    else {
                        changings.Add(string.Format("+({0}x {1} {2}L)", item.CollectionsPerYear, item.Fraction.Name, item.Volume));
                    }
                }

                foreach (var item in this.BinChanges) {
                    // Each per-bin diff contributes its own ToString text, which starts with the
                    // bin's chip number or name.
                    changings.Add(item.ToString());
                }

                foreach (var item in DeletedBins) {
                    if (!string.IsNullOrEmpty(item.Chipnumber)) {
                        changings.Add(string.Format("-({0}x {1} {2}L)", item.CollectionsPerYear, item.Fraction.Name, item.Volume));
                    }
                    else {
                        changings.Add(string.Format("-({0}x {1} {2}L)", item.CollectionsPerYear, item.Fraction.Name, item.Volume));
                    }
                }

                return string.Join(" ", changings);
            }
        }

        public string NewStreet { get; set; }

        public string NewHousenumber { get; set; }

        public string NewZipcode { get; set; }

        public string NewCity { get; set; }

        public CollectionPointType NewType { get; set; }

        public double? NewInhabitants { get; set; }

        public double? NewInhabitants2 { get; set; }

        public int? NewTops { get; set; }

        public string NewName { get; set; }

        public string NewExternalId { get; set; }

        public string NewBuilding { get; set; }

        public string NewOwnername { get; set; }

        public List<Tour> NewTours { get; internal set; }

        public List<Tour> RemovedTours { get; internal set; }

        public bool HasChanges
        {
            get
            {
                // Any non-null New* value counts as a change. NewBuilding, NewOwnername,
                // BinChanges and the two tour lists are not consulted, so a diff holding only
                // those reports false.
                return this.NewStreet != null ||
                    this.NewHousenumber != null ||
                    this.NewZipcode != null ||
                    this.NewCity != null ||
                    this.NewType != null ||
                    this.NewInhabitants != null ||
                    this.NewInhabitants2 != null ||
                    this.NewTops != null ||
                    this.NewName != null ||
                    this.NewExternalId != null ||
                    this.NewBins.Count > 0 ||
                    this.ChangedBins.Count > 0 ||
                    this.DeletedBins.Count > 0;
            }
        }

        public int CompareTo(CollectionPointSynchronisationDiff other)
        {
            return 1;
        }
    }
}
