/*
 * Builds an autocomplete query from structured address components, normalizing every component
 * value when constructed and deriving region and postcode candidates from them. Resolve then
 * applies a normalization profile and fills in the primary query, units, street numbers and cross
 * streets. Each candidate's position is shifted by the total length of the components that come
 * before it, so spans point into the full query rather than into one component. Resolve depends on
 * RegionQueries and PossiblePostcodes having been set by the constructor, and its own steps must
 * run in their written order.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
	/// <summary>
	/// This class is an implementation of AutocompleteQuery built from structured address components (street name,
	/// street number, unit, cross street, postcode and regions). The components are normalized in the constructor.
	/// </summary>
	internal class StructuredAddressQuery : AutocompleteQuery
	{
		#region IAutocompleteQuery Members

		private StructuredAddressComponents queryProperties;

		private QueryCandidate primaryQuery;

		private PostcodeQuery primaryQueryPostcode;

		#endregion

		#region IQuery Members

		public override int Priority
		{
			get
			{
				// Priority is the sum of the trimmed lengths of all component values, e.g. "Main
				// St" (7) and " 12 " (2) give 9.
				int[] lengths = ArrayUtils.ConvertAll(queryProperties, delegate(AddressComponent piece) { return piece.Value.Trim().Length; });
				return ArrayUtils.Aggregate(lengths, delegate(int c1, int c2) { return c1 + c2; });
			}
		}

		public override QueryCandidate PrimaryQuery
		{
			get
			{
				return primaryQuery;
			}
			protected set
			{
				primaryQuery = value;
			}
		}

		public override string QueryText
		{
			get
			{
				// The value of the last component of type Other, or empty when there is none.
				AddressComponent[] otherComponents = ArrayUtils.FindAll(queryProperties, delegate(AddressComponent piece) { return piece.Type == Progress.Other; });
				AddressComponent lastOther = ArrayUtils.LastOrNull(otherComponents);
				if (lastOther == null)
					return string.Empty;

				return lastOther.Value;
			}
		}

		public override bool IsComplete
		{
			get
			{
				// Complete only when there is no street name component.
				return queryProperties.StreetName == null;
			}
		}

		internal override RouteSearcher.FlagSet Strategy
		{
			get
			{
				return RouteSearcher.FlagSet.Ferry;
			}
		}
		#endregion

		public StructuredAddressQuery(StructuredAddressComponents queryProperties, AutocompleteGeocoder.ExcludedResults excludedResults)
		{
			this.queryProperties = new StructuredAddressComponents(queryProperties);
			this.ExcludedResultSet = excludedResults;
			// Values are normalized here, before InitFields, so region and postcode candidates
			// carry the normalized text.
			ArrayUtils.ForEach(this.queryProperties, delegate(AddressComponent property)
				{
					property.Value = AutocompleteGeocoder.NormalizeQueryString(property.Value, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieWithQueryTreeSafeIndexing);
				});
			InitFields();
		}

		public StructuredAddressQuery(StructuredAddressQuery original)
			: base(original)
		{
			// Only the components are copied here; other state is left to the base constructor.
			queryProperties = new StructuredAddressComponents(original.queryProperties);
		}

		public override AutocompleteQuery Duplicate()
		{
			return new StructuredAddressQuery(this);
		}


		public override string ToString()
		{
			// Empty while QueryGraph is null; InitStructuredQuery is where it is set.
			if (QueryGraph == null)
				return string.Empty;
			return QueryGraph.FullQuery;
		}

		public override void Resolve(LocalRepository currentRepository, Country country, uint? maxResults, NormalizationProfile profile)
		{
			CurrentRepository = currentRepository;
			// A query that has a mile marker keeps its earlier state; only the repository is
			// replaced.
			if (HasMileMarker)
				return;

			AddressFormatFlags = profile.AddressFormatFlags;
			Country = country;

			// InitAssociatedProperties reads PrimaryQuery as left by InitStructuredQuery, so the
			// two calls must stay in this order.
			CreatePostcoder(maxResults, country);

			InitStructuredQuery(profile);
			InitAssociatedProperties();
		}

		/// <summary>
		/// Assigns variables on the query (RegionQueries, PossiblePostcodes)
		/// </summary>
		private void InitFields()
		{
			RegionQueries = ComputeRegionQueries();
			AddressComponent postcode = queryProperties.Postcode;
			if (postcode != null)
			{
				// Index is the combined length of the components preceding the postcode. Without a
				// postcode, every region becomes a possible postcode, sharing the RegionQueries
				// list.
				int index = queryProperties.GetPrecedingLength(postcode);
				PossiblePostcodes = new List<QueryCandidate> { new QueryCandidate { Value = postcode.Value, Index = index } };
			}
			else
				PossiblePostcodes = RegionQueries;
		}

		private void InitStructuredQuery(NormalizationProfile profile)
		{
			queryProperties.ApplyNormalizationProfile(profile);
			AddressUnitDetector addressUnitDetector = profile.AddressUnitDetector;
			QueryGraph = new AddressMatcher(queryProperties);

			AddressComponent streetName = queryProperties.StreetName;

			// Offset of the street name, used to move unit, number and cross-street spans found
			// inside it to full-query positions.
			int partLength = streetName != null ? queryProperties.GetPrecedingLength(streetName) : 0;
			if (streetName != null)
			{
				PrimaryQuery = new QueryCandidate { Value = streetName.Value, Index = partLength };
				PossiblePrimaryQueries = new List<QueryCandidate> { PrimaryQuery };
			}

			// Without a street name, the first region stands in as the primary query.
			if (PrimaryQuery == null && RegionQueries.Count > 0)
				PrimaryQuery = RegionQueries[0];

			if (PrimaryQuery != null)
				PossiblePrimaryQueries = new List<QueryCandidate> { PrimaryQuery };

			AddressComponent unit = queryProperties.Unit;
			if (addressUnitDetector != null)
			{
				if (unit != null)
				{
					// When the detector finds nothing in the unit text, the whole value becomes
					// one Unit match, e.g. unit "4B" after 10 preceding characters gives Start 10,
					// Length 2.
					PossibleUnits = addressUnitDetector.GetPoBoxDescriptors(unit.Value);
					int unitPortionLength = queryProperties.GetPrecedingLength(unit);
					ArrayUtils.ForEach(PossibleUnits, delegate(AddressUnitDetector.UnitMatch possibleUnit) { possibleUnit.Start += unitPortionLength; });
					if (PossibleUnits.Count == 0)
						PossibleUnits.Add(new AddressUnitDetector.UnitMatch { Start = unitPortionLength, Length = unit.Value.Length, Unit = new AddressUnit(UnitType.Unit, unit.Value) });
				}
				else if (streetName != null)
				{
					// With no unit component, unit descriptors are searched for in the street name
					// instead.
					PossibleUnits = addressUnitDetector.GetPoBoxDescriptors(streetName.Value);
					ArrayUtils.ForEach(PossibleUnits, delegate(AddressUnitDetector.UnitMatch possibleUnit) { possibleUnit.Start += partLength; });
				}
			}

			PossibleStreetNumbers = new List<StreetNumberCandidate>();
			AddressComponent streetNumber = queryProperties.StreetNumber;
			if (streetNumber != null)
			{
				// The candidate is built at position 0 of its own text and then shifted by the
				// length of the preceding components.
				StreetNumberCandidate number = CreateStreetNumberCandidate(streetNumber.Value, 0);
				if (number != null)
				{
					PossibleStreetNumbers.Add(number);
					int streetNumberLength = queryProperties.GetPrecedingLength(streetNumber);
					ArrayUtils.ForEach(PossibleStreetNumbers, delegate(StreetNumberCandidate stNumber) { stNumber.Start += streetNumberLength; });
				}
			}
			else if (streetName != null)
			{
				// With no street number component, numbers are parsed out of the street name.
				PossibleStreetNumbers = ParseStreetNumbers(streetName.Value);
				ArrayUtils.ForEach(PossibleStreetNumbers, delegate(StreetNumberCandidate stNumber) { stNumber.Start += partLength; });
			}

			AddressComponent crossStreet = queryProperties.CrossStreet;
			// Supplying a cross street while excluding cross-street results is contradictory and
			// throws.
			if (ExcludedResultSet.HasFlag(AutocompleteGeocoder.ExcludedResults.CrossStreets))
			{
				if (crossStreet != null)
					throw new ArgumentException("Arguments included cross streets, but excluded cross street results.");
			}
			else
			{
				if (crossStreet != null)
				{
					int strOffset = queryProperties.GetPrecedingLength(crossStreet);
					int length = crossStreet.Value.Length + 2;
					CrossStreets = new List<CrossStreetMatch> { new CrossStreetMatch { Start = strOffset, Length = length, GroupStart = strOffset, GroupLength = length } };
					// The cross street also becomes a primary candidate, but only when a primary
					// list already exists.
					if (PossiblePrimaryQueries != null)
						PossiblePrimaryQueries.Add(new QueryCandidate { Index = strOffset, Value = crossStreet.Value });
				}
				else if (streetName != null)
				{
					// Cross-street spans are matched inside the street name by the profile's regex
					// and shifted to query positions.
					CrossStreets = MatchRegexSpans(streetName.Value, profile.CrossStreetRegex);

					ArrayUtils.ForEach(CrossStreets, delegate(CrossStreetMatch t) { t.Start += partLength; });
				}
			}
				
		}

		private List<QueryCandidate> ComputeRegionQueries()
		{
			List<QueryCandidate> regions = new List<QueryCandidate>();
			foreach (AddressComponent regionP in queryProperties.OtherComponents)
			{
				// Each Other component becomes a region candidate indexed at its offset in the
				// full query.
				int queryOffset = queryProperties.GetPrecedingLength(regionP);
				regions.Add(new QueryCandidate { Value = regionP.Value, Index = queryOffset });
			}
			return regions;
		}

		private void InitAssociatedProperties()
		{
			// A primary postcode query is kept only when there is exactly one possible postcode,
			// no street name, and the parsed postcode leaves a non-empty Remainder; in every other
			// case it is cleared to null. When kept and no primary query exists yet, the postcode
			// candidate becomes the primary query.
			if (PossiblePostcodes.Count == 1 && queryProperties.StreetName == null) 
			{
				QueryCandidate postcodeTuple = PossiblePostcodes[0];
				PrimaryQueryPostcode = new PostcodeQuery(postcodeTuple.Value, postcodeTuple.Value, CurrentPostcoder, Country);

				if (!string.IsNullOrEmpty(PrimaryQueryPostcode.Remainder))
				{
					if (PrimaryQuery == null)
						PrimaryQuery = postcodeTuple;
					return;
				}
			}
			PrimaryQueryPostcode = null;
		}

		public override PostcodeQuery PrimaryQueryPostcode
		{
			get
			{
				return primaryQueryPostcode;
			}
			protected set
			{
				primaryQueryPostcode = value;
			}
		}


}
}
