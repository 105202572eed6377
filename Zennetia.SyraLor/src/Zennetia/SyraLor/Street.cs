/*
 * Wraps one native street record. Its flags, points, zip codes, link count and feature info are
 * copied at construction, while its up to eight name slots are kept raw until a name property is
 * first read. Links and point addresses are fetched on first access and cached, either through
 * DataQueryClient or through local lookups, depending on Repository.IsNewDataStore. Name helpers
 * split a whole name into prefix, type-before, base, type-after and suffix using byte offsets into
 * its UTF-8 form. Cross-street lookups query streets that share this street's points, walk
 * roundabout and interchange links and check ramp ends, keeping one result per comma-joined name
 * string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.IO;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor
{
	/// <summary>Represents a street in the SyraLor directory.</summary>
	[JSONSerializable()]
	public class Street : IMapFeature
	{
		#region Lazy street cache members.

		/// <summary>
		/// Raw name slots captured by the native constructor. LoadNames sets this to null once the
		/// names are decoded. It is also null on instances made with the parameterless constructor,
		/// where the names come only from the setters.
		/// </summary>
		StreetNameDetail[] _streetNameDetailsForLazyLoading;


		#endregion

		/// <summary>
		/// Built once by InitializeNameInfoArray from Names and Nameids and reused afterwards.
		/// Unlike the name arrays, it is not guarded by _lock.
		/// </summary>
		private NameInformation[] _nameInfoArray;
		private string[] _names;
		private uint[] _nameids;

		/// <summary>
		/// Selects whether GetNameInfo passes each extracted section through StringUtil.Normalize
		/// or returns it exactly as stored.
		/// </summary>
		[Unobfuscated]
		internal enum NormalizeStreetName
		{
			[Unobfuscated]
			No,
			[Unobfuscated]
			Yes
		}

		[Unobfuscated, Serialize(SerializeAs = "leftzip")]
		internal uint LeftZip;

		[Serialize(SerializeAs = "rightzip"), Unobfuscated]
		internal uint RightZip;

		/// <summary>
		/// Raw native flag bits. StreetTypeFromFlags reads the low three bits and bit 0x80 to
		/// derive StreetType.
		/// </summary>
		[Serialize]
		internal int Flags;

		[Serialize]
		public LatLon[] Points;

		[Unobfuscated, Serialize(SerializeAs = "link_id")]
		internal FeatureInfo FeatureInfo;

		/// <summary>
		/// Number of links the local path of Links creates, one per index from 0 to _numLinks - 1.
		/// </summary>
		[Serialize(SerializeAs = "num_links"), Unobfuscated]
		private uint _numLinks;

		/// <summary>
		/// Cache for Links. Once it is set by either the remote or the local path, later reads
		/// return it unchanged.
		/// </summary>
		[Serialize(SerializeAs = "m_links", StopAtVersion = "3.9.3.2")]
		protected StreetLink[] _links;

		/// <summary>
		/// Cache for PointAddresses. It stays null until the property is first read.
		/// </summary>
		protected List<PointAddress> _pointAddresses;

		/// <summary>
		/// Guards only LoadNames. Links locks on the Points array instead.
		/// </summary>
		private object _lock = new object();

		internal Street() { }

		/// <summary>
		/// Copies the eight name slots as raw records without converting any string, so the
		/// decoding cost is paid only if a name is actually read.
		/// </summary>
		internal Street(GBMarshalHelper.gb_street street)
		{
			// Store a list of street name details for loading the names lazily only when requested.
			_streetNameDetailsForLazyLoading = new[]
												   {
													   new StreetNameDetail
															{
																NameString = street.names0,
																NameId = street.nameid0,
																NameInfoRecord = street.Names0_info
															},
													   new StreetNameDetail
															{
																NameString = street.names1,
																NameId = street.nameid1,
																NameInfoRecord = street.Names1_info
															},
													   new StreetNameDetail
															{
																NameString = street.names2,
																NameId = street.nameid2,
																NameInfoRecord = street.Names2_info
															},
													   new StreetNameDetail
															{
																NameString = street.names3,
																NameId = street.nameid3,
																NameInfoRecord = street.Names3_info
															},
													   new StreetNameDetail
															{
																NameString = street.names4,
																NameId = street.nameid4,
																NameInfoRecord = street.Names4_info
															},
													   new StreetNameDetail
															{
																NameString = street.names5,
																NameId = street.nameid5,
																NameInfoRecord = street.Names5_info
															},
													   new StreetNameDetail
															{
																NameString = street.names6,
																NameId = street.nameid6,
																NameInfoRecord = street.Names6_info
															},
													   new StreetNameDetail
															{
																NameString = street.names7,
																NameId = street.nameid7,
																NameInfoRecord = street.Names7_info
															}
												   };

			Flags = street.flags;
			// Points are rebuilt from the delta-encoded native buffer, with bit 8 of flags2 passed
			// as the final argument to DeDeltaPoints.
			Points = GBMarshalHelper.DeDeltaPoints(ref street.points, street.num_points, 0, 0, (street.flags2 & 8) != 0);
			FeatureInfo = street.offset;
			_numLinks = street.num_links;
			LeftZip = street.leftzip;
			RightZip = street.rightzip;
		}
		/// <summary>
		/// Load the street names if they have not been loaded earlier. This will load the array of names and name ids
		/// for this street.
		/// </summary>
		private void LoadNames()
		{
			// Both the null check and the clearing happen under the lock. A second thread waiting
			// here therefore sees null and returns, instead of decoding the names again.
			lock (_lock)
			{
				if (_streetNameDetailsForLazyLoading == null)
					return;

				var names = new List<string>();
				var nameIds = new List<uint>();
				var nameInfo = new List<GBMarshalHelper.gb_name_info>();

				// The lists are filled in slot order, so index i of _names and index i of _nameids
				// describe the same name.
				LoadNameInformation(_streetNameDetailsForLazyLoading, names, nameIds, nameInfo);

				_names = names.ToArray();
				_nameids = nameIds.ToArray();

				// Done with this now.
				_streetNameDetailsForLazyLoading = null;
			}
		}

		private void LoadNameInformation(StreetNameDetail[] streetDetails, List<string> names, List<uint> nameIds,
			List<GBMarshalHelper.gb_name_info> nameInfo)
		{
			// Slots are read from 0 upward, and the loop stops at the first slot whose stringId is
			// IntPtr.Zero. For example, if slots 0 and 1 are set and slot 2 is empty, two names
			// are kept and slots 3 to 7 are never read.
			foreach (StreetNameDetail nameDetails in streetDetails)
			{
				var workingString = nameDetails.NameString;

				// If the string Id is null, we have reached the end of the names, stop here.
				if (workingString.stringId == IntPtr.Zero)
					return;

				nameInfo.Add(nameDetails.NameInfoRecord);
				nameIds.Add(nameDetails.NameId);
				names.Add(StringUtil.GBStringToString(workingString));
			}
		}

		/// <summary>Gets names of the street, in the order of primary, secondary etc.</summary>
		/// <remarks>
		/// If the street has no name, this will return a string array of length 0.
		/// </remarks>
		public string[] Name
		{
			get
			{
				return Names;
			}
		}

		/// <summary>Returns true of the supplied name equals any of the names of this street.</summary>
		internal bool IsNamed(string streetName)
		{
			// Matching is on whole names in any slot. An unnamed street also matches the empty
			// string, so an empty Names array with streetName "" returns true.
			return ArrayUtils.Contains(Name, streetName) || (Name.Length == 0 && streetName == string.Empty);
		}

		[Unobfuscated]
		internal StreetAddressMatch GetNameInfo(int nameIndex, NormalizeStreetName normalize = NormalizeStreetName.Yes)
		{
			// When hasNameInfo is 0, a freshly constructed MoreNameInformation is used instead of
			// the stored section positions. Each access to NameInfo builds a new converted array.
			var mno = NameInfo[nameIndex].mno;
			if (NameInfo[nameIndex].hasNameInfo == 0)
				mno = new MoreNameInformation();

			Function<string, string> normalizeFunction = normalize == NormalizeStreetName.Yes
															? (Function<string, string>)StringUtil.Normalize
															: s => s;

			StreetAddressMatch nameInformation = ExtractNameInfo(Name[nameIndex], NameInfo[nameIndex].baseLen,
													NameInfo[nameIndex].baseLoc, mno, normalizeFunction);

			return nameInformation;
		}

		/// <summary>
		/// Convenience overload that always normalizes every section.
		/// </summary>
		internal static StreetAddressMatch ExtractNameInfo(string whole_name, int basenameLen, int basenameLoc, MoreNameInformation mno)
		{
			return ExtractNameInfo(whole_name, basenameLen, basenameLoc, mno, StringUtil.Normalize);
		}

		internal static StreetAddressMatch ExtractNameInfo(string whole_name, int basenameLen, int basenameLoc, MoreNameInformation mno, Function<string, string> normalize)
		{
			StreetAddressMatch nameInfo;

			// Section positions are byte offsets into the UTF-8 bytes, not char indexes. For "N
			// Main St" with prefix (0,1), base location 2 with length 4 and typAft (7,2), the
			// sections come out as "N", "Main" and "St". Any section with length 0 becomes the
			// empty string without calling normalize.
			var name = Encoding.UTF8.GetBytes(whole_name);
			nameInfo = new StreetAddressMatch();
			if (mno.prefix.len == 0)
				nameInfo.prefix = string.Empty;
			else
				nameInfo.prefix =
					normalize(Encoding.UTF8.GetString(ByteString.Substring(name, (int)mno.prefix.pos,
																	   (int)mno.prefix.len)));

			if (mno.typBef.len == 0)
				nameInfo.bf_type = string.Empty;
			else
				nameInfo.bf_type =
					normalize(Encoding.UTF8.GetString(ByteString.Substring(name, (int)mno.typBef.pos,
																	   (int)mno.typBef.len)));
			if (basenameLen == 0)
				nameInfo.name = string.Empty;
			else
				nameInfo.name = normalize(Encoding.UTF8.GetString(ByteString.Substring(name, basenameLoc, basenameLen)));

			if (mno.typAft.len == 0)
				nameInfo.af_type = string.Empty;
			else
				nameInfo.af_type =
					normalize(Encoding.UTF8.GetString(ByteString.Substring(name, (int)mno.typAft.pos,
																	   (int)mno.typAft.len)));

			if (mno.suffix.len == 0)
				nameInfo.suffix = string.Empty;
			else
				nameInfo.suffix =
					normalize(Encoding.UTF8.GetString(ByteString.Substring(name, (int)mno.suffix.pos,
																	   (int)mno.suffix.len)));

			// The location fields are not derived from the name. They are set to empty values so
			// callers always get non-null strings and a non-null array.
			nameInfo.postcode = string.Empty;
			nameInfo.region = string.Empty;
			nameInfo.city = string.Empty;
			nameInfo.subregion = new string[] { };

			return nameInfo;
		}

		/// <summary>
		/// Unlike ExtractNameInfo, no section is normalized here. Prefix, the two type sections and
		/// suffix are read only when hasNameInfo is nonzero, while the base section is always cut
		/// from baseLoc and baseLen.
		/// </summary>
		internal static void GetStreetNameSections(string name, GBMarshalHelper.gb_name_info ninfo, out string prefix, out string typbef, out string bn, out string typaft, out string suffix)
		{
			prefix = string.Empty;
			typbef = string.Empty;
			bn = string.Empty;
			typaft = string.Empty;
			suffix = string.Empty;

			var nameBytes = Encoding.UTF8.GetBytes(name);
			if (ninfo.hasNameInfo != 0)
			{
				prefix = Encoding.UTF8.GetString(ByteString.Substring(nameBytes, (int)ninfo.mno.prefix.pos, (int)ninfo.mno.prefix.len));
				typbef = Encoding.UTF8.GetString(ByteString.Substring(nameBytes, (int)ninfo.mno.typBef.pos, (int)ninfo.mno.typBef.len));
				typaft = Encoding.UTF8.GetString(ByteString.Substring(nameBytes, (int)ninfo.mno.typAft.pos, (int)ninfo.mno.typAft.len));
				suffix = Encoding.UTF8.GetString(ByteString.Substring(nameBytes, (int)ninfo.mno.suffix.pos, (int)ninfo.mno.suffix.len));
			}
			bn = Encoding.UTF8.GetString(ByteString.Substring(nameBytes, ninfo.baseLoc, ninfo.baseLen));
		}

		public NameInformation[] NameInformation
		{
			get
			{
				InitializeNameInfoArray();
				return _nameInfoArray;
			}
		}

		/// <summary>
		/// Projects the nameInfo field out of each NameInformation and returns a new array on every
		/// read.
		/// </summary>
		private GBMarshalHelper.gb_name_info[] NameInfo
		{
			get
			{
				InitializeNameInfoArray();
				return ArrayUtils.ConvertAll(_nameInfoArray, nameInformation => nameInformation.nameInfo);
			}
		}

		private void InitializeNameInfoArray()
		{
			if (_nameInfoArray != null)
				return;

			// Creates one NameInformation per index of Nameids, pairing the name and id at that
			// same index with the file number from FeatureInfo.
			_nameInfoArray = ArrayUtils.ForeachIndexIn(Nameids, x =>
			{
				return new NameInformation(Names[(int)x], (int)FeatureInfo.file, Nameids[(int)x]);
			});
		}

		public override string ToString()
		{
			// Returns the primary name, which is the first decoded slot, or the empty string for
			// an unnamed street.
			if (Names != null && Names.Length > 0)
				return Names[0];

			return string.Empty;
		}

		#region Lazy street loading functions.

		/// <summary>
		/// Reading either array triggers LoadNames. On a natively constructed street, a value set
		/// before the first read is replaced when LoadNames runs.
		/// </summary>
		[Serialize(SerializeAs = "names")]
		internal string[] Names
		{
			get
			{
				LoadNames();
				return _names;
			}
			set { _names = value; }
		}

		internal uint[] Nameids
		{
			get
			{
				LoadNames();
				return _nameids;
			}
			set { _nameids = value; }
		}

		public StreetType StreetType
		{
			get
			{
				return StreetTypeFromFlags(Flags);
			}
		}

		/// <summary>
		/// The low three bits give a shift count, which is forced to 0 when bit 0x80 is set and
		/// clamped to 4 when above 4. The result is 1 shifted by that count. For example, flags
		/// 0x06 gives 4 and then 16, flags 0x83 gives 0 and then 1, and flags 0x02 gives 4.
		/// </summary>
		internal static StreetType StreetTypeFromFlags(int flags)
		{
			var stNum = flags & 0x07;
			if ((flags & 0x0000080) == 0x0000080)
				stNum = 0;
			else if (stNum > 4)
				stNum = 4;
			return (StreetType)(1 << stNum);
		}

		/// <summary>
		/// A street counts as a ramp when bit 16 of the flags is set.
		/// </summary>
		internal static bool IsRampFromFlags(int flags) { return (flags & 16) > 0; }

		public virtual Rectangle BoundingBox
		{
			get
			{
				// The box starts with its minimums at uint.MaxValue and its maximums at 0, so the
				// first point given to RectangleCalculator sets both corners. With no points, it
				// stays in this inverted state.
				var box = new Rectangle
							{
								x1 = uint.MaxValue,
								y1 = uint.MaxValue,
								x2 = 0,
								y2 = 0
							};
				RectangleCalculator.BoundingBox(ref box, Points);
				return box;
			}
		}

		public virtual StreetLink[] Links
		{
			get
			{
				// Locking on the Points array makes concurrent first reads share a single fetch.
				lock (Points)
				{
					if (_links != null)
						return _links;
					// On the new data store, links are looked up by the street's points. Otherwise
					// one LocalStreetLink is created per index from FeatureInfo.
					if (Repository.IsNewDataStore)
					{
						_links = DataQueryClient.GetStreetLinks(Points);
						return _links;
					}

					_links = new LocalStreetLink[_numLinks];

					for (var i = 0u; i < _numLinks; i++)
					{
						_links[i] = LocalStreetLink.GetStreetLink(FeatureInfo, i);
					}
				}
				return _links;
			}
		}

		public virtual List<PointAddress> PointAddresses
		{
			get
			{
				// Built once with no lock. Duplicate link ids are removed before querying, so each
				// link's addresses are fetched only once.
				if (_pointAddresses == null)
				{
					_pointAddresses = new List<PointAddress>();

					var linksIds = ArrayUtils.Distinct(ArrayUtils.ConvertAll(Links, link => link.LinkId));
					// The country comes from the first link's flags. It is 0 when the street has
					// no links, and it is used only by the local query path.
					var countryCode = (Country)(Links.Length == 0 ? 0 : Links[0].Flags.Country);

					// grab each set of points
					foreach (var linkId  in linksIds)
					{
						var pointAddresses = Repository.IsNewDataStore
							? DataQueryClient.GetPointAddressById(linkId)
							: SyraLorQueryHelper.GetLinkPointAddressesForCountry(linkId, countryCode);

						_pointAddresses.AddRange(pointAddresses);
					}
				}

				return _pointAddresses;
			}
		}

        /// <summary>
        /// Checks the first point of every link and, for the final link only, its last point too,
        /// so three links give four point checks. The shared dictionary keeps a name found at one
        /// point from being recorded again at a later point. Only points where a new cross street
        /// was recorded are returned.
        /// </summary>
        internal List<LatLon> GetIntersections()
        {
            var crosses = new Dictionary<string, StreetLocationPair>();
            var intersections = new List<LatLon>();
            for (int i = 0; i < Links.Length; i++)
            {
                GetCrossAtPoint(crosses, this, Links[i].FirstPoint, intersections);
                if (i == Links.Length - 1)
                {
                    GetCrossAtPoint(crosses, this, Links[i].LastPoint, intersections);
                }
            }
            return intersections;
        }

        /// <summary>
        /// Starts with empty dictionaries, so results reflect only this street.
        /// </summary>
        internal List<StreetLocationPair> GetCrossStreetData()
        {
            var crosses = new Dictionary<string, StreetLocationPair>();
            var rampCross = new Dictionary<string, StreetLocationPair>();
            return GetCrossStreetData(crosses, rampCross);
        }

        internal List<StreetLocationPair> GetCrossStreetData(Dictionary<string, StreetLocationPair> crosses, Dictionary<string, StreetLocationPair> rampCross)
        {
            // Direct crossings are collected first. Ramp and roundabout results are merged in only
            // under names not already present, so a direct crossing keeps priority.
            GetCrossStreetsAtAllLinks(crosses, rampCross);
            foreach (string crossName in rampCross.Keys)
            {
                if (!crosses.ContainsKey(crossName))
                    crosses.Add(crossName, rampCross[crossName]);
            }
            return new List<StreetLocationPair>(crosses.Values);
        }

        private void GetCrossStreetsAtAllLinks(Dictionary<string, StreetLocationPair> crosses, Dictionary<string, StreetLocationPair> rampCross)
        {
            // The z level is stripped so points match by position alone. StreetCrossesSet still
            // returns the matching point with its original z level.
            Set<LatLon> originalPoints = new Set<LatLon>(ArrayUtils.ConvertAll(Points, point => point.WithNoZLevel));
            var streetsAtCrossRoads = DataQuery.QueryStreets(Points, StreetType.ALL);

            var crossRoadsOnly = new List<StreetLocationPair>();
            foreach (Street possibleCross in streetsAtCrossRoads)
            {
                // Skips this street and any street whose first link carries INTERINTER. Those are
                // reached through GetCrossViaIntersection instead.
                if ((possibleCross.Links.Length > 0 && possibleCross.Links[0].Flags.INTERINTER) || possibleCross == this)
                    continue;
                string allNames = GetAllNames(possibleCross);
                LatLon crossPoint;
                if (!StreetCrossesSet(originalPoints, possibleCross, out crossPoint))
                    continue;
                var crossStreet = new StreetLocationPair(possibleCross, crossPoint);
                // Unnamed streets are not keyed into crosses but still go into crossRoadsOnly, so
                // ramps reached from them are still examined.
                if (!string.IsNullOrEmpty(allNames) && !crosses.ContainsKey(allNames))
                    crosses.Add(allNames, crossStreet);
                crossRoadsOnly.Add(crossStreet);
            }

            // Get roundabout street names
            GetCrossViaIntersection(this, streetsAtCrossRoads, rampCross, originalPoints);

            // Check ramps off of cross streets
            foreach (StreetLocationPair cross in crossRoadsOnly)
            {
                // Only cross streets whose first link is flagged RAMP are followed to their ramp
                // ends.
                StreetLink[] links = cross.Street.Links;
                if (links.Length == 0)
                    continue;
                if (links[0].Flags.RAMP)
                    GetCrossViaRamp(this, cross, rampCross);
            }
        }

        /// <summary>
        /// For each other street, every link flagged ROUNDABOUT or INTERINTER starts a walk from
        /// the point the street shares with this one. The visited list is new for each link.
        /// </summary>
        private void GetCrossViaIntersection(Street original, Street[] streets, Dictionary<string, StreetLocationPair> rampCross, Set<LatLon> originalPoints)
        {
            foreach (Street s in streets)
            {
                if (s != original)
                {
                    foreach (StreetLink sl in s.Links)
                    {
                        LatLon crossPoint;
                        List<StreetLink> intersectedStreets = new List<StreetLink>();
                        if (sl.Flags.ROUNDABOUT || sl.Flags.INTERINTER)
                        {
                            if (StreetCrossesSet(originalPoints, s, out crossPoint))
                                GetConnectingEnds(original, rampCross, intersectedStreets, crossPoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive walk over links that end at the intersection. Roundabout and interchange links
        /// are followed to their opposite end, and the LinkId check stops the walk from revisiting
        /// a link in a loop. Any other street ending there is recorded by its joined name, together
        /// with the current intersection point.
        /// </summary>
        private void GetConnectingEnds(Street original, Dictionary<string, StreetLocationPair> crosses, List<StreetLink> connectedLinks, LatLon intersection)
        {
            Street[] streets = DataQuery.QueryStreets(new BoundingBox(intersection), StreetType.ALL);

            foreach (Street s in streets)
            {
                if (s != original)
                {
                    StreetLink[] streetLinks = s.Links;
                    for (int i = 0; i < streetLinks.Length; i++)
                    {
                        StreetLink sl = streetLinks[i];
                        if (IntersectAtEnds(sl, intersection))
                        {
                            string s_name = GetAllNames(s);
                            if (sl.Flags.ROUNDABOUT || sl.Flags.INTERINTER)
                            {
                                if (!connectedLinks.Exists(link => link.LinkId == sl.LinkId))
                                {
                                    connectedLinks.Add(sl);
                                    GetConnectingEnds(original, crosses, connectedLinks, AlternateEnd(sl, intersection));
                                }
                            }
                            else if (!crosses.ContainsKey(s_name) && !string.IsNullOrEmpty(s_name))
                                crosses.Add(s_name, new StreetLocationPair(s, intersection));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the end that is not latlon. If neither end matches, FirstPoint is returned, but
        /// IntersectAtEnds has already ensured that one end matches.
        /// </summary>
        private LatLon AlternateEnd(StreetLink link, LatLon latlon)
        {
            LatLon theOtherOne = link.FirstPoint;
            if (theOtherOne == latlon)
                theOtherOne = link.LastPoint;
            return theOtherOne;
        }

        private bool IntersectAtEnds(StreetLink link, LatLon intersection)
        {
            return link.FirstPoint == intersection || link.LastPoint == intersection;
        }

        private void GetCrossViaRamp(Street originalStreet, StreetLocationPair crossStreet, Dictionary<string, StreetLocationPair> rampCross)
        {
            // Only ramp ends whose Intersection equals the cross point are used. Streets found at
            // each ramp end, other than the cross street and the original street, are recorded at
            // the cross point rather than at the ramp end.
            RampEnds[] rampEnds = GBMarshalHelper.QueryRampEnds(new BoundingBox(crossStreet.Point));

            // Get ramp ends
            foreach (RampEnds ends in rampEnds)
            {
                if (crossStreet.Point != ends.Intersection) // ensure that we got the right ends
                    continue;

                LatLon[] latlons = ends.RampEndLocations;
                foreach (LatLon latlon in latlons)
                {
                    // streets on the end of ramp
                    Street[] streetsAtRamp = DataQuery.QueryStreets(new BoundingBox(latlon), StreetType.ALL);

                    foreach (Street streetAtRamp in streetsAtRamp)
                    {
                        // skip the cross street itself and the original street
                        if (crossStreet.Street.FeatureInfo == streetAtRamp.FeatureInfo ||
                            originalStreet.FeatureInfo == streetAtRamp.FeatureInfo)
                            continue;
                        string name = GetAllNames(streetAtRamp);
                        if (!string.IsNullOrEmpty(name) && !rampCross.ContainsKey(name))
                            rampCross.Add(GetAllNames(streetAtRamp), new StreetLocationPair(streetAtRamp, crossStreet.Point));
                    }
                }
            }
        }

        /// <summary>
        /// Returns at the first point of street whose position, ignoring z level, is in the set.
        /// Result stays LatLon.Empty when there is no match.
        /// </summary>
        private bool StreetCrossesSet(Set<LatLon> setOfPoints, Street street, out LatLon result)
        {
            result = LatLon.Empty;
            foreach (LatLon ll in street.Points)
            {
                if (setOfPoints.Contains(ll.WithNoZLevel))
                {
                    result = ll;
                    return true;
                }
            }
            return false;
        }

        private void GetCrossAtPoint(Dictionary<string, StreetLocationPair> crosses, Street street, LatLon point, List<LatLon> outIntersections)
        {
            bool crossed = GetCrossAtPoint(crosses, street, point);
            if (outIntersections != null & crossed)
                outIntersections.Add(point);
        }

        /// <summary>
        /// Queries streets in a box around the z-stripped point and skips any street whose name
        /// list equals this street's. A roundabout is never recorded itself. When the point is one
        /// of its link ends, its entry points are checked instead through GetCrossAtRoundabout.
        /// </summary>
        private bool GetCrossAtPoint(Dictionary<string, StreetLocationPair> crosses, Street street, LatLon point)
        {
            var box = new BoundingBox();

            point = point.WithNoZLevel;
            box.Add(point);
            var crossStreets = DataQuery.QueryStreets(box, StreetType.ALL);

            bool crossed = false;
            foreach (var cross in crossStreets)
            {
                bool haveSameName = HaveSameName(street, cross);
                if (haveSameName) // They are the same street. no need to check.
                    continue;

                string s_name = GetAllNames(cross);
                if (cross.Links.Length > 0 && cross.Links[0].Flags.ROUNDABOUT)
                {
                    // Check if intersection is a Roundabout
                    bool atEnd = false;
                    for (int j = 0; j < cross.Links.Length; j++)
                    {
                        if (cross.Links[j].FirstPoint == point)
                        {
                            atEnd = true;
                            break;
                        }

                        if (j == cross.Links.Length - 1 && cross.Links[j].LastPoint == point)
                        {
                            atEnd = true;
                            break;
                        }
                    }
                    if (atEnd)
                        crossed = crossed || GetCrossAtRoundabout(crosses, cross, street);
                    continue;
                }

                if (crosses.ContainsKey(s_name))
                    continue;

                crossed = crossed || CheckCrossesPoint(crosses, point, cross, s_name);
            }
            return crossed;
        }

        /// <summary>
        /// Unnamed streets are rejected. Otherwise the cross street is recorded under key at the
        /// first of its points equal to point. Callers check that key is absent before calling,
        /// because Dictionary.Add throws on duplicates.
        /// </summary>
        private bool CheckCrossesPoint(Dictionary<string, StreetLocationPair> crosses, LatLon point, Street cross, string key)
        {
            if (cross.Names.Length != 0)
                for (int i = 0; i < cross.Points.Length; i++)
                    if (cross.Points[i] == point)
                    {
                        crosses.Add(key, new StreetLocationPair(cross, point));
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Uses the first point of each roundabout link as an entry point. One query covers the box
        /// spanning all of them, and each other street that passes through an entry point is
        /// recorded once.
        /// </summary>
        private bool GetCrossAtRoundabout(Dictionary<string, StreetLocationPair> crosses, Street roundabout, Street street)
        {
            var box = new BoundingBox();
            var points = new LatLon[roundabout.Links.Length];
            bool crossed = false;
            for (var j = 0; j < roundabout.Links.Length; j++)
            {
                points[j] = roundabout.Links[j].FirstPoint;
                box.Add(points[j]);
            }
            var crossStreets = DataQuery.QueryStreets(box, StreetType.ALL);
            foreach (var cross in crossStreets)
            {
                if (cross != roundabout && !HaveSameName(cross, street))
                {
                    string s_name = GetAllNames(cross);
                    if (!crosses.ContainsKey(s_name))
                        foreach (LatLon point in points)
                        {
                            if (CheckCrossesPoint(crosses, point, cross, s_name))
                            {
                                crossed = true;
                                break;
                            }
                        }
                }
            }
            return crossed;
        }

        /// <summary>
        /// Names must match slot by slot in the same order, so two unnamed streets count as having
        /// the same name.
        /// </summary>
        private static bool HaveSameName(Street street, Street cross)
        {
            bool haveSameName = false;
            if (cross.Names.Length == street.Names.Length)
            {
                haveSameName = true;
                for (int i = 0; i < cross.Names.Length; i++)
                    if (cross.Names[i] != street.Names[i])
                    {
                        haveSameName = false;
                        break;
                    }
            }
            return haveSameName;
        }

        /// <summary>
        /// Trims each name and joins them with ", ". For example, ["Main St ", "Hwy 9"] gives "Main
        /// St, Hwy 9". An unnamed street gives the empty string, which most callers skip.
        /// </summary>
        private static string GetAllNames(Street cross)
        {
            var s_name = new StringBuilder();
            for (int i = 0; i < cross.Names.Length; i++)
            {
                if (i > 0)
                    s_name.Append(", ");
                s_name.Append(cross.Name[i].Trim());
            }
            return s_name.ToString();
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Serializes as RemoteStreet. Reading Links and Name here triggers their lazy loads, which
        /// may query the data store.
        /// </summary>
        internal void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.SetType(typeof(RemoteStreet));

            info.AddValue("BoundingBox", BoundingBox);
            info.AddValue("Flags", Flags);
            info.AddValue("links", Links);
            info.AddValue("Name", Name);
            info.AddValue("Points", Points);
        }
        #endregion

        #region Equality Tests

        /// <summary>
        /// Identity depends on FeatureInfo alone, so two instances loaded separately for the same
        /// feature are equal. The hash uses FeatureInfo.offset, so equal streets share a hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var streetObj = obj as Street;
            return streetObj != null && streetObj.FeatureInfo == FeatureInfo;
        }

        public override int GetHashCode()
        {
            return (int)FeatureInfo.offset;
        }
        #endregion

		#region Struct StreetNameDetail
		/// <summary>
		/// Struct to hold the street name details passed from the shared library. The names will not be read until they are
		/// requested.
		/// </summary>
		private struct StreetNameDetail
		{
			/// <summary>
			/// The raw native string is kept undecoded. LoadNameInformation treats IntPtr.Zero in
			/// its stringId as the end of the names.
			/// </summary>
			public GBMarshalHelper.gb_string NameString;
			public uint NameId;
			public GBMarshalHelper.gb_name_info NameInfoRecord;
		}
		#endregion

    }
}
