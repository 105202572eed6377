/*
 * Holds the search state for one matched street and resolves its house number, postcodes, names
 * and location from the street's offsets and zips. AddCrossStreet runs each candidate through a
 * delegate that merges it with an earlier match, builds a cross-street link, calls ValidateMatch
 * and indexes the link in a per-instance R-tree. ValidateMatch remembers failed and accepted
 * results under keys built by MakeCacheKey. MergeStreet folds a duplicate into the entry stored
 * under the same lookup key and picks the route group by cost and profile. The caches used by
 * ValidateMatch are only created by AddCrossStreet, so that method must run first, and
 * cross-street ids come from a static counter shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.Measurement;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
	internal sealed class CachedStreetData : StreetData
	{
		internal AutocompleteQuery.PostcodeQuery Region;
		/// <summary>
		/// The searched address; HouseNumber and Suffix read from it. GetLocation() reads it with
		/// no null check, so it must be set before that call.
		/// </summary>
		internal StreetAddress searchKey;
		internal List<MatchScore> Tags;
		/// <summary>
		/// Set by AddStreetInternal each time an offset is added.
		/// </summary>
		internal bool HasChanges;
		/// <summary>
		/// Set by ToChild on every part made by SplitByPostcodeGroups.
		/// </summary>
		internal CachedStreetData Parent;
		internal bool SkipNameMatch;
		internal bool UsesCrossStreet;
		internal bool HasSubstitute;
		internal AutocompleteGeocoderSuggestion Suggestion;
		/// <summary>
		/// Set by MarkExactMatch; copied into a cross-street link's HasLeft and HasRight.
		/// </summary>
		internal bool IsPrimaryMatch;
		/// <summary>
		/// Maps each street offset to the route group registered for it, so ToChild can give a
		/// split part its own group. Created on first use.
		/// </summary>
		private Dictionary<uint, RouteState> groupsByOffset;
		/// <summary>
		/// The tag ResolveSearchText last added, kept so the next call can remove it before adding
		/// a new one.
		/// </summary>
		private MatchScore namedIntersectionTag;
		/// <summary>
		/// Static, so ids for new cross-street index items are unique across all instances.
		/// </summary>
		private static int nextCrossStreetId;
		private StreetSet crossStreet;
		/// <summary>
		/// Id returned by IndexCrossStreet; LookupKey builds the key of a cross-street entry from
		/// it.
		/// </summary>
		private int crossStreetId;
		private RTree crossStreetIndex;
		private int crossStreetCount;
		/// <summary>
		/// Postcode of the zip on the house number's side; when set, Postcodes returns only this
		/// value.
		/// </summary>
		private string primaryPostcode;
		/// <summary>
		/// The location cache is keyed by this number together with cachedComponentCount, which is
		/// compared with offsets.Count.
		/// </summary>
		private int cachedStreetNumber;
		private int cachedComponentCount;
		private FeatureInfo cachedFeature;
		private RouteState group;
		/// <summary>
		/// Built lazily by SortedPostcodes; AddZip and CopyFrom set it to null so it is rebuilt.
		/// </summary>
		private string[] sortedPostcodes;
		/// <summary>
		/// Keys from MakeCacheKey for which validation failed with a region error.
		/// </summary>
		private Set<ulong> failedKeys;
		private Set<ulong> skippedNodeKeys;
		private Dictionary<ulong, MatchInfo> matchInfoCache;
		/// <summary>
		/// Starts at int.MaxValue so the Math.Min in MergeStreet takes any real score.
		/// </summary>
		internal int MatchScore = int.MaxValue;
		internal AutocompleteGeocoder.AllowedMatches AllowedMatchTypes = AutocompleteGeocoder.AllowedMatches.Permissive;
		/// <summary>
		/// Counts of zips over this street's segments, kept only when there is a cross street.
		/// </summary>
		private Dictionary<uint, int> zipCounts = new Dictionary<uint, int>();
		/// <summary>
		/// Each distinct route group registered with RegisterGroup; FindMatchingGroup searches it.
		/// </summary>
		private List<RouteState> groups = new List<RouteState>();
		/// <summary>
		/// Zips on the side of a segment that holds the house number.
		/// </summary>
		private Set<uint> namedZips = new Set<uint>();
		private LatLon cachedLocation = LatLon.Empty;
		private LatLon cachedEntrance = LatLon.Empty;
		private string cachedNumberText = string.Empty;
		/// <summary>
		/// Point index from the last native lookup for cachedStreetNumber; -1 makes GetStreetLink
		/// fall back to FirstLink.
		/// </summary>
		private int cachedPointIndex = -1;

		internal CachedStreetData(Country country, string[] names) : base(country, names)
		{
		}

		internal CachedStreetData(StreetData source, Country country) : base(source, country)
		{
		}

		/// <summary>
		/// The number of single streets the data holds.
		/// </summary>
		internal int NumberOfIndividualStreets
		{
			get { return IndividualStreets.Length; }
		}

		/// <summary>
		/// The names the street was searched by: the normalized search names, else its names.
		/// </summary>
		internal string[] SearchedNames
		{
			get { return NormalizedSearchNames != null && NormalizedSearchNames.Length > 0 ? NormalizedSearchNames : Names; }
		}

		/// <summary>
		/// The number of the data file the street is in.
		/// </summary>
		internal uint FileNo
		{
			get { return file; }
		}

		/// <summary>
		/// -1 when there is no search key.
		/// </summary>
		internal int HouseNumber
		{
			get
			{
				if (searchKey != null)
					return searchKey.EffectiveStreetNumberAsInt;
				return -1;
			}
		}

		internal string Suffix
		{
			get
			{
				if (searchKey != null)
					return searchKey.EffectiveStreetNumber;
				return null;
			}
		}

		internal StreetSet CrossStreet
		{
			get { return crossStreet; }
		}

		internal string CrossStreetName
		{
			get
			{
				if (crossStreet == null)
					return null;
				return crossStreet.Name;
			}
		}

		/// <summary>
		/// Only the listed fields are carried over. Tags and crossStreet are references to the same
		/// objects, and the caches, zip counts and groups start empty. Group is set through its
		/// property, so IsFinal on the shared RouteState is recomputed against the clone's empty
		/// namedZips and becomes false.
		/// </summary>
		internal override StreetData Clone()
		{
			return new CachedStreetData(this, Country)
			{
				Region = Region,
				Group = Group,
				searchKey = searchKey,
				MatchScore = MatchScore,
				Tags = Tags,
				AllowedMatchTypes = AllowedMatchTypes,
				crossStreet = crossStreet,
				HasSubstitute = HasSubstitute
			};
		}

		internal int CrossStreetCountValue
		{
			get { return crossStreetCount; }
		}

		/// <summary>
		/// Street names are normalized at the same level as location-trie queries, so stored and
		/// searched names compare alike.
		/// </summary>
		protected override string NormalizeStreetName(string name)
		{
			return AutocompleteGeocoder.NormalizeQueryString(name, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
		}

		internal RouteState Group
		{
			get { return group; }
			// IsFinal becomes true only when there are named zips, the group has allowed ids, and
			// none of them is a named zip. This writes to the RouteState object itself, which
			// other entries may share.
			set
			{
				group = value;
				if (group != null)
					group.IsFinal = !GroupMatchesNamedZips(group);
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override string[] Postcodes
		{
			get
			{
				if (primaryPostcode != null)
					return new string[] { primaryPostcode };
				return base.Postcodes;
			}
		}

		/// <summary>
		/// Returns the value from PostcodeLookup for the primary postcode and gives the raw
		/// postcode through the out parameter; both are null when no primary postcode is known.
		/// </summary>
		internal string FormatPostcode(out string postcode)
		{
			postcode = primaryPostcode;
			if (postcode != null)
				return PostcodeLookup.GetPostcodeValue(file, Country, postcode, HouseNumber, Names);
			return postcode;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string[] SortedPostcodes
		{
			get
			{
				if (sortedPostcodes == null)
				{
					Set<uint> zips = GetZipsForSearch();
					// When the search zips are a non-empty set of a different size than all zips,
					// group data is present, so Group is non-null here. The names come from the
					// zips the group allows, with duplicates dropped.
					if (zips.Count > 0 && zips.Count != this.zips.Count)
					{
						uint[] sharedZips = Group.AllowedIds.IntersectionWith(this.zips).ToArray();
						var names = new Set<string>(ArrayUtils.ConvertAll<uint, string>(sharedZips, GetPostcodeName));
						sortedPostcodes = names.ToArray();
					}
					else
					{
						sortedPostcodes = base.Postcodes;
					}

					// Moves the primary postcode to the front by swapping. For example
					// ["A","B","P"] with primary "P" gives index 2 and becomes ["P","B","A"];
					// index 0 or -1 leaves the order unchanged.
					if (!string.IsNullOrEmpty(primaryPostcode))
					{
						int index = Array.IndexOf(sortedPostcodes, primaryPostcode);
						if (index > 0)
						{
							string first = sortedPostcodes[0];
							sortedPostcodes[0] = primaryPostcode;
							sortedPostcodes[index] = first;
						}
					}
				}
				return sortedPostcodes;
			}
		}

		/// <summary>
		/// Data with a cross street is never split, and neither is data for which GetZipGroups
		/// returns null. Otherwise each filtered part becomes a child that has this object as its
		/// Parent and the group registered for its first offset.
		/// </summary>
		internal CachedStreetData[] SplitByPostcodeGroups()
		{
			if (crossStreet != null)
				return new CachedStreetData[] { this };

			IEnumerable<List<uint>> offsetGroups = GetZipGroups();
			if (offsetGroups == null)
				return new CachedStreetData[] { this };

			StreetData[] parts = FilterSplitStreets(offsetGroups);
			return Array.ConvertAll<StreetData, CachedStreetData>(parts, ToChild);
		}

		private StreetData[] FilterSplitStreets(IEnumerable<List<uint>> offsetGroups)
		{
			// The location check is skipped when there is no house number or when this data cannot
			// place the number itself.
			bool skipLocationCheck = HouseNumber < 0 || !GetLocation().IsValid;
			Set<uint> sharedZips = GetSharedGroupZips();

			Func<StreetData, bool> filter = delegate(StreetData part)
			{
				// Each part loads its names before it is checked. A part that cannot place the
				// parent's house number is kept only if its zips meet the shared group zips.
				part.SetNames();
				if (!skipLocationCheck)
				{
					if (!((CachedStreetData)part).GetLocation(HouseNumber, Suffix).IsValid)
						return part.zips.Intersects(sharedZips);
				}
				return true;
			};

			return SplitGroups(offsetGroups, filter);
		}

		private Set<uint> GetSharedGroupZips()
		{
			// Returns an empty set when group data is undefined or only one group is registered.
			if (modelPartIsUndefinedOrContainsOneModel() || groups.Count == 1)
				return new Set<uint>();
			return getZipFilteredBySharedZips();
		}

		/// <summary>
		/// Creates the validation caches on the first call. The delegate passed to ApplyOptions
		/// first tries to merge the candidate into an earlier match. If the record has an owner
		/// street it builds a link, and a closed link turns the candidate into a plain street
		/// search under the owner's name. It then validates the street, checks the names across the
		/// link, and finally reports false when an existing entry under the same key is kept
		/// instead.
		/// </summary>
		internal CachedStreetData AddCrossStreet(CacheRecord record, bool requireLocation, MatchValidator validator, ValidatedCallback callback)
		{
			if (failedKeys == null)
			{
				failedKeys = new Set<ulong>();
				matchInfoCache = new Dictionary<ulong, MatchInfo>();
				skippedNodeKeys = new Set<ulong>();
			}

			return (CachedStreetData)ApplyOptions(record.Revision, new StreetData.SearchOptions(delegate(StreetData candidate)
			{
				CachedStreetData street = candidate as CachedStreetData;
				street.searchKey = record.Metadata ?? new StreetAddress();

				if (TryMergeWithExisting(street, record))
					return true;

				street.Tags = record.Items;
				street.SkipNameMatch = record.IsCacheable;

				// Stays empty when there is no owner; it is only read when a link exists.
				string[] crossNames = new string[0];
				StreetSet.CrossStreetLink link = null;

				if (record.Owner != null)
				{
					crossNames = street.Names;
					link = CreateCrossStreetLink(street, record, requireLocation, validator, callback);

					if (link == null)
						return false;

					// A closed link means the record and its owner are the same segment. The
					// record is rewritten in place so that later steps treat it as a plain street
					// named after the owner.
					if (link.IsClosed)
					{
						record.Key = record.Owner.Name;
						record.Owner = null;
						link = null;
						street.HasSubstitute = true;
					}
				}

				if (!ValidateMatch(street, record, record.Key, requireLocation, validator, callback))
					return false;

				if (link != null)
				{
					if (!ValidateCrossStreetNames(street, record, link, crossNames) || street.IsDisallowedMatch())
						return false;
				}

				// True only when an entry with a house number exists under this key, that entry
				// had a location, this offset gives none, and this group costs no less than the
				// existing one.
				bool alreadyIndexed = UpdateExistingCrossStreet(street.LookupKey, record.Revision, street.Group.TotalCost);
				street.ResetSides();
				return !alreadyIndexed;
			}));
		}

		/// <summary>
		/// The cross street differs when the record has an owner and the existing match has no link
		/// from this revision to the owner's id, or when the record has no owner but the existing
		/// match has a cross street. With the same cross street and an equal search key, only the
		/// record's key is added as a name. Any other case drops the existing match.
		/// </summary>
		private bool TryMergeWithExisting(CachedStreetData street, CacheRecord record)
		{
			if (street.existingMatch == null)
				return false;

			CachedStreetData existing = street.existingMatch as CachedStreetData;
			bool crossStreetDiffers = false;

			if (record.Owner != null)
			{
				crossStreetDiffers = existing.CrossStreet == null || !existing.CrossStreet.Streets.Exists(
					x => x.StartId == record.Revision && x.EndId == record.Owner.Id);
			}
			else if (existing.CrossStreet != null)
			{
				crossStreetDiffers = true;
			}

			if (!crossStreetDiffers && street.searchKey.Equals(existing.searchKey))
			{
				street.AddNames(new string[] { record.Key }, false);
				return true;
			}

			street.existingMatch = null;
			return false;
		}

		private StreetSet.CrossStreetLink CreateCrossStreetLink(CachedStreetData street, CacheRecord record, bool requireLocation, MatchValidator validator, ValidatedCallback callback)
		{
			// The record and owner are the same segment, so the link gets only StartId and is
			// marked closed.
			if (record.Revision == record.Owner.Id)
				return new StreetSet.CrossStreetLink { StartId = record.Revision, IsClosed = true };

			// Builds data for the owner street from its single offset and validates it under the
			// owner's name. The owner record then takes the collated name, tags and route of that
			// data.
			CachedStreetData crossData = (CachedStreetData)FromOffsets(new uint[] { record.Owner.Id }, x => true);
			crossData.UsesCrossStreet = true;
			crossData.Tags = record.Owner.Markers;
			crossData.searchKey = new StreetAddress();

			if (!ValidateMatch(crossData, record, record.Owner.Name, requireLocation, validator, callback))
				return null;

			crossData.ResolveNames();
			record.Owner.Name = crossData.CollatedName;
			record.Owner.Markers = crossData.Tags;
			record.Owner.Route = crossData;

			StreetSet.CrossStreetLink link = new StreetSet.CrossStreetLink
			{
				Nodes = record.Owner.Nodes,
				StartId = record.Revision,
				EndId = record.Owner.Id,
				StartType = record.Owner.PrimaryType,
				EndType = record.Owner.SecondaryType
			};
			record.Owner.AddStreet(link);

			street.crossStreet = record.Owner;
			// A new list is made so that record.Items is not changed when the cross street's tags
			// are appended.
			street.Tags = new List<MatchScore>(record.Items);
			street.Tags.AddRange(crossData.Tags);
			return link;
		}

		/// <summary>
		/// Rejects the pair when the two streets share a primary name, or when each street's names
		/// meet the other's primary names. A one-way overlap only flags the link. For example, if
		/// the street's names include the cross street's primary name but the cross street's names
		/// miss the street's primary names, the link is flagged and then indexed. The pair is also
		/// rejected when indexing finds and removes the reverse link.
		/// </summary>
		private bool ValidateCrossStreetNames(CachedStreetData street, CacheRecord record, StreetSet.CrossStreetLink link, string[] streetNames)
		{
			var crossPrimaryNames = new Set<string>(record.Owner.Route.PrimaryNames);
			var primaryNames = new Set<string>(street.PrimaryNames);
			var crossNames = new Set<string>(record.Owner.Route.Names);
			var names = new Set<string>(streetNames);

			if (crossPrimaryNames.Intersects(primaryNames))
				return false;

			bool namesMatchCross = names.Intersects(crossPrimaryNames);
			bool crossMatchesNames = crossNames.Intersects(primaryNames);

			if (namesMatchCross && crossMatchesNames)
				return false;

			if (namesMatchCross || crossMatchesNames)
				link.Flagged = true;

			link.HasLeft = street.IsPrimaryMatch;
			link.HasRight = record.Owner.Route.IsPrimaryMatch;

			bool removedExisting;
			street.crossStreetId = IndexCrossStreet(link, crossPrimaryNames, primaryNames, out removedExisting);

			return !removedExisting;
		}

		private bool IsDisallowedMatch()
		{
			// Without NearbyRegions, any segment ranked Rank3 disallows the match.
			if ((AllowedMatchTypes & AutocompleteGeocoder.AllowedMatches.NearbyRegions) == 0)
			{
				if (Group.Segments.Exists(x => x.Method == Rank.Rank3))
					return true;
			}

			// Without PostCodeErrors, a profile from 3 to 7 inclusive disallows the match.
			if ((AllowedMatchTypes & AutocompleteGeocoder.AllowedMatches.PostCodeErrors) == 0 && (int)Group.Profile >= 3 && (int)Group.Profile <= 7)
				return true;

			return false;
		}

		/// <summary>
		/// Builds one cache key per zip of the street from the record's length and enabled flag. If
		/// every key has already failed, the callback is told and the street is rejected without
		/// running the validator. Cached group and region are reused only when there is exactly one
		/// key, and only single-key results are stored. A null validator accepts everything.
		/// </summary>
		private bool ValidateMatch(CachedStreetData street, CacheRecord record, string primaryQuery, bool requireLocation, MatchValidator validator, ValidatedCallback callback)
		{
			bool wasRegionError = false;
			var keys = new Set<ulong>(ArrayUtils.ConvertAll<uint, ulong>(street.zips,
				zip => MakeCacheKey(record.Length, zip, record.IsEnabled)));

			if (failedKeys.HasSubset(keys))
			{
				// Only one arbitrary key is checked to decide whether nodes were skipped.
				bool skippedNodes = skippedNodeKeys.Contains(keys.Any());
				callback(street, skippedNodes);
				return false;
			}

			if (requireLocation)
			{
				if (!street.GetLocation().IsValid)
					return false;
			}

			MatchInfo cachedInfo = null;
			if (keys.Count == 1)
				matchInfoCache.TryGetValue(keys.Any(), out cachedInfo);

			bool hasCachedInfo = cachedInfo != null;
			if (hasCachedInfo)
			{
				street.Group = cachedInfo.Group;
				street.Region = cachedInfo.Region;
			}

			bool skippedLazyNodes = false;
			MatchInfo info = null;
			// Whether cached info was found is passed in the validator's skipRegionValidation
			// slot.
			bool rejected = validator != null && !validator(street, primaryQuery, hasCachedInfo, record.IsEnabled, out wasRegionError, out skippedLazyNodes, out info);
			// When the record is not enabled and the validator did not skip lazy nodes, the result
			// also holds for the enabled-flag key, so both keys are recorded.
			bool cacheAllNodes = !record.IsEnabled && !skippedLazyNodes;

			if (rejected)
			{
				if (wasRegionError)
				{
					// Only region errors are remembered. Other rejections are checked again on the
					// next call.
					failedKeys.AddRange(keys);

					if (cacheAllNodes)
						failedKeys.AddRange(ArrayUtils.ConvertAll<uint, ulong>(street.zips,
							zip => MakeCacheKey(record.Length, zip, true)));
					else if (skippedLazyNodes)
						skippedNodeKeys.AddRange(keys);
				}
				return false;
			}

			if (!hasCachedInfo && keys.Count == 1)
			{
				if (info == null)
					info = new MatchInfo { Group = street.Group, Region = street.Region };

				matchInfoCache[keys.Any()] = info;

				if (cacheAllNodes)
					matchInfoCache[MakeCacheKey(record.Length, street.zips.Any(), true)] = info;
			}

			return true;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal override string LookupKey
		{
			get
			{
				// Cross-street entries are keyed by their index id, so entries whose index items
				// merged share one key.
				if (crossStreet != null)
					return GetCrossStreetKey(crossStreetId);
				return base.LookupKey;
			}
		}

		private string GetCrossStreetKey(int id)
		{
			return "CrossStreet_" + id;
		}

		/// <summary>
		/// The flag sets the top bit of the length. The length fills the upper 32 bits and the zip
		/// the lower 32. For example, length 5, zip 7 and flag true give (0x80000005 &lt;&lt; 32) |
		/// 7.
		/// </summary>
		private static ulong MakeCacheKey(uint length, uint zip, bool flag)
		{
			if (flag)
				length |= 0x80000000u;

			ulong key = (ulong)length << 32;
			key |= zip;
			return key;
		}

		/// <summary>
		/// Tries the existing entry's house number on the new offset. If the entry had a location
		/// and the new offset gives none, the result tells whether the new candidate costs no less
		/// and should be dropped. A found location overwrites the entry's cached location.
		/// </summary>
		private bool UpdateExistingCrossStreet(string key, uint offset, double cost)
		{
			if (streetData.ContainsKey(key))
			{
				CachedStreetData existing = (CachedStreetData)streetData[key];

				if (existing.HouseNumber >= 0)
				{
					bool hadLocation = existing.GetLocation().IsValid;
					string numberText;
					LatLonSpan span = existing.GetPointAlongStreet(existing.HouseNumber, existing.Suffix, offset, out numberText);
					bool hasLocation = span.Start.IsValid;

					if (hadLocation && !hasLocation)
						return cost >= existing.Group.TotalCost;

					if (hasLocation)
					{
						existing.cachedLocation = span.Start;
						existing.cachedEntrance = span.End;
						existing.cachedNumberText = numberText;
						existing.cachedFeature = new FeatureInfo { file = this.file, offset = offset };
					}

					// Advancing the count by one keeps the cache check in GetLocation hitting
					// after one more offset is added to the existing entry.
					existing.cachedComponentCount++;
				}
			}
			return false;
		}

		internal override StreetData CreateCrossStreetCopy(StreetData source, string key)
		{
			CachedStreetData copy = base.CreateCrossStreetCopy(source, key) as CachedStreetData;
			// The copy's group is registered as new against the source's first offset.
			copy.RegisterGroup(source.offsets.Any(), copy.Group, true);

			if (copy.CrossStreet != null)
				crossStreetCount++;

			return copy;
		}

		/// <summary>
		/// Adds the source's segments to the entry already stored under key and keeps the lower
		/// score. The source's address is taken when the target has a suffix but no location while
		/// the source has no suffix; when only the source has a suffix and it has a location; or
		/// when the source's suffix has a location and the target has none or a shorter suffix. For
		/// example, a target "12" and a source "12A", both located, give 3 &gt; 2, so the source
		/// address is taken.
		/// </summary>
		internal override void MergeStreet(StreetData other, uint offset, string key)
		{
			CachedStreetData source = other as CachedStreetData;
			CachedStreetData target = (CachedStreetData)streetData[key];

			foreach (Street street in source.streets)
				target.AddStreetInternal(street);

			target.Suggestion = null;
			target.MatchScore = Math.Min(target.MatchScore, source.MatchScore);

			bool targetLacksLocation = target.Suffix != null && source.Suffix == null && !target.GetLocation().IsValid;
			bool sourceAddsSuffix = target.Suffix == null && source.Suffix != null && source.GetLocation().IsValid;
			bool sourceHasBetterSuffix = false;

			if (source.Suffix != null && source.GetLocation().IsValid)
			{
				if (!target.GetLocation().IsValid)
					sourceHasBetterSuffix = true;
				else if (target.Suffix != null)
					sourceHasBetterSuffix = source.Suffix.Length > target.Suffix.Length;
			}

			bool takeAddress = targetLacksLocation || sourceAddsSuffix || sourceHasBetterSuffix;

			if (takeAddress)
			{
				target.searchKey = source.searchKey;
				target.Region = source.Region;
			}

			RouteState sourceGroup = source.Group;
			RouteState matchingGroup = target.FindMatchingGroup(sourceGroup);

			// A group already registered with equal node ids, segments and profile is reused, and
			// the source's allowed ids are added to it.
			if (matchingGroup != null)
			{
				if (!ReferenceEquals(matchingGroup.AllowedIds, sourceGroup.AllowedIds))
				{
					if (matchingGroup.AllowedIds == null)
						matchingGroup.AllowedIds = new Set<uint>();

					matchingGroup.AllowedIds.AddRange(sourceGroup.AllowedIds);
					sourceGroup = matchingGroup;
					sourceGroup.IsFinal = !target.GroupMatchesNamedZips(sourceGroup);
				}
				else
				{
					sourceGroup = matchingGroup;
				}

				target.MergeZipCounts(source.zipCounts);
			}
			else
			{
				double sourceCost = sourceGroup.TotalCost;
				double targetCost = target.Group.TotalCost;

				// Otherwise the cheaper group wins, with a lower profile breaking a cost tie. A
				// source reaching more node ids under a different search key also wins when its
				// address was not taken. An equal cost only merges zip counts.
				if (sourceCost < targetCost || sourceCost == targetCost && sourceGroup.Profile < target.Group.Profile)
				{
					target.CopyFrom(source);
				}
				else if (!takeAddress && sourceGroup.NodeIds.Count > target.Group.NodeIds.Count && !target.searchKey.Equals(source.searchKey))
				{
					target.CopyFrom(source);
					target.searchKey = source.searchKey;
				}
				else if (sourceCost == targetCost)
				{
					target.MergeZipCounts(source.zipCounts);
				}
			}

			// The group is added to the list only when no registered group matched, so no instance
			// is listed twice.
			target.RegisterGroup(offset, sourceGroup, matchingGroup == null);

			if (target.CrossStreet != null)
				target.CrossStreet.Merge(source.CrossStreet);

			target.HasSubstitute |= source.HasSubstitute;
		}

		/// <summary>
		/// Zips and counts are copied into new collections so later changes do not reach other.
		/// ReloadSides runs while secondaryNames is null, and the side names are taken from other
		/// only after it. Group is set through its property, so IsFinal is recomputed against this
		/// object's named zips.
		/// </summary>
		internal void CopyFrom(CachedStreetData other)
		{
			Group = other.Group;
			Region = other.Region;
			zips = new Set<uint>(other.zips);
			zipCounts = new Dictionary<uint, int>(other.zipCounts);
			secondaryNames = null;
			ReloadSides();
			secondaryNames = other.secondaryNames;
			primaryNames = other.primaryNames;
			sortedPostcodes = null;
			primaryPostcode = other.primaryPostcode;
		}

		/// <summary>
		/// Cost is not compared; the first group with equal node ids, equal segments and the same
		/// profile is returned.
		/// </summary>
		private RouteState FindMatchingGroup(RouteState state)
		{
			foreach (RouteState candidate in groups)
			{
				if (GroupsEqual(candidate, state) && candidate.Profile == state.Profile)
					return candidate;
			}
			return null;
		}

		private bool GroupsEqual(RouteState first, RouteState second)
		{
			return ArrayUtils.AreEqual<int>(first.NodeIds, second.NodeIds) && ArrayUtils.AreEqual<MatchScore>(first.Segments, second.Segments);
		}

		/// <summary>
		/// True when there are no named zips, the group has no allowed ids, or the two sets
		/// overlap.
		/// </summary>
		private bool GroupMatchesNamedZips(RouteState state)
		{
			return namedZips.Count == 0 || state.AllowedIds == null || state.AllowedIds.Count == 0 || state.AllowedIds.Intersects(namedZips);
		}

		/// <summary>
		/// The last registration for an offset replaces any earlier one.
		/// </summary>
		private void RegisterGroup(uint offset, RouteState state, bool isNew)
		{
			if (groupsByOffset == null)
				groupsByOffset = new Dictionary<uint, RouteState>();

			groupsByOffset[offset] = state;

			if (isNew)
				groups.Add(state);
		}

		internal void AddZipCounts(Street street)
		{
			// A zip on both sides is counted twice; nothing is counted without a cross street.
			IncrementZipCount(zipCounts, street.LeftZip);
			IncrementZipCount(zipCounts, street.RightZip);
		}

		internal void AddStreet(Street street)
		{
			AddStreetInternal(street);
			SetNames();
		}

		/// <summary>
		/// With a house number, looks up the zip on the number's side of this segment. Names and
		/// primary postcode are taken from that zip only while no named zip is known yet, and only
		/// if it is one of this segment's zips. The segment's left and right zips are then added if
		/// new; the right zip counts only when it differs from the left.
		/// </summary>
		private void AddStreetInternal(Street street)
		{
			uint offset = street.FeatureInfo.offset;
			offsets.Add(offset);
			HasChanges = true;

			uint zip = 0;

			if (HouseNumber >= 0)
				zip = GetNamedZipForOffset(offset);

			if (namedZips.Count == 0)
			{
				crossPoint = LatLon.Empty;

				if (zip > 0 && (zip == street.LeftZip || zip == street.RightZip))
				{
					var czip = GBMarshalHelper.ReadFakeZipCached(file, (int)zip);
					secondaryNames = czip.SecondaryTokens;
					primaryNames = czip.PrimaryTokens;
					primaryPostcode = czip.PostalCode;
				}
			}

			if (zip > 0)
				namedZips.Add(zip);

			bool leftZipIsNew = !zips.Contains(street.LeftZip);

			bool rightZipIsNew = street.RightZip != street.LeftZip
				&& !zips.Contains(street.RightZip);

			if (!leftZipIsNew && !rightZipIsNew)
				return;

			if (leftZipIsNew)
				AddZip(street.LeftZip);

			if (rightZipIsNew)
				AddZip(street.RightZip);
		}

		private void AddZip(uint value)
		{
			// The side names are reset before the new zip's names are added to the per-side sets.
			ResetSides();
			zips.Add(value);
			sortedPostcodes = null; // Force postcodes array to be recaclulated next read

			var czip = GBMarshalHelper.ReadFakeZipCached(file, (int)value);
			AddZipNames(czip);
		}

		/// <summary>
		/// Only the name is compared with PrimaryName, and the flag is never cleared.
		/// </summary>
		internal override void MarkExactMatch(string name, bool exact)
		{
			if (name == PrimaryName)
				IsPrimaryMatch = true;
		}

		/// <summary>
		/// Runs only when named streets are allowed and search names exist. Each normalized search
		/// name is compared with each named intersection's search string, and a negative distance
		/// means no match. The lowest distance wins, and the first pair found wins a tie: distances
		/// 2 then 1 pick the second pair. The winner sets SearchText and adds a Rank4 tag carrying
		/// the distance, after any earlier such tag is removed.
		/// </summary>
		internal override string ResolveSearchText()
		{
			string setNamed = null;

			if (NormalizedSearchNames != null && (AllowedMatchTypes & AutocompleteGeocoder.AllowedMatches.NamedStreets) > 0)
			{
				var namedIntersections = new Set<string>(this.namedIntersections.Keys);
				int bestDistance = -1;
				string setQueryStringFromSetNamed = null;
				foreach (string query in this.NormalizedSearchNames)
				{
					foreach (string namedIntersectionName in namedIntersections)
					{
						string setSearchString = this.namedIntersections[namedIntersectionName];
						int distance = EditDistance.WordEditDistance(query, setSearchString, 1, SkipNameMatch);

						if (distance >= 0)
						{
							if (distance < bestDistance || bestDistance < 0)
							{
								bestDistance = distance;
								setNamed = namedIntersectionName;
								setQueryStringFromSetNamed = query;
							}
						}
					}
				}

				if (namedIntersectionTag != null)
				{
					Tags.Remove(namedIntersectionTag);
					namedIntersectionTag = null;
				}

				if (bestDistance >= 0)
				{
					SearchText = setQueryStringFromSetNamed;
					// Tags is copied before adding, so a list shared with a clone or a record is
					// not extended.
					Tags = new List<MatchScore>(Tags);
					namedIntersectionTag = new MatchScore(Rank.Rank4, bestDistance);
					Tags.Add(namedIntersectionTag);
				}
			}

			MarkExactMatch(setNamed, true);

			return setNamed;
		}

		internal override bool SupportsCrossStreets { get { return true; } }

		private void AddZipNames(GBMarshalHelper.FakeZipInfo zip)
		{
			// Token i goes into the set at index i, so the per-side arrays must already hold at
			// least as many sets as the zip has tokens. LoadZip sizes them from the first zip.
			for (int i = 0; i < zip.SecondaryTokens.Length; i++)
				namesOnNegativeSides[i].Add(zip.SecondaryTokens[i]);

			for (int j = 0; j < zip.PrimaryTokens.Length; j++)
				namesOnPositiveSides[j].Add(zip.PrimaryTokens[j]);

			if (!string.IsNullOrEmpty(zip.PostalCode))
				postcodeNames.Add(zip.PostalCode);
		}

		/// <summary>
		/// Clears the postcode names, fills namedZips, then loads every zip. Without a matcher it
		/// always returns true. With one, the trie model built from all zips is normalized and
		/// matched. The names from the match are used only if no zip has set them, and the result
		/// tells whether the matcher found anything. The model is only created while loading the
		/// first zip.
		/// </summary>
		internal bool LoadZipData(Func<NameTrieBuilder, AutocompleteCore.MatchResult> matcher)
		{
			postcodeNames = new Set<string>();
			NameTrieBuilder model = null;

			bool first = true;

			ResolveNamedZips();

			bool needsGeocodingModel = matcher != null;

			foreach (uint zip in zips)
			{
				LoadZip(zip, first, ref model, needsGeocodingModel);
				first = false;
			}

			if (matcher == null)
				return true;
			else
			{
				model.NormalizeNames();

				var result = matcher(model);

				if (result != null && secondaryNames == null)
				{
					primaryNames = result.PrimaryTokens;
					secondaryNames = result.SecondaryTokens;
				}

				return result != null;
			}
		}

		private void LoadZip(uint zip, bool first, ref NameTrieBuilder model, bool buildModel)
		{
			var czip = GBMarshalHelper.ReadFakeZipCached(file, (int)zip);

			if (first)
			{
				namesOnNegativeSides = new Set<string>[czip.SecondaryTokens.Length];
				namesOnPositiveSides = new Set<string>[czip.PrimaryTokens.Length];

				for (int i = 0; i < czip.SecondaryTokens.Length; i++)
					namesOnNegativeSides[i] = new Set<string>();

				for (int j = 0; j < czip.PrimaryTokens.Length; j++)
					namesOnPositiveSides[j] = new Set<string>();
			}

			if (buildModel)
			{
				if (first)
					model = new NameTrieBuilder(czip.PrimaryTokens.Length,
						czip.SecondaryTokens.Length, Country, 0);

				model.AddNames(czip.PrimaryTokens,
					czip.SecondaryTokens, zip);
			}

			AddZipNames(czip);

			// A named zip always sets the names; a later named zip replaces an earlier one. With
			// no model being built, the first zip sets them when none are set yet. The primary
			// postcode comes only from a named zip.
			if (namedZips.Contains(zip) || (!buildModel && secondaryNames == null))
			{
				secondaryNames = czip.SecondaryTokens;
				primaryNames = czip.PrimaryTokens;

				if (namedZips.Contains(zip))
					primaryPostcode = czip.PostalCode;
			}
		}

		internal override void UpdateNames(uint zip,
			string[] names, ref string[] currentNames,
			ref Set<string>[] namesPerLanguage)
		{
			// Every name is recorded for its language, but the current name is replaced only with
			// names from the main zip. names must be at least as long as currentNames.
			uint expectedPostcode = GetMainZip();

			for (int i = 0; i < currentNames.Length; i++)
			{
				namesPerLanguage[i].Add(names[i]);

				if (names[i] != currentNames[i] && zip == expectedPostcode)
					currentNames[i] = names[i];
			}
		}

		/// <summary>
		/// Returns all zips when there is no usable group data, the group's allowed ids when one
		/// group is registered, and otherwise the union over groups tied with the current one.
		/// </summary>
		internal override Set<uint> GetZipsForSearch()
		{
			if (modelPartIsUndefinedOrContainsOneModel())
				return zips;
			else if (groups.Count == 1)
				return group.AllowedIds;
			else
				return getZipFilteredBySharedZips();
		}

		private bool modelPartIsUndefinedOrContainsOneModel()
		{
			return group == null || group.AllowedIds == null ||
				group.AllowedIds.Count == 0 || groups.Count == 0;
		}

		/// <summary>
		/// Groups tie on exactly equal cost and profile. For example, the current group {1,2} with
		/// a tied group {2,5} gives {1,2,5}. With one match or none, only the current group's ids
		/// are returned.
		/// </summary>
		private Set<uint> getZipFilteredBySharedZips()
		{
			double totalCost = group.TotalCost;
			Step profile = group.Profile;
			RouteState[] matchingModels = ArrayUtils.FindAll<RouteState>(groups, x => x.TotalCost == totalCost && x.Profile == profile);

			if (matchingModels.Length <= 1)
				return group.AllowedIds;

			var combinedZips = new Set<uint>(group.AllowedIds);

			foreach (var matchingModel in matchingModels)
			{
				combinedZips.AddRange(matchingModel.AllowedIds);
			}

			return combinedZips;
		}

		/// <summary>
		/// The named-zip check comes before GetMainZip, which may itself add named zips.
		/// </summary>
		internal override void LoadFallbackZip()
		{
			// No zip on this model to use as a last resort? Then make one up.
			if (namedZips.Count == 0)
			{
				var mainZip = GetMainZip();
				var zip = GBMarshalHelper.ReadFakeZipCached(file, (int)mainZip);

				secondaryNames = zip.SecondaryTokens;
				primaryNames = zip.PrimaryTokens;
			}
		}

		internal override void SetPostcode(uint zip, string postcodeName)
		{
			base.SetPostcode(zip, postcodeName);

			// Only the zip FindNamedZip returns last updates the primary postcode.
			var postcode = FindNamedZip();

			if (zip == postcode)
				primaryPostcode = postcodeName;
		}

		/// <summary>
		/// The order is: the named zip; with allowed ids, the most popular allowed zip when there
		/// is a cross street, else the first segment's left zip if allowed, otherwise its right
		/// zip. Without allowed ids, the most popular zip when there is a cross street, else the
		/// first segment's left zip. Returns 0 when there are no segments.
		/// </summary>
		private uint GetMainZip()
		{
			var mainZip = FindNamedZip();

			if (mainZip != 0)
				return mainZip;

			if (streets != null && streets.Count > 0)
			{
				if (group != null && group.AllowedIds != null && group.AllowedIds.Count > 0)
				{
					if (crossStreet != null && zipCounts.Count > 0)
					{
						mainZip = getMostPopularZip(group.AllowedIds);

						if (mainZip != 0)
							return mainZip;
					}

					if (!group.AllowedIds.Contains(streets[0].LeftZip))
						return streets[0].RightZip;
					else
						return streets[0].LeftZip;
				}
				else if (crossStreet != null && zipCounts.Count > 0)
				{
					return getMostPopularZip();
				}
				else
				{
					return streets[0].LeftZip;
				}
			}
			else
				return 0;
		}

		/// <summary>
		/// A strict comparison keeps the first zip reached in a tie. Returns 0 when no zip passes
		/// the filter.
		/// </summary>
		private uint getMostPopularZip(Set<uint> filter = null)
		{
			int bestCount = 0;
			uint mostPopularZip = 0;

			foreach (uint zip in zipCounts.Keys)
			{
				if (filter == null || filter.Contains(zip))
				{
					if (zipCounts[zip] > bestCount)
					{
						bestCount = zipCounts[zip];
						mostPopularZip = zip;
					}
				}
			}

			return mostPopularZip;
		}

		private void IncrementZipCount(Dictionary<uint, int> counts, uint zip)
		{
			if (crossStreet == null)
				return;

			if (counts.ContainsKey(zip))
				++counts[zip];
			else
				counts[zip] = 1;
		}

		/// <summary>
		/// When the merge changes the most popular zip, the side names are cleared so names chosen
		/// for the old leading zip are not kept.
		/// </summary>
		private void MergeZipCounts(Dictionary<uint, int> otherCounts)
		{
			if (crossStreet == null)
				return;

			uint originalBestZip = getMostPopularZip();

			foreach (uint zip in otherCounts.Keys)
			{
				if (zipCounts.ContainsKey(zip))
					zipCounts[zip] += otherCounts[zip];
				else
					zipCounts[zip] = otherCounts[zip];
			}

			uint newBestZip = getMostPopularZip();

			if (originalBestZip != newBestZip)
			{
				secondaryNames = null;
				primaryNames = null;
			}
		}

		/// <summary>
		/// Called only to fill namedZips; the returned zip is not used.
		/// </summary>
		private void ResolveNamedZips()
		{
			FindNamedZip();
		}

		/// <summary>
		/// Only a house number above zero is looked up. Every offset's named zip is recorded, and
		/// the last one found is returned.
		/// </summary>
		private uint FindNamedZip()
		{
			uint mainZip = 0;

			if (HouseNumber > 0)
			{
				foreach (uint v in offsets)
				{
					uint zip = GetNamedZipForOffset(v);
					if (zip != 0)
					{
						mainZip = zip;
						namedZips.Add(zip);
					}
				}
			}

			return mainZip;
		}

		private uint GetNamedZipForOffset(uint offset)
		{
			var fileInfo = new FeatureInfo
				{
					file = this.file,
					offset = offset
				};

			// The native call reports which side holds the number; any result other than Left or
			// Right gives 0.
			var part = (ZipSide)NativeMethods.GetSideOfStreetForNumber(fileInfo, (uint)HouseNumber);

			if (part != ZipSide.NotFound)
			{
				var street = GBMarshalHelper.QueryStreet(fileInfo);

				switch (part)
				{
					case ZipSide.Left:
						return street.LeftZip;
					case ZipSide.Right:
						return street.RightZip;
				}
			}

			return 0;
		}

		internal override Set<uint> GetAllZips()
		{
			// A new set, so neither the search zips nor group ids are changed.
			var zips = new Set<uint>(GetZipsForSearch());

			zips.AddRange(namedZips);

			return zips;
		}

		internal LatLon GetLocation()
		{
			return GetLocation(searchKey);
		}

		private LatLon GetLocation(StreetAddress address)
		{
			return GetLocation(address.EffectiveStreetNumberAsInt, address.EffectiveStreetNumber);
		}

		internal LatLon GetLocation(int streetNumberInt, string streetNumberText)
		{
			LatLon ignore2;
			return GetLocation(streetNumberInt, ref streetNumberText, out ignore2);
		}

		/// <summary>
		/// The cache hits when the number and the count of offsets match the cached ones, so a
		/// different number text for the same number returns the earlier result and text. On a miss
		/// the offsets are tried in order and the first valid point wins. The result is cached even
		/// when it is empty.
		/// </summary>
		internal LatLon GetLocation(int streetNumberInt, ref string streetNumberText, out LatLon normalizedEntrance)
		{
			if (streetNumberInt == cachedStreetNumber && offsets.Count == cachedComponentCount)
			{
				normalizedEntrance = cachedEntrance;
				streetNumberText = cachedNumberText;
				return cachedLocation;
			}

			LatLon result = LatLon.Empty;
			normalizedEntrance = LatLon.Empty;

			lock (this)
			{
				// Set before the lookups so GetPointAlongLink records the point index for this
				// number; the loop breaks at the valid point, so the index of that point is kept.
				cachedStreetNumber = streetNumberInt;
				string text = null;

				var feature = new FeatureInfo { file = this.file };

				foreach (uint component in offsets)
				{
					feature.offset = component;

					var r = GetPointAlongLink(feature, streetNumberInt, streetNumberText, out text);

					if (r.Start.IsValid)
					{
						result = r.Start;
						normalizedEntrance = r.End;
						break;
					}
				}

				streetNumberText = text;
				cachedLocation = result;
				cachedEntrance = normalizedEntrance;
				cachedNumberText = text;
				cachedComponentCount = offsets.Count;
				cachedFeature = feature;
			}

			return result;
		}

		private LatLonSpan GetPointAlongStreet(int streetNumberInt, string streetNumberText, uint offset, out string normalizedStreetNumber)
		{
			FeatureInfo featureInfo = new FeatureInfo() { file = this.file, offset = offset };
			return GetPointAlongLink(featureInfo, streetNumberInt, streetNumberText, out normalizedStreetNumber);
		}

		/// <summary>
		/// For a positive number the cache is refreshed when stale, and the link is built from the
		/// last offset tried and its point index. Otherwise the first link is returned.
		/// </summary>
		internal StreetLink GetStreetLink(int streetNumberInt, string streetNumberText)
		{
			if (streetNumberInt > 0)
			{
				if (streetNumberInt != cachedStreetNumber || offsets.Count != cachedComponentCount)
				{
					GetLocation(streetNumberInt, streetNumberText);
				}

				if (cachedPointIndex >= 0)
				{
					return LocalStreetLink.GetStreetLink(cachedFeature, (uint)cachedPointIndex);
				}
			}

			return FirstLink();
		}

		internal override LatLonSpan GetPointAlongLink(FeatureInfo feature, int streetNumberInt, string streetNumberText, out string normalizedStreetNumber)
		{
			int pointIndex;

			var r = GBMarshalHelper.GetPointAlongLinkFromNumber(feature, streetNumberInt, streetNumberText, out normalizedStreetNumber, out pointIndex);

			// The point index is stored only for the number being cached.
			if (streetNumberInt == cachedStreetNumber)
				cachedPointIndex = pointIndex;

			return r;
		}

		internal void AddNames(string[] names, bool primary)
		{
			AddNamesCore(names, primary);

			// The collated name is rebuilt after every addition.
			UpdateCollatedName();
		}

		public override string ToString()
		{
			// Returns an empty string until side names have been loaded.
			if (secondaryNames == null)
				return string.Empty;

			return base.ToString();
		}

		/// <summary>
		/// Looks at index items whose bounds lie near the link. If an item's stored entry already
		/// holds the reverse link, that link is removed and 0 is returned with removedExisting set,
		/// and nothing is inserted. Otherwise the new item takes the id of the first nearby item
		/// whose names it can merge with, or gets a fresh id. The item is then inserted.
		/// </summary>
		private int IndexCrossStreet(StreetSet.CrossStreetLink link, Set<string> names, Set<string> searchNames, out bool removedExisting)
		{
			if (crossStreetIndex == null)
				crossStreetIndex = new RTree();

			var item = new CrossStreetIndexItem(link.Nodes, names, searchNames);
			var nearbyItems = crossStreetIndex.Query(item.QueryRect);

			bool inserted = false;
			removedExisting = false;

			foreach (var match in nearbyItems)
			{
				var comparableItem = match as CrossStreetIndexItem;
				var key = GetCrossStreetKey(comparableItem.Id);
				var bestMatch = (streetData.ContainsKey(key) ? streetData[key] as CachedStreetData : null);
				StreetSet.CrossStreetLink existingCrossStreet = null;

				if (bestMatch != null)
					existingCrossStreet = bestMatch.CrossStreet.FindStreet(x => x.StartId == link.EndId &&
						x.EndId == link.StartId);

				if (existingCrossStreet != null)
				{
					bestMatch.CrossStreet.RemoveStreet(existingCrossStreet);
					removedExisting = true;
					return 0;
				}

				if (item.TryMerge(comparableItem))
				{
					inserted = true;
					break;
				}
			}

			if (!inserted)
				item.Id = nextCrossStreetId++;

			crossStreetIndex.Insert(item);

			return item.Id;
		}

		private string GetPostcodeName(uint zip)
		{
			return GBMarshalHelper.ReadFakeZipCached(file, (int)zip).PostalCode;
		}

		private CachedStreetData ToChild(StreetData part)
		{
			CachedStreetData child = (CachedStreetData)part;

			// Group is set through its property, so IsFinal is recomputed against the child's
			// named zips.
			if (groupsByOffset != null)
			{
				uint offset = child.streets[0].FeatureInfo.offset;
				if (groupsByOffset.ContainsKey(offset))
					child.Group = groupsByOffset[offset];
			}

			child.Parent = this;
			return child;
		}

		/// <summary>
		/// A validator result cached per key by ValidateMatch.
		/// </summary>
		internal class MatchInfo
		{
			public RouteState Group;
			public AutocompleteQuery.PostcodeQuery Region;
		}

		/// <summary>
		/// Its bounds cover the link's node locations. The query area grows by 1200 m when any node
		/// is street-level and by 200 m otherwise.
		/// </summary>
		private class CrossStreetIndexItem : IRTreeItem
		{
			public List<GeocodeResult> edgeGroup;

			private BoundingBox bounds;
			private RTreeRect rect;
			private bool hasStreetLevel;
			private ItemData data = new ItemData();

			public CrossStreetIndexItem(List<GeocodeResult> nodes, Set<string> names, Set<string> searchNames)
			{
				edgeGroup = nodes;
				bounds = new BoundingBox(nodes.ConvertAll(x => x.Location).ToArray());
				hasStreetLevel = ArrayUtils.Any<GeocodeResult>(nodes, x => x.IsStreetLevel);
				rect = new RTreeRect(bounds);

				data.Names = names;
				data.SearchNames = searchNames;
			}

			private static readonly Distance NearRadius = new Distance(200, DistanceUnit.METERS);
			private static readonly Distance FarRadius = new Distance(1200, DistanceUnit.METERS);

			public int Id
			{
				get { return data.Id; }
				set { data.Id = value; }
			}

			public RTreeRect BoundingBox { get { return rect; } }

			public RTreeRect QueryRect
			{
				get
				{
					var query = new BoundingBox(bounds);

					if (hasStreetLevel)
						query.InflateByDistance(FarRadius);
					else
						query.InflateByDistance(NearRadius);

					return new RTreeRect(query);
				}
			}

			/// <summary>
			/// Merges only when both the names and the search names overlap. The other item's data
			/// is narrowed to the intersections and then shared by this item, so both carry one id
			/// and the same sets. For example, {"Main","High"} merged with {"Main"} leaves both
			/// with {"Main"}.
			/// </summary>
			public bool TryMerge(CrossStreetIndexItem other)
			{
				var commonNames = data.Names.IntersectionWith(other.data.Names);
				var commonSearchNames = data.SearchNames.IntersectionWith(other.data.SearchNames);

				if (commonNames.Count == 0 || commonSearchNames.Count == 0)
					return false;
				else
				{
					other.data.Names = commonNames;
					other.data.SearchNames = commonSearchNames;
					data = other.data;
					return true;
				}
			}

			public class ItemData
			{
				public int Id;
				public Set<string> Names, SearchNames;
			}
		}

		/// <summary>
		/// Called by ValidateMatch when all of a street's keys have already failed.
		/// </summary>
		internal delegate void ValidatedCallback(CachedStreetData streetData, bool validationDidSkipLazyLoadingNodes);

		private enum ZipSide
		{
			Left = 0,
			Right = 1,
			NotFound = 4,
		}

		/// <summary>
		/// Returning false rejects the street. The out values say whether the failure was a region
		/// error, whether lazy nodes were skipped, and what match info to cache.
		/// </summary>
		internal delegate bool MatchValidator(CachedStreetData streetData, string primaryQueryMatched, bool skipRegionValidation, bool allowLazyLoadedSubstituteValidation, out bool wasRegionValidationError, out bool validationDidSkipLazyLoadingNodes, out MatchInfo matchInformation);
	}
}
