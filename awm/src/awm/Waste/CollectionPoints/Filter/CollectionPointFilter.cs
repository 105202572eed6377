using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Syralor;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Waste.CollectionPoints.Filter
{
    /// <summary>
    /// Ein Filterkriterium für Sammelstellen. Die Get...Filter Methoden erzeugen die Kriterien;
    /// der CollectionPointFilterController wendet sie an (alle müssen zutreffen).
    /// </summary>
    public class CollectionPointFilter
    {
        private readonly Func<CollectionPoint, bool> predicate;

        public CollectionPointFilter(Func<CollectionPoint, bool> predicate)
        {
            this.predicate = predicate;
        }

        /// <summary>
        /// True, wenn die Sammelstelle das Kriterium erfüllt.
        /// </summary>
        public bool Matches(CollectionPoint collectionPoint)
        {
            return predicate(collectionPoint);
        }

        /// <summary>
        /// Text is compared lower-cased and trimmed, with ß folded to "ss".
        /// </summary>
        private static string Normalize(string text)
        {
            return text.ToStringIfNotNull().Trim().ToLower().Replace("ß", "ss");
        }

        private static bool ContainsText(string value, string searchTerm)
        {
            return Normalize(value).Contains(Normalize(searchTerm));
        }

        /// <summary>
        /// Splits a list like "A, B;C" into its trimmed, normalized entries.
        /// </summary>
        private static List<string> SplitList(string text)
        {
            return text.ToStringIfNotNull().Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Normalize).Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// Creates a filter that keeps points for which the test gives the wanted result.
        /// </summary>
        private static CollectionPointFilter Create(Func<CollectionPoint, bool> test, bool isMatch)
        {
            return new CollectionPointFilter(cp => test(cp) == isMatch);
        }

        public static CollectionPointFilter GetTextFilter(string text, bool inverted = false)
        {
            return Create(cp => cp.Contains(text.ToStringIfNotNull().Trim()), !inverted);
        }

        public static CollectionPointFilter GetStreetFilter(string street, bool inverted = false)
        {
            return Create(cp => ContainsText(cp.Address.Street, street), !inverted);
        }

        public static CollectionPointFilter GetHousenumberFilter(string housenumber, bool inverted = false)
        {
            return Create(cp => ContainsText(cp.Address.Housenumber, housenumber), !inverted);
        }

        public static CollectionPointFilter GetZipcodeFilter(string zipcode, bool inverted = false)
        {
            return Create(cp => ContainsText(cp.Address.Zipcode, zipcode), !inverted);
        }

        public static CollectionPointFilter GetCityFilter(string city, bool inverted = false)
        {
            return Create(cp => ContainsText(cp.Address.City, city), !inverted);
        }

        public static CollectionPointFilter GetDistrictFilter(string district, bool inverted = false)
        {
            return Create(cp => ContainsText(cp.Address.District, district), !inverted);
        }

        /// <summary>
        /// Exact: the point is collected on exactly these weekdays. Otherwise on at least one of
        /// them.
        /// </summary>
        public static CollectionPointFilter GetWeekdayFilter(IEnumerable<DayOfWeek> weekdays, bool isExact)
        {
            var days = new HashSet<DayOfWeek>(weekdays);
            if (isExact)
            {
                return new CollectionPointFilter(cp => days.SetEquals(cp.Weekdays));
            }
            return new CollectionPointFilter(cp => cp.Weekdays.Any(days.Contains));
        }

        /// <summary>
        /// Keeps points with at least one bin of one of the fractions or of a sub fraction.
        /// </summary>
        public static CollectionPointFilter GetFractionFilter(IEnumerable<Fraction> fractions, bool inverted = false)
        {
            var list = fractions.ToList();
            return Create(cp => cp.Vats.Any(v => list.Any(f => v.Fraction.IsEqualOrInHierarchy(f))), !inverted);
        }

        public static CollectionPointFilter GetTypeFilter(IEnumerable<CollectionPointType> types, bool inverted = false)
        {
            var list = types.ToList();
            return Create(cp => list.Contains(cp.Type), !inverted);
        }

        public static CollectionPointFilter GetRegionFilter(GeographicRegion region)
        {
            return new CollectionPointFilter(cp => region != null && region.Contains(cp.Position));
        }

        /// <summary>
        /// Keeps points that lie in at least one of the regions.
        /// </summary>
        public static CollectionPointFilter GetRegionFilter(IEnumerable<GeographicRegion> regions, bool inverted = false)
        {
            var list = regions.ToList();
            return Create(cp => list.Any(r => r.Contains(cp.Position)), !inverted);
        }

        /// <summary>
        /// The group text may hold several groups separated by ',' or ';'; a point matches if its
        /// group equals one of them.
        /// </summary>
        public static CollectionPointFilter GetGroupFilter(string group, bool isMatch = true)
        {
            var groups = SplitList(group);
            return Create(cp => groups.Contains(Normalize(cp.Group)), isMatch);
        }

        /// <summary>
        /// Like the group filter, matched against the groups of the point's bins.
        /// </summary>
        public static CollectionPointFilter GetBinGroupFilter(string binGroup, bool isMatch = true)
        {
            var groups = SplitList(binGroup);
            return Create(cp => cp.Vats.Any(v => groups.Contains(Normalize(v.Group))), isMatch);
        }

        public static CollectionPointFilter GetOwnerFilter(string owner, bool isMatch = true)
        {
            return Create(cp => ContainsText(cp.OwnerName, owner), isMatch);
        }

        public static CollectionPointFilter GetZoneFilter(string zone, bool isMatch = true)
        {
            return Create(cp => Normalize(cp.Zone) == Normalize(zone), isMatch);
        }

        public static CollectionPointFilter GetTourFilter(Tour tour, bool isMatch = true)
        {
            return Create(cp => cp.TourList.Contains(tour), isMatch);
        }

        public static CollectionPointFilter GetServiceFilter(CollectionService service, bool isMatch = true)
        {
            return Create(cp => cp.Service == service, isMatch);
        }

        public static CollectionPointFilter GetTariffFilter(CollectionTariff tariff, bool isMatch = true)
        {
            return Create(cp => cp.CurrentTariffs.Contains(tariff), isMatch);
        }

        public static CollectionPointFilter GetHasCommentFilter()
        {
            return new CollectionPointFilter(cp => !string.IsNullOrWhiteSpace(cp.Comment));
        }

        public static CollectionPointFilter GetCommentFilter(string comment)
        {
            return new CollectionPointFilter(cp => ContainsText(cp.Comment, comment));
        }

        /// <summary>
        /// noVats keeps points without bins, hasVats points with bins; both or neither keep all.
        /// </summary>
        public static CollectionPointFilter GetVatCountFilter(bool noVats, bool hasVats)
        {
            return new CollectionPointFilter(cp => noVats == hasVats || (noVats ? cp.Vats.Count == 0 : cp.Vats.Count > 0));
        }

        /// <summary>
        /// Keeps points with a bin of the fraction (or a sub fraction) that is emptied with one of
        /// the given numbers of collections per year.
        /// </summary>
        public static CollectionPointFilter GetBinFractionAndCollectionsPerYearFilter(IEnumerable<int> collectionsPerYear, Fraction fraction)
        {
            var rhythms = new HashSet<int>(collectionsPerYear);
            return new CollectionPointFilter(cp => cp.Vats.Any(v => v.Fraction.IsEqualOrInHierarchy(fraction) && rhythms.Contains(v.CollectionsPerYear)));
        }

        public static CollectionPointFilter GetBinTypeFilter(BinType binType, bool isMatch = true)
        {
            return Create(cp => cp.Vats.Any(v => v.Type == binType), isMatch);
        }

        /// <summary>
        /// Keeps points without a usable position.
        /// </summary>
        public static CollectionPointFilter GetNotGeocodedFilter()
        {
            return new CollectionPointFilter(cp => !cp.Position.IsReallyValid());
        }
    }
}
