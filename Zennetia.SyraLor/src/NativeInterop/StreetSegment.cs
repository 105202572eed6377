/*
 * Holds a street search result read through the native geocoder and tied to a region bucket
 * (parent), whose side and zip key pick the mile-marker data. ApplyOptions collects segment
 * matches as the base class does. Unfiltered calls then narrow the matches to those carrying a
 * mile marker for the parent's zip key, or raise NoMatches. Cross streets are found by merging all
 * matches into this segment and turning each crossing into a new segment placed at the crossing
 * point. ResolveNames can replace the name endings with full street names returned by a native
 * callback, optionally limited by a prefix.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
    /// <summary>
    /// Copy, SplitByZip and the cross-street results all produce StreetSegment instances that share
    /// this segment's parent, which is why CheckMask and SplitByZip can cast collected matches back
    /// to this type.
    /// </summary>
    internal sealed class StreetSegment : StreetData
    {
        /// <summary>
        /// May be null; CheckMask, HasMileMarker and GetMileMarkerRanges then do nothing, return
        /// false and return an empty array.
        /// </summary>
        private readonly RegionBucket parent;

        /// <summary>
        /// ResolveAliases turns on the native name lookup in ResolveNames. CheckMask sets NoMatches
        /// when no collected match has a mile marker, and nothing here clears it. Of these three
        /// flags, Copy carries over only ResolveAliases.
        /// </summary>
        internal bool ResolveAliases, HasCrossStreets, NoMatches;

        /// <summary>
        /// When set, ResolveNames keeps only those names whose upper-cased, spaceless form starts
        /// with this value, compared ordinally, so only an upper-case prefix without spaces can
        /// match.
        /// </summary>
        internal string MatchPrefix;

        /// <summary>
        /// The address the search asked for when it found this segment.
        /// </summary>
        internal Zennetia.SyraLor.Addresses.IAddressData RawAddress { get; set; }

        /// <summary>
        /// The number of the data file the segment was read from.
        /// </summary>
        internal uint SourceFile
        {
            get { return file; }
            set { file = value; }
        }

        /// <summary>
        /// Becomes true for good after the first filtered ApplyOptions call; CheckMask never sets
        /// it, so the mile-marker check repeats on each unfiltered call until then.
        /// </summary>
        private bool checkedMask = false;

        /// <summary>
        /// Filled only by SetAlias, with the type recorded in typeId for an alias name rather than
        /// the name itself.
        /// </summary>
        private readonly Set<string> synonyms = new Set<string>();

        internal StreetSegment(Country country, string[] names, RegionBucket parentData)
            : base(country, names)
        {
            parent = parentData;
        }

        internal StreetSegment(StreetData streetData, Country country, RegionBucket parentData)
            : base(streetData, country)
        {
            parent = parentData;
        }

        internal override StreetData Copy()
        {
            // Builds the blank candidate that the base ApplyOptions, FromOffsets and SplitGroups
            // fill with segments. The base copy constructor takes names, suffixes and type ids but
            // no segments or postcodes, and checkedMask, NoMatches and synonyms start fresh.
            return new StreetSegment(this, this.Country, this.parent)
                       {ResolveAliases = this.ResolveAliases, MatchPrefix = this.MatchPrefix};
        }

        public override List<StreetData> GetCrossStreets()
        {
            // Merges every collected match's segments and postcodes into this segment first, so
            // crossings are looked for along all of them.
            IncludeAllStreets();

            List<StreetLocationPair> crosses = new List<StreetLocationPair>();
            List<StreetData> retVal = new List<StreetData>();

            Dictionary<string, StreetLocationPair> minCrosses = new Dictionary<string, StreetLocationPair>();
            Dictionary<string, StreetLocationPair> maxCrosses = new Dictionary<string, StreetLocationPair>();

            // The same two dictionaries go to every call, and crosses is reassigned each time, so
            // the loop ends with the list returned by the last street's call; with no streets it
            // stays empty.
            foreach (Street street in Streets)
                crosses = street.GetCrossStreetData(minCrosses, maxCrosses);

            foreach (StreetLocationPair streetCross in crosses)
            {
                retVal.Add(GetStreetDataForCross(streetCross.Street, streetCross.Point));
            }

            return retVal;
        }

        private StreetData GetStreetDataForCross(Street street, LatLon crossPoint)
        {
            // The new segment starts without names or segments and shares this segment's parent.
            StreetSegment streetData = new StreetSegment(Country, null, parent);
            streetData.SetStreetInfo(street, crossPoint);

            return streetData;
        }

        private void SetStreetInfo(Street street, LatLon crossPoint)
        {
            this.file = street.FeatureInfo.file;
            // Replaces any postcodes with just the crossing street's left-side postcode.
            zips = new Set<uint>();
            zips.Add(street.LeftZip);
            this.crossPoint = crossPoint;
            // The new segment has no segments yet, so SetNames returns at once here.
            SetNames();
            // Files the crossing street's own segment, read from the file set above, as this
            // segment's single match; unless parent is null, the mile-marker check then runs on
            // it.
            ApplyOptions(street.FeatureInfo.offset);
        }

        public override GeocodeAddress GetAddressForMileMarker(float mileMarkerNumber)
        {
            GeocodeAddress address = new MileMarkerAddress();

            string collatedName = CollatedName;
            List<MileMarkerLookup.MileMarkerEntry> entries = MileMarkerLookup.GetEntries(
                Repository.CurrentThreadRepository,
                this.Country,
                collatedName,
                this.parent.ZipKey,
                mileMarkerNumber);

            // Only the first entry is used; when there is none, an empty MileMarkerAddress is
            // returned rather than null.
            foreach (MileMarkerLookup.MileMarkerEntry entry in entries)
            {
                return new MileMarkerAddress(entry, mileMarkerNumber);
            }

            return address;
        }

        public override MileMarkerRange[] GetMileMarkerRanges()
        {
            if (this.parent == null)
                return new MileMarkerRange[] {};

            return MileMarkerLookup.GetMileMarkerRanges(
                Repository.CurrentThreadRepository,
                this.Country,
                this.CollatedName,
                this.parent.ZipKey);
        }

        internal override StreetData ApplyOptions(uint offset, StreetData.SearchOptions filter)
        {
            // The base call copies this segment, loads the segment at offset into the copy and
            // files it under its lookup key, merging it with an earlier find of the same street;
            // it returns null when the filter rejects it.
            StreetData retVal = base.ApplyOptions(offset, filter);
            if (filter != null)
                checkedMask = true;

            // Without a filter, the matches are narrowed to those on a mile marker for the
            // parent's zip key; retVal was taken before that narrowing.
            if (!checkedMask)
                CheckMask();

            return retVal;
        }

        internal StreetSegment[] SplitByZip()
        {
            IEnumerable<List<uint>> zipGroups = GetZipGroups();
            // Null means all segments are linked through shared postcodes, so the segment stays
            // whole. Example: segments with postcodes {1,2}, {2,3} and {7,8} form two groups, so
            // two new segments result.
            if (zipGroups == null)
                return new[] {this};

            // The accept-all filter keeps every group, and the casts below hold because Copy
            // returns a StreetSegment.
            StreetData[] segments = SplitGroups(zipGroups, delegate(StreetData data) { return true; });

            return Array.ConvertAll<StreetData, StreetSegment>(segments,
                                    delegate(StreetData streetData) { return (StreetSegment) streetData; });
        }

        private void CheckMask()
        {
            if (this.parent == null) 
                return;

            StreetData[] withMileMarker = ArrayUtils.FindAll(ArrayUtils.ToArray(streetData.Values), delegate(StreetData data)
                                                                                              {
                                                                                                  return
                                                                                                      ((StreetSegment)
                                                                                                       data).
                                                                                                          HasMileMarker;
                                                                                              });
            // When no match qualifies, the matches stay as they were and only NoMatches is raised.
            if (withMileMarker.Length > 0)
                ReplaceStreets(withMileMarker);
            else
                NoMatches = true;
        }

        internal void ReplaceStreets(StreetData[] matches)
        {
            // Rebuilds streetData, streets and zips from the given matches, keyed by NameKey. If
            // two matches share a key, the later one wins the dictionary entry, but the segments
            // and postcodes of both stay in the lists.
            streetData = new Dictionary<string, StreetData>();
            streets.Clear();
            zips.Clear();

            foreach (StreetData data in matches)
            {
                streetData[data.NameKey] = data;
                streets.AddRange(data.streets);
                zips.AddRange(data.zips);
            }
        }

        internal bool HasMileMarker
        {
            get
            {
                // Loads the place names per level before the check, even when parent is null.
                LoadSides();
                if (this.parent == null)
                    return false;

                // Side picks the level. Negative sides count from -1, so -1 reads
                // namesOnNegativeSides[0] and -2 reads [1], while side 0 reads
                // namesOnPositiveSides[0]. A side beyond the loaded levels makes the index throw.
                if (parent.Side < 0)
                    return namesOnNegativeSides[-1 - parent.Side].Contains(parent.ZipKey);
                else
                    return namesOnPositiveSides[parent.Side].Contains(parent.ZipKey);
            }
        }

        internal override void ResolveNames()
        {
            // The base pass fills the names and adds the last word of each multi-word name to
            // suffixes, which are what the native lookup below is queried with.
            base.ResolveNames();

            if (ResolveAliases)
            {
                Set<string> newNames = new Set<string>();

                // Pairs each suffix with each name; suffixPtr stays allocated through the inner
                // loop, and each namePtr is freed after its own call.
                foreach (string suffix in suffixes)
                {
                    IntPtr suffixPtr = NativeMemory.AllocString(suffix);
                    try
                    {
                        foreach (string name in Names)
                        {
                            IntPtr namePtr = NativeMemory.AllocString(name);
                            try
                            {
                                Exception exception = null;
                                // Any exception thrown inside the callback is stored and rethrown
                                // only after SyraLorGetFullPostcodesOnStreet has returned, so it is
                                // raised on the managed side rather than through the native call.
                                NativeMethods2.SyraLorGetFullPostcodesOnStreet(suffixPtr, namePtr, (int) file, (int) Country,
                                                           new GBMarshalHelper.SendBackPostCodeDelegate(
                                                               delegate(int itemCount, int itemNum,
                                                                        IntPtr streetNamePtr,
                                                                        int length)
                                                               {
                                                                   try
                                                                   {
                                                                       if (streetNamePtr != IntPtr.Zero)
                                                                       {
                                                                           string streetName =
                                                                               NativeMemory.PtrToString(
                                                                                   streetNamePtr,
                                                                                   length);
                                                                           // The returned name is appended straight after the
                                                                           // suffix, with no separator.
                                                                           string candidateStreetName =
                                                                               suffix + streetName;
                                                                           // Example: with MatchPrefix "HIGH", the candidate
                                                                           // "High Rd" becomes "HIGHRD" and is kept, while "Low
                                                                           // Rd" is skipped.
                                                                           if (MatchPrefix != null &&
                                                                               candidateStreetName.Replace(
                                                                                   " ", string.Empty).ToUpper().
                                                                                    IndexOf(MatchPrefix,
                                                                                            StringComparison.
                                                                                                Ordinal) != 0)
                                                                               return;
                                                                           newNames.Add(candidateStreetName);
                                                                       }
                                                                   }
                                                                   catch (Exception ex)
                                                                   {
                                                                       // When several callbacks fail, only the last
                                                                       // exception is kept and rethrown.
                                                                       exception = ex;
                                                                   }
                                                               }));
                                if (exception != null)
                                    throw exception;
                            }
                            finally
                            {
                                NativeMemory.Free(namePtr);
                            }
                        }
                    }
                    finally
                    {
                        NativeMemory.Free(suffixPtr);
                    }
                }
                // With no results, the suffixes from the base pass stay; otherwise they are
                // replaced, not extended.
                if (newNames.Count > 0)
                    suffixes = newNames;
            }
        }

        /// <summary>
        /// SetNames runs first so that the synonyms are filled in before the set is handed out.
        /// </summary>
        internal Set<string> Synonyms
        {
            get
            {
                SetNames();
                return synonyms;
            }
        }

        internal override void SetAlias(string name, bool isAccessType)
        {
            if (isAccessType)
            {
                expertColumns |= StreetData.StreetChangeFlags.AddressAccessor;
                return;
            }
            // Unlike the base, which adds the alias as a name, this adds typeId's entry for it;
            // the dictionary indexer throws KeyNotFoundException when the name has no entry.
            synonyms.Add(typeId[name]);
        }
    }
}
