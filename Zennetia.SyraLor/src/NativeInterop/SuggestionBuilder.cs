/*
 * Turns geocoder matches into location-search suggestions: ConvertToSuggestions wraps the search
 * arguments in a SuggestionContext and maps each GeocodeAddress through CreateSuggestion. Each
 * match is reverse-geocoded at its point, or at its bounding box centre. FindRegionOffset then
 * lines up the match's own place names against the region chain of the reverse result, and that
 * offset decides which regions are reported and, for region results, their level. Confidence
 * blends distance from the search's location hint with the match's own confidence.
 */
namespace NativeInterop {
	using System;
	using System.Collections.Generic;
	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Geocoding;
	using Zennetia.SyraLor.Util;

	internal class SuggestionBuilder {
		/// <summary>
		/// Holds the search arguments so that CreateSuggestion can be passed as a one-argument
		/// converter.
		/// </summary>
		private sealed class SuggestionContext {
			public LocationSearchBaseArgs SearchArgs;
			internal LocationSearchSuggestion CreateSuggestion(GeocodeAddress geocodeAddress) {
				// Falls back to the bounding box centre when the match has no point; with neither,
				// no reverse geocode is done and the region offset stays at -999.
				LatLon location = geocodeAddress.Location != LatLon.Empty ? geocodeAddress.Location : geocodeAddress.BoundingBox != null ? geocodeAddress.BoundingBox.Center : LatLon.Empty;
				GeoCodeFull geoCodeFull = location != LatLon.Empty ? GeoCoder.ReverseGeoCodeFull(location) : null;
				Address address = geoCodeFull != null ? geoCodeFull.Address : null;
				int regionOffset = SuggestionBuilder.FindRegionOffset(geocodeAddress, address);
				LocationSearchSuggestion locationSearchSuggestion = new LocationSearchSuggestion
				{
					ResultType = SuggestionBuilder.GetResultType(geocodeAddress),
					Location = geocodeAddress.Location,
					Intersection = geocodeAddress.Intersection,
					BoundingBox = geocodeAddress.BoundingBox,
					Confidence = SuggestionBuilder.ComputeConfidence(geocodeAddress, this.SearchArgs),
					StreetNumberFull = geocodeAddress.Number > 0 ? geocodeAddress.Number.ToString() : null,
					StreetNumber = geocodeAddress.Number > 0 ? geocodeAddress.Number : -1,
					StreetName = string.IsNullOrEmpty(geocodeAddress.Street) ? null : geocodeAddress.Street,
					Regions = SuggestionBuilder.GetRegions(geocodeAddress, address, regionOffset),
					Subregions = ArrayUtils.FindAll(geocodeAddress.Subregions, delegate (string subregion)
					{
						return !string.IsNullOrEmpty(subregion);
					}),
					RegionLevel = SuggestionBuilder.GetRegionLevel(geocodeAddress, regionOffset),
					PostCode = string.IsNullOrEmpty(geocodeAddress.PostalCode) ? null : geocodeAddress.PostalCode,
					Country = geocodeAddress.Country,
					DisplayText = geocodeAddress.FormattedAddress,
					DisplayTextWithCountry = geocodeAddress.ToString(),
					Address = geocodeAddress.ToGeocodeResult().FoundAddress
				};
				// Runs after the initializer because the name is built from the fields set above.
				locationSearchSuggestion.SetNameFromOtherFields();
				// Only street results with a reverse-geocode hit get a link.
				if (geoCodeFull != null && locationSearchSuggestion.ResultType == LocationSearch.ResultType.Street) {
					locationSearchSuggestion.SetLink(geoCodeFull.StreetLink);
				}
				return locationSearchSuggestion;
			}
		}
		public static LocationSearchSuggestion[] ConvertToSuggestions(GeocodeAddress[] addresses, LocationSearchBaseArgs args) {
			SuggestionBuilder.SuggestionContext context = new SuggestionBuilder.SuggestionContext();
			context.SearchArgs = args;
			return ArrayUtils.ConvertAll(addresses, new Function<LocationSearchSuggestion, GeocodeAddress>(context.CreateSuggestion));
		}
		private static double ComputeConfidence(GeocodeAddress address, LocationSearchBaseArgs args) {
			// Weights distance 20% and match confidence 80%, so a distance score of 0.5 with
			// confidence 1.0 gives 0.1 + 0.8 = 0.9.
			return SuggestionBuilder.ComputeDistanceScore(address, args) * 0.2 + address.ConfidenceIgnoringAbsentParts * 0.8;
		}
		private static double ComputeDistanceScore(GeocodeAddress address, LocationSearchBaseArgs args) {
			LatLon latLon = address.Location;
			// Uses the same bounding-box-centre fallback as CreateSuggestion.
			if (latLon == LatLon.Empty && address.BoundingBox != null) {
				latLon = address.BoundingBox.Center;
			}
			return MathUtil.GetDistanceDissipationScore(latLon, args.LocationHint);
		}
		private static LocationSearch.ResultType GetResultType(GeocodeAddress address) {
			// A postcode match wins even when the match also carries a street name.
			if (address.MatchType == GeoCodeMatch.MATCH_ZIP) {
				return LocationSearch.ResultType.PostCode;
			}
			if (string.IsNullOrEmpty(address.Street)) {
				return LocationSearch.ResultType.Region;
			}
			return LocationSearch.ResultType.Street;
		}
		private static string[] GetRegions(GeocodeAddress geocodeAddress, Address reverseAddress, int regionOffset) {
			// A non-negative offset drops the reverse regions below it, so offset 1 over [A, B, C]
			// gives [B, C]. A negative offset comes from a match in subregions and keeps all
			// regions, and an offset past the end gives an empty array.
			if (reverseAddress != null && regionOffset != -999) {
				string[] regions = reverseAddress.Regions;
				int startIndex = Math.Max(regionOffset, 0);
				if (startIndex >= regions.Length) {
					return new string[0];
				}
				return new List<string>(regions).GetRange(startIndex, regions.Length - startIndex).ToArray();
			} else {
				return SuggestionBuilder.GetRegions(geocodeAddress);
			}
		}
		private static string[] GetRegions(GeocodeAddress geocodeAddress) {
			if (string.IsNullOrEmpty(geocodeAddress.City)) {
				return new string[]{geocodeAddress.Region};
			}
			return new string[]{geocodeAddress.City,geocodeAddress.Region};
		}
		private static int GetRegionLevel(GeocodeAddress address, int regionOffset) {
			// -999 marks no level; only region results get one, taken from the region offset when
			// a match was found, else from the match type.
			int regionLevel = -999;
			if (SuggestionBuilder.GetResultType(address) == LocationSearch.ResultType.Region) {
				regionLevel = regionOffset;
				if (regionLevel == -999) {
					regionLevel = SuggestionBuilder.GetRegionLevelFromMatchType(address);
				}
			}
			return regionLevel;
		}
		private static int FindRegionOffset(GeocodeAddress address, Address reverseAddress) {
			if (reverseAddress != null) {
				// Names run from smallest place to largest: subregions, then the city if present,
				// then the region, with empty entries removed.
				string[] names = ArrayUtils.FindAll(ArrayUtils.Concat(address.Subregions, SuggestionBuilder.GetRegions(address)), delegate (string name)
				{
					return !string.IsNullOrEmpty(name);
				});
				int remaining = names.Length - 1;
				int matchIndex;
				// Regions are matched first, and only the names still unmatched are then sought in
				// SubRegions, because remaining carries over between the two calls. An all-empty
				// name list leaves remaining at -1, so TryMatchTrailing finds no match.
				if (SuggestionBuilder.TryMatchTrailing(reverseAddress.Regions, names, ref remaining, out matchIndex)) {
					return matchIndex;
				}
				if (SuggestionBuilder.TryMatchTrailing(reverseAddress.SubRegions, names, ref remaining, out matchIndex)) {
					// Makes the offset negative, counting back from the end of SubRegions: names
					// [S, C, R] against Regions [C, X, R] match R and C but not S, and S at index
					// 1 of SubRegions [Y, S] returns 1 - 2 = -1.
					return matchIndex - reverseAddress.SubRegions.Length;
				}
			}
			return -999;
		}
		/// <summary>
		/// Walks candidates from the end, matching names[nameIndex] downward in order and skipping
		/// candidates that don't match; strings compare ordinally. On success candidateIndex is the
		/// position that matched names[0], and nameIndex keeps its progress for the caller's next
		/// call.
		/// </summary>
		private static bool TryMatchTrailing(string[] candidates, string[] names, ref int nameIndex, out int candidateIndex) {
			candidateIndex = candidates.Length - 1;
			while (candidateIndex >= 0 && nameIndex >= 0) {
				if (candidates[candidateIndex] == names[nameIndex]) {
					nameIndex = nameIndex - 1;
					if (nameIndex < 0) {
						return true;
					}
				}
				candidateIndex = candidateIndex - 1;
			}
			return false;
		}
		private static int GetRegionLevelFromMatchType(GeocodeAddress address) {
			// Maps match types onto the same scale as region offsets: suburb -1, city 0, region 1,
			// state 2; any other type yields -999.
			if (address.MatchType == GeoCodeMatch.MATCH_CITY) {
				return 0;
			}
			if (address.MatchType == GeoCodeMatch.MATCH_STATE || address.MatchType == GeoCodeMatch.MATCH_STATE_ALONE) {
				return 2;
			}
			if (address.MatchType == GeoCodeMatch.MATCH_REGION) {
				return 1;
			}
			if (address.MatchType == GeoCodeMatch.MATCH_SUBURB) {
				return -1;
			}
			return -999;
		}
		public static bool MatchesResultTypes(LocationSearchSuggestion suggestion, LocationSearchBaseArgs args) {
			// A suggestion passes only if its type is Street, Region or PostCode and that flag is
			// set in args.ResultTypes.
			return (suggestion.ResultType == LocationSearch.ResultType.Street && (args.ResultTypes & LocationSearch.ResultType.Street) != 0) || (suggestion.ResultType == LocationSearch.ResultType.Region && (args.ResultTypes & LocationSearch.ResultType.Region) != 0) || (suggestion.ResultType == LocationSearch.ResultType.PostCode && (args.ResultTypes & LocationSearch.ResultType.PostCode) != 0);
		}
	}
}
