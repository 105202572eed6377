/*
 * Maps free text to POI categories and finds nearby POIs as ranked suggestions. A sorted list of
 * name entries is built once, under a lock, from the POI type names and their plurals,
 * restaurant-type names and synonyms. FindPoiTypes binary-searches that list for exact or prefix
 * matches. SearchSuggestions queries POIs in steps around a box and drops near-duplicates as they
 * arrive. It then reverse-geocodes each POI into a suggestion, scores its confidence from
 * proximity and name similarity, sorts the suggestions and cuts them to the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
	internal class PoiLookup
	{
		/// <summary>
		/// Null until the first FindPoiTypes call. Kept in NameEntry order because AddEntry inserts
		/// each entry at its binary-search position, and FindPoiTypes relies on that order.
		/// </summary>
		static List<NameEntry> lookupEntries;
		const int SearchRadiusMiles = 10;
		const int EmptySearchRadiusMiles = 5;
		const double EditDistanceWeight = 0.15;
		const double MidWordPenalty = 0.2;
		const double SuffixWeight = 0.1;
		const double NoMatchScore = 0.3;
		const double PrefixWeight = 0.2;

		static object lookupLock = new Object();
		/// <summary>
		/// Returns each type at most once. A null or empty poiTypes means no filter; otherwise only
		/// listed types are kept.
		/// </summary>
		public static PoiType[] FindPoiTypes(string searchText, PoiType[] poiTypes, bool prefixMatch)
		{
			lock (lookupLock)
			{
				if (lookupEntries == null)
				{
					lookupEntries = BuildLookupEntries();
				}
			}

			searchText = StringUtil.Normalize(searchText).Trim();

			var key = new NameEntry { Name = searchText, Type = PoiType.Unknown };
			// Entries are ordered by ordinal name first, so names equal to or starting with
			// searchText form one contiguous run near this position.
			var index = lookupEntries.BinarySearch(key);
			if (index < 0)
			{
				// A negative result is the complement of the insertion point, e.g. -4 becomes 3.
				index = ~index;
			}

			var result = new Set<PoiType>();
			for (; index < lookupEntries.Count; index++)
			{
				var entry = lookupEntries[index];

				// Because the run is contiguous, the first non-matching entry ends the scan.
				if (!Matches(entry, searchText, prefixMatch))
					break;

				if (ArrayUtils.IsNullOrEmpty(poiTypes) || ArrayUtils.Contains(poiTypes, entry.Type))
				{
					result.Add(entry.Type);
				}
			}

			return result.ToArray();
		}

		static bool Matches(NameEntry entry, string searchText, bool prefixMatch)
		{
			// With prefixMatch, "pet" matches "petrol station"; without it the names must be
			// equal.
			return (prefixMatch && entry.Name.StartsWith(searchText, StringComparison.Ordinal))
				|| (!prefixMatch && entry.Name == searchText);
		}

		// Initialise lookup entries for POI type names
		static List<NameEntry> BuildLookupEntries()
		{
			var entries = new List<NameEntry>();

			AddPoiTypeNames(entries);
			AddRestaurantTypeNames(entries);
			AddSynonyms(entries);
			return entries;
		}


		private static void AddPoiTypeNames(List<NameEntry> entries)
		{
			foreach (PoiType poiType in Enum.GetValues(typeof(PoiType)))
			{
				if ((int)poiType == 0)
					continue;

				// A name like PetrolStation becomes "petrol station". Each growing phrase
				// ("petrol", then "petrol station") is added along with a plural form.
				string text = SplitCamelCase(poiType.ToString()).ToLower();
				var words = text.Split(new[] { ' ' });

				string phrase = String.Empty;
				foreach (var word in words)
				{
					phrase += (phrase.Length > 0 ? " " : string.Empty) + word;
					AddEntry(entries, phrase, poiType);

					string plural;

					// A "y" after a consonant becomes "ies" ("library" to "libraries"). Phrases
					// ending in ch, sh, ss or x take "es" ("church" to "churches"). Phrases ending
					// in s, ed or ing, or whose last word is "and", get no plural; the rest take
					// "s".
					if (phrase.EndsWith("y", StringComparison.Ordinal) && word.Length > 1 && "aeiou".IndexOf(phrase[phrase.Length - 2]) < 0)
					{
						plural = phrase.Substring(0, phrase.Length - 1) + "ies";
						AddEntry(entries, plural, poiType);
					}
					else if (phrase.EndsWith("ch", StringComparison.Ordinal) || phrase.EndsWith("sh", StringComparison.Ordinal) || phrase.EndsWith("ss", StringComparison.Ordinal) || phrase.EndsWith("x", StringComparison.Ordinal))
					{
						plural = phrase + "es";
						AddEntry(entries, plural, poiType);
					}
					else if (!phrase.EndsWith("s")
						&& !phrase.EndsWith("ed", StringComparison.Ordinal) && !phrase.EndsWith("ing", StringComparison.Ordinal) && word != "and")
					{
						plural = phrase + 's';
						AddEntry(entries, plural, poiType);
					}
				}
			}
		}

		private static void AddRestaurantTypeNames(List<NameEntry> entries)
		{
			// Each restaurant value is added to this offset and cast, so the lookup yields a
			// PoiType numbered 5800 above the restaurant value.
			const int RestaurantTypeOffset = 5800;

			foreach (PoiRestaurantType poiRestaurantType in Enum.GetValues(typeof(PoiRestaurantType)))
			{
				switch (poiRestaurantType)
				{
					case PoiRestaurantType.OTHER:
					case PoiRestaurantType.UNKNOWN:
						continue;
				}

				// A name like X_Y yields the entries "x" and "x y". No plurals are added here.
				var words = poiRestaurantType.ToString().ToLower().Split(new[]{'_'});

				string phrase = String.Empty;
				foreach (var word in words)
				{
					phrase += (phrase.Length > 0 ? " " : string.Empty) + word;
					AddEntry(entries, phrase, (PoiType)((int)poiRestaurantType + RestaurantTypeOffset));
				}

			}

		}

		private static void AddSynonyms(List<NameEntry> entries)
		{
			AddEntry(entries, "fuel", PoiType.PetrolStation);
			AddEntry(entries, "gas", PoiType.PetrolStation);
			AddEntry(entries, "dining", PoiType.Restaurant);
			AddEntry(entries, "motel", PoiType.HotelMotel);
			AddEntry(entries, "motels", PoiType.HotelMotel);
			AddEntry(entries, "lodging", PoiType.HotelMotel);
			AddEntry(entries, "public amenities", PoiType.ToiletPublicAmenities);
		}

		private static void AddEntry(List<NameEntry> entries, string name, PoiType type)
		{
			// The same name may appear under several types; only an identical name and type pair
			// is skipped.
			var key = new NameEntry { Name = name, Type = type };

			var index = entries.BinarySearch(key);
			if (index < 0)
			{
				entries.Insert(~index, key);
			}
		}

		private static string SplitCamelCase(string text)
		{
			// Puts a space before each capital that follows a lowercase letter, so "HotelMotel"
			// becomes "Hotel Motel". Runs of capitals stay joined.
			return Regex.Replace(text, @"(?<=[a-z])([A-Z])", " $1", RegexOptions.Compiled).Trim();
		}


		public static LocationSearchSuggestion[] SearchSuggestions(string searchText, LatLon location, PoiType[] poiTypes, Country[] countries, int limit, LocationSearch.ResultType resultKind, LocationSearch.SearchDepth depth)
		{
			// The zero-size box at the location is used for scoring, so proximity is measured from
			// the point itself. The inflated copy bounds the query.
			var searchBox = new BoundingBox { P1 = location, P2 = location };

			// Empty text searches 5 miles around the point; otherwise the radius is 10 miles.
			var radiusMiles = string.IsNullOrEmpty(searchText) ? EmptySearchRadiusMiles : SearchRadiusMiles;
			var radiusDegrees = MathUtil.ConvertUnits(radiusMiles, DistanceUnit.MILES, DistanceUnit.DEGREES);
			var queryBox = new BoundingBox(searchBox);
			queryBox.Inflate(radiusDegrees);

			return SearchSuggestions(searchText, queryBox, searchBox, poiTypes, countries, limit, resultKind, depth);
		}

		public static LocationSearchSuggestion[] SearchSuggestions(string searchText, BoundingBox searchBox, PoiType[] poiTypes, Country[] countries, int limit, LocationSearch.ResultType resultKind, LocationSearch.SearchDepth depth)
		{
			// Here the same box both bounds the query and scores proximity.
			return SearchSuggestions(searchText, searchBox, searchBox, poiTypes, countries, limit, resultKind, depth);
		}

		private static LocationSearchSuggestion[] SearchSuggestions(string searchText, BoundingBox queryBox, BoundingBox scoreBox, PoiType[] poiTypes, Country[] countries, int limit, LocationSearch.ResultType resultKind, LocationSearch.SearchDepth depth)
		{
			// The number of extra POIs allowed beyond the limit before the query stops outright.
			var overflowCount = GetSearchLimit(depth);

			var pois = new List<Poi>();

			DataQuery.QueryPoiInSteps(
				queryBox,
				poiTypes,
				searchText,
				countries,
				poi =>
					{
						AddUnique(pois, poi);

						// Once the limit is reached, the current step finishes. At limit plus
						// overflow (e.g. 10 + 40 = 50 at medium depth) the query stops. AddUnique
						// can remove entries, so the count can drop between calls.
						if (pois.Count >= limit)
						{
							if (pois.Count >= limit + overflowCount)
							{
								return DataQueryContinue.Stop;
							}
							return DataQueryContinue.FinishStep;
						}

						return DataQueryContinue.KeepGoing;
					},
				GetCandidateCount(depth, searchText));

			var suggestions = ToSuggestions(pois, searchText, scoreBox, resultKind);

			Array.Sort(suggestions, LocationSearch.CompareByConfidence);

			// POIs without an address are dropped in ToSuggestions, so fewer than limit
			// suggestions can come back.
			return ArrayUtils.SubArray(suggestions, 0, new[] { suggestions.Length, limit }.Min());
		}

		static int GetSearchLimit(LocationSearch.SearchDepth depth)
		{
			switch (depth)
			{
				case LocationSearch.SearchDepth.Low:
					return (int)SearchLimit.Small;
				case LocationSearch.SearchDepth.High:
					return (int)SearchLimit.Large;
				default:
					return (int)SearchLimit.Medium;
			}
		}

		static int GetCandidateCount(LocationSearch.SearchDepth depth, string searchText)
		{
			if (!string.IsNullOrEmpty(searchText))
				return (int)CandidateCount.Low;

			switch (depth)
			{
				case LocationSearch.SearchDepth.Low:
					return (int)CandidateCount.Low;
				case LocationSearch.SearchDepth.High:
					return (int)CandidateCount.High;
				default:
					return (int)CandidateCount.Normal;
			}
		}

		// Remove duplicate POIs
		static void AddUnique(List<Poi> pois, Poi poi)	// if possible, keep the new one
		{
			// The shorter name wins. A new POI is dropped when its name contains a nearby existing
			// name, equal names included. An existing POI is removed when its name strictly
			// contains the new name. So "Joe's Cafe Downtown" arriving after "Joe's Cafe" is
			// dropped, while in the reverse order it replaces the earlier entry.
			var name = NormalizeName(poi);

			foreach (var existing in pois)
			{
				if (IsDuplicate(poi, existing, name, NormalizeName(existing), true))
					return;
			}

			for (int index = pois.Count - 1; index >= 0; index--)
			{
				if (IsDuplicate(pois[index], poi, NormalizeName(pois[index]), name, false))
				{
					pois.RemoveAt(index);
				}
			}
			pois.Add(poi);
		}

		static bool IsDuplicate(Poi first, Poi second, string firstName, string secondName, bool allowEqualLength)
		{
			// The | operator binds tighter than &&, so this reads: contains && (longer |
			// allowEqualLength).
			var nameMatches = firstName.IndexOf(secondName, StringComparison.Ordinal) >= 0 && firstName.Length > secondName.Length | allowEqualLength;
			var sameNameAndPhone = firstName.Length == secondName.Length && first.Phone == second.Phone;

			// The bounds are squared metres: with the same name length and the same phone, POIs
			// up to 3000 m apart count as duplicates, otherwise up to 1000 m.
			var maxDistanceSquared = sameNameAndPhone ? 9000000 : 1000000;

			return nameMatches && MathUtil.DistanceSquared(first.Location, second.Location) < maxDistanceSquared;
		}

		// Normalizes for Poi search, including "&"
		static string NormalizeName(Poi poi)	
		{
			string name = StringUtil.Normalize(poi.Name);
			// Makes "A & B" and "A and B" compare as the same name.
			return name.Replace("&", "and");
		}

		static LocationSearchSuggestion[] ToSuggestions(IEnumerable<Poi> pois, string searchText, BoundingBox bounds, LocationSearch.ResultType resultKind)
		{

			return ArrayUtils.FindAll(ArrayUtils.ConvertAll<Poi, LocationSearchSuggestion>(pois, poi =>
				{
					// A null result or missing address yields null, which FindAll removes below.
					var fc = GeoCoder.ReverseGeoCodeFull(poi.Location);
					if (fc == null || fc.Address == null)
						return null;

					var address = fc.Address;

					// Display text, street name and found address below are all built from the
					// address after the street number is removed.
					address.StripStreetNumber();

					var suggestion = new LocationSearchSuggestion
					{
						Name = poi.Name,
						ResultType = resultKind,
						PoiTypes = new[] { poi.Type },
						Location = poi.Location,
						Intersection = fc.Intersection,
						BoundingBox = null,
						Confidence = ComputeConfidence(poi.Name, poi.Location, searchText, bounds),
						StreetName = string.IsNullOrEmpty(address.PrimaryName) ? null : address.PrimaryName,
						Regions = address.Regions, 
						Subregions = address.SubRegions,
						RegionLevel = -999,	
						PostCode = string.IsNullOrEmpty(address.PostalCode) ? null : address.PostalCode,
						Country = address.Country, 
						DisplayText = FormatDisplayText(poi, address, false),
						DisplayTextWithCountry = FormatDisplayText(poi, address, true),
						Address = address.ToGeocodeResult().FoundAddress,
						CustomData = BuildCustomData(poi)
					};
					suggestion.SetLink(fc.StreetLink);

					return suggestion;
				}), suggestion => suggestion != null);		// remove null items
		}


		/// <summary>
		/// Exposes the POI phone under the "Phone" key.
		/// </summary>
		static Dictionary<string, object> BuildCustomData(Poi poi)
		{
			var data = new Dictionary<string,object>();
			data.Add("Phone", poi.Phone);
			return data;
		}

		public static double ComputeConfidence(string name, LatLon location, string searchText, BoundingBox bounds)
		{
			if (!string.IsNullOrEmpty(searchText))
			{
				// With text, proximity and name each weigh 0.4 and a constant 0.2 is added. For
				// example, proximity 1.0 and name 0.5 give 0.4 + 0.2 + 0.2 = 0.8. Without text,
				// proximity alone is the score.
				return ProximityScore(location, bounds) * 0.4
					+ NameScore(name, searchText) * 0.4
					+ (1.0 - 0.4 - 0.4);
			}
			else
			{
				return ProximityScore(location, bounds) * 1.0 + 0.0;
			}
		}

		static double ProximityScore(LatLon location, BoundingBox bounds)
		{
			var closest = bounds.ClosestPointTo(location);
			var distancePenalty = 1.0 - MathUtil.GetDistanceDissipationScore(location, closest);
			var centerPenalty = (1.0 - MathUtil.GetDistanceDissipationScore(bounds.Center, closest)) / 10.0;
			// The score drops by the distance penalty from the POI to the box's closest point,
			// plus a tenth of the penalty from the box centre to that point, and is floored at 0.
			return Math.Max(0.0, 1.0 - distancePenalty - centerPenalty);
		}

		static double NameScore(string name, string searchText)
		{
			name = StringUtil.Normalize(name);
			searchText = StringUtil.Normalize(searchText);

			int index = name.IndexOf(searchText, StringComparison.Ordinal);
			if (index < 0)
			{
				// no match
				var distance = MathUtil.EditDistance(name, searchText);

				// With no substring match the score decays with edit distance. A distance of 4
				// gives 0.3 / (4 * 0.15 + 1) = 0.1875.
				return NoMatchScore / (distance * EditDistanceWeight + 1.0);
			}

			var prefix = name.Substring(0, index);
			var suffix = name.Substring(index + searchText.Length);

			var wordStartFactor = 1.0;
			// TrimEnd with no characters trims whitespace. A prefix that does not end in
			// whitespace means the match starts mid-word, which scales the score by 0.2.
			if (prefix.Length > 0 && prefix.TrimEnd(new char[0]).Length == prefix.Length)
			{
				wordStartFactor = MidWordPenalty;
			}

			var prefixFactor = 1.0 / (prefix.Length * PrefixWeight + 1.0);

			var suffixFactor = 1.0 / (suffix.Length * SuffixWeight + 1.0);

			// For the name "the pizza place" and the search "pizza", the prefix "the " gives 1/1.8
			// and the suffix " place" gives 1/1.6, so the score is about 0.347.
			return wordStartFactor * prefixFactor * suffixFactor;
		}

		static string FormatDisplayText(Poi poi, Address address, bool withCountry)
		{
			// The country variant uses the address's ToString; the other uses FormattedAddress.
			return string.Format("{0}, {1}", poi.Name, withCountry ? address.ToString() : address.FormattedAddress);
		}

		/// <summary>
		/// Orders by ordinal name, then by type, so one name can map to several types and exact
		/// duplicates can be detected.
		/// </summary>
		class NameEntry : IComparable<NameEntry>
		{
			public string Name;
			public PoiType Type;

			public int CompareTo(NameEntry other)
			{
				var index = string.CompareOrdinal(Name, other.Name);
				if (index == 0)
				{
					return Type.CompareTo(other.Type);
				}
				return index;
			}
		}

		/// <summary>
		/// These are overflow counts beyond the caller's limit, not the limit itself.
		/// </summary>
		private enum SearchLimit
		{
			Small = 10,
			Medium = 40,
			Large = 80
		}

		/// <summary>
		/// Passed to QueryPoiInSteps as its candidate count.
		/// </summary>
		private enum CandidateCount
		{
			Low = 2,
			Normal = 3,
			High = 4
		}
	}
}
