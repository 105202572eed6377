/*
 * Maps the native SyraLor engine's structs to managed layouts and wraps the calls made to it
 * through NativeMethods2 and NativeMethods. The queries that return data follow one pattern: get a
 * native pointer from the engine, copy the result into managed arrays or objects, then release the
 * native memory in a finally block. Reverse geocoding has the engine fill a gb_address by
 * reference and turns it into Address and AddressEx objects. Postcode names go through a static
 * dictionary guarded by a lock and keyed by file and postcode. Many query methods throw the
 * exception built by EngineNotLoaded and never call the engine.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// The managed side of the native SyraLor engine's data access: the structs the engine reads
    /// and writes, and the queries that go through <see cref="NativeMethods2"/>. Every query needs
    /// the native engine; without it the engine's load error is raised.
    /// </summary>
    internal static unsafe class GBMarshalHelper
    {
        #region native structs

        /// <summary>
        /// A handle to a string held by the engine; <see cref="StringUtil.GBStringToString"/>
        /// reads it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_string
        {
            public IntPtr stringId;
        }

        /// <summary>
        /// Positions of the parts of a street name (prefix, type before, base name, type after,
        /// suffix) inside the UTF-8 name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_name_info
        {
            public int hasNameInfo;
            public MoreNameInformation mno;
            /// <summary>
            /// Being positions inside the UTF-8 name, these count bytes, not .NET characters, so
            /// with non-ASCII text a byte offset and a string index differ.
            /// </summary>
            public int baseLoc;
            public int baseLen;
        }

        /// <summary>
        /// Sequential layout keeps fields in declaration order, so order and types must match the
        /// engine's struct exactly. The eight names, ids and name infos are separate fields because
        /// C# cannot declare fixed arrays of structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_street
        {
            public FeatureInfo offset;
            public int flags;
            public uint flags2;
            public IntPtr points;
            public int num_points;
            public uint num_links;
            public uint leftzip;
            public uint rightzip;
            public gb_string names0, names1, names2, names3, names4, names5, names6, names7;
            public uint nameid0, nameid1, nameid2, nameid3, nameid4, nameid5, nameid6, nameid7;
            public gb_name_info Names0_info, Names1_info, Names2_info, Names3_info, Names4_info, Names5_info, Names6_info, Names7_info;
        }

        /// <summary>
        /// QueryStreetPoints copies num_points entries out of points and reads reversed as true
        /// when nonzero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_streetpoints
        {
            public int num_points;
            public int reversed;
            public LatLon* points;
        }

        /// <summary>
        /// An address as the engine returns it: the street and its names, number, city/regions,
        /// postcode and country.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_address
        {
            /// <summary>
            /// ReverseGeoCodeFull passes this on as the result's Feature.
            /// </summary>
            public FeatureInfo offset;
            public uint file_type;
            public int country;
            public int street_number;
            /// <summary>
            /// NameInfos reads from here when names is zero. When this is zero, NameInfos yields no
            /// names at all.
            /// </summary>
            public IntPtr street_name;
            public IntPtr street_number_text;
            public IntPtr city;
            public IntPtr region;
            public IntPtr post_code;
            public uint zip_code;
            /// <summary>
            /// NameInfos reads at least one name whenever street_name is set, even when this count
            /// is zero or negative.
            /// </summary>
            public int name_count;
            public IntPtr names;
            public IntPtr name_infos;
            public int region_count;
            public IntPtr regions;
            public int subregion_count;
            public IntPtr subregions;

            /// <summary>
            /// The street names, primary name not yet marked.
            /// </summary>
            internal Address.NameInfo[] NameInfos
            {
                get
                {
                    // With street_name set, names zero and name_count 0, one string is read from
                    // street_name. With name_count 3 and names set, three back-to-back strings are
                    // read from names. With street_name zero the count is 0 and the array is empty
                    // whatever names holds.
                    var nameStrings = ExtractConsecutiveNativeStrings((uint)(street_name == IntPtr.Zero ? 0 : Math.Max(name_count, 1)),
                        names == IntPtr.Zero ? street_name : names);
                    // Entries left null by an early stop in ExtractConsecutiveNativeStrings are
                    // passed to NameInfo as null.
                    return ArrayUtils.ConvertAll(nameStrings, n => new Address.NameInfo(n));
                }
            }

            internal string FullStreetNumber
            {
                get
                {
                    // The engine's text wins when present. Otherwise a positive number is
                    // formatted with the invariant culture, so 42 gives "42" whatever the thread's
                    // culture, and zero or a negative number gives an empty string.
                    return street_number_text == IntPtr.Zero
                        ? (street_number > 0 ? street_number.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty)
                        : StringUtil.ReadGBString(street_number_text);
                }
            }

            internal string City
            {
                get { return StringUtil.ReadGBString(city); }
            }

            internal string[] Regions
            {
                // region_count is cast to uint, so the engine's count must be non-negative: -1
                // would become 4294967295 elements.
                get { return ExtractConsecutiveNativeStrings((uint)region_count, regions); }
            }

            internal string[] SubRegions
            {
                get { return ExtractConsecutiveNativeStrings((uint)subregion_count, subregions); }
            }

            /// <summary>
            /// Reads <paramref name="count"/> zero-terminated UTF-8 strings stored back to back from
            /// <paramref name="first"/>.
            /// </summary>
            internal static string[] ExtractConsecutiveNativeStrings(uint count, IntPtr first)
            {
                // The array is sized from count before any reading, so if the chain stops early
                // the remaining entries stay null.
                var result = new string[count];
                var next = first;
                // The loop stops after count strings or at a zero pointer; a zero first pointer
                // yields count nulls. For example, count 2 over "A\0B\0" gives {"A", "B"}, with
                // FromNativeUtf8Advance moving next past each terminator.
                for (int i = 0; i < count && next != IntPtr.Zero; i++)
                    result[i] = StringUtil.FromNativeUtf8Advance(next, out next);
                return result;
            }
        }

        /// <summary>
        /// ReverseGeoCodeFull maps SegmentOffset to FileOffset and PointIndex to ResultIndex, and
        /// reads IsComplete as true when nonzero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ExtendedAddressInfo
        {
            public uint SegmentOffset;
            public int PointIndex;
            public LatLon Origin;
            public LatLon Destination;
            public int IsComplete;
        }

        /// <summary>
        /// The mode overload of ReverseGeoCodeFull maps Full to ReverseGeocodeFlags.Full and every
        /// other value to Default.
        /// </summary>
        internal enum ReverseGeocodeMode
        {
            Default = 0,
            Full = 1,
        }

        /// <summary>
        /// Sent to the engine as a uint in ReverseGeocodeInteropArgs.Flags; Full is the only bit
        /// defined here.
        /// </summary>
        [Flags]
        internal enum ReverseGeocodeFlags
        {
            Default = 0,
            Full = 1,
        }

        /// <summary>
        /// Passed by ref to NativeMethods2.ReverseGeocode, so its field order and types must match
        /// the engine's struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ReverseGeocodeInteropArgs
        {
            public LatLon Location;
            public double Heading;
            public double MaxDistance;
            public uint Flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_searchStreetParams
        {
            public IntPtr name;
            public int file;
            public int country;
            public IntPtr handle;
            public uint count;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Names
        {
            public int count;
            public IntPtr names;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeColumnData
        {
            public int numColumns;
            public IntPtr columns;
            public IntPtr values;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeFeature
        {
            public FeatureInfo offset;
            public NativeColumnData columnData;
            public IntPtr geometry;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeLatLonList
        {
            public int num_points;
            public LatLon* points;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeScreenPointList
        {
            public int num_points;
            public NativePoint* points;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeLineString
        {
            public int num_points;
            public LatLon* points;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativePolygon
        {
            public NativeList* rings;
        }

        /// <summary>
        /// ToNativeList builds these with count pointer-sized items; what each item points to is
        /// decided by the converter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeList
        {
            public int count;
            public IntPtr* items;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeLineLabel
        {
            public IntPtr name;
            public NativeScreenPointList* points;
            public NativeLatLonList* latLonPoints;
            public bool hasMapLocation;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativePointLabel
        {
            public IntPtr name;
            public NativeScreenPointList* points;
            public NativeLatLonList* latLonPoints;
            public bool hasMapLocation;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativePolyLabel
        {
            public IntPtr id;
            public NativePoint loc;
            public bool hasLatLons;
            public ulong ll_loc;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeLabelInfo
        {
            public Zennetia.SyraLor.Mapping.LabelType labelType;
            public NativePolyLabel* polyLabel;
            public NativeLineLabel* lineLabel;
            public NativePointLabel* pointLabel;
        }

        /// <summary>
        /// The names behind a postcode ("fake zip") of a data file.
        /// </summary>
        internal class FakeZipInfo
        {
            /// <summary>
            /// Each field starts as an empty string or empty array, so an instance never yields
            /// null for these until a caller assigns one.
            /// </summary>
            public string PostalCode = string.Empty;
            public string JurisdictionName = string.Empty;
            public string[] StateProvinceNames = new string[0];
            public string[] SubRegionNames = new string[0];

            /// <summary>
            /// The name tokens a search matches first (the place names).
            /// </summary>
            public string[] PrimaryTokens
            {
                // Returns the same array instance as SubRegionNames, so a change made through
                // either one shows in both.
                get { return SubRegionNames; }
            }

            /// <summary>
            /// The name tokens a search matches second (the region names).
            /// </summary>
            public string[] SecondaryTokens
            {
                get { return StateProvinceNames; }
            }
        }

        #endregion

        #region delegates

        /// <summary>
        /// Cdecl must match the native caller. A delegate of this type handed to native code must
        /// stay referenced, as stackExtractor is, or the garbage collector can reclaim it while
        /// native code still holds its function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SendBackPostCodeDelegate(int itemCount, int itemNum, IntPtr streetNamePtr, int length);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FailDelegate(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr ExtractStackDelegate();

        private static ExtractStackDelegate stackExtractor;

        #endregion

        /// <summary>
        /// The key holds the file in the high 32 bits and the postcode in the low 32. Access is
        /// guarded by locking the dictionary itself, and no entry is ever removed.
        /// </summary>
        private static readonly Dictionary<long, FakeZipInfo> fakeZipCache = new Dictionary<long, FakeZipInfo>();

        /// <summary>
        /// Raised by the queries that only the native engine serves and whose marshalling of the
        /// engine's results is not part of this build: the engine's load error when it is not
        /// loaded, else NotSupportedException.
        /// </summary>
        private static Exception EngineNotLoaded(string query)
        {
            // When Settings.LoadError is set, that same exception object is returned, and then
            // thrown by the caller, on every call.
            return Settings.LoadError ?? new NotSupportedException(query + " is served by the native SyraLor engine; reading its results is not supported in this build.");
        }

        /// <summary>
        /// Hands the engine a callback that returns the managed stack, so native failures can
        /// report where they were called from. The delegate is kept alive here.
        /// </summary>
        internal static void InitStackExtractor()
        {
            // Environment.StackTrace is read when the engine invokes the callback, so it shows the
            // managed frames at that moment. Each call allocates a new ANSI block with
            // StringToHGlobalAnsi and hands the pointer to the engine; this class never frees it.
            stackExtractor = () => Marshal.StringToHGlobalAnsi(Environment.StackTrace);
            NativeMethods2.SetStackExtractor(stackExtractor);
        }

        /// <summary>
        /// NativeTime subtracts this UTC epoch from the UTC form of the given time.
        /// </summary>
        internal static DateTime NativeTimeBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, the time the engine takes.
        /// </summary>
        internal static long NativeTime(DateTime time)
        {
            // ToUniversalTime treats a DateTime of Unspecified kind as local time. For example,
            // 1970-01-01 00:01:30.9 UTC gives 90, because the cast truncates toward zero, and
            // times before 1970 give negative counts.
            return (long)(time.ToUniversalTime() - NativeTimeBase).TotalSeconds;
        }

        /// <summary>
        /// Marshal.AllocHGlobal throws OutOfMemoryException when it cannot allocate and does not
        /// zero the block, so every field must be written before the engine reads it.
        /// </summary>
        internal static IntPtr Alloc(IntPtr allocator, int size)
        {
            // The allocator handle groups allocations that are released together; a zero handle
            // uses the process heap, which the caller frees.
            return Marshal.AllocHGlobal(size);
        }

        /// <summary>
        /// Builds a native list of the converted items, allocated through <paramref name="allocator"/>.
        /// </summary>
        internal static NativeList* ToNativeList<T>(IntPtr allocator, IEnumerable<T> source, Func<T, IntPtr> convert)
        {
            // Copying into a list enumerates source exactly once and gives the count before any
            // native memory is allocated.
            var items = new List<T>(source);
            var list = (NativeList*)Alloc(allocator, sizeof(NativeList));
            list->count = items.Count;
            // At least one slot is allocated, so an empty source still gets a valid items pointer
            // with count 0. In a 64-bit process, 3 items take 24 bytes and none take 8.
            list->items = (IntPtr*)Alloc(allocator, IntPtr.Size * Math.Max(1, items.Count));
            for (int i = 0; i < items.Count; i++)
                list->items[i] = convert(items[i]);
            return list;
        }

        /// <summary>
        /// Decodes <paramref name="count"/> delta-encoded points: each point is a pair of 32-bit
        /// offsets from the one before, the first from (<paramref name="startX"/>,
        /// <paramref name="startY"/>). With <paramref name="hasZLevels"/> each pair is followed by a
        /// byte holding the point's Z level. <paramref name="data"/> is left after the last point.
        /// </summary>
        internal static LatLon[] DeDeltaPoints(ref IntPtr data, int count, uint startX, uint startY, bool hasZLevels = false)
        {
            var result = new LatLon[count];
            // x and y carry the running position from point to point, starting at startX and
            // startY.
            uint x = startX, y = startY;
            byte* p = (byte*)data;
            for (int i = 0; i < count; i++)
            {
                // Offsets are read as signed 32-bit values and added with wraparound, so a
                // negative delta moves back. For example, x 1000 plus a stored -30 (0xFFFFFFE2)
                // gives 970.
                x = unchecked(x + (uint)*(int*)p);
                y = unchecked(y + (uint)*(int*)(p + 4));
                // Each point takes 8 bytes, or 9 with Z levels, so 3 points with Z levels advance
                // the pointer by 27 bytes.
                p += 8;
                uint z = 0;
                if (hasZLevels)
                {
                    // Only the bits of the Z byte inside LatLon.ZLevelMask are kept.
                    z = (uint)(*p & LatLon.ZLevelMask);
                    p++;
                }
                // y fills the high 32 bits and x the low 32, with x's ZLevelMask bits replaced by
                // the Z level. The running x keeps its full value for the next delta, and without
                // Z levels those bits are stored as 0.
                result[i] = new LatLon(((ulong)y << 32) | ((x & ~LatLon.ZLevelMask) | z));
            }
            // Writing the pointer back lets the caller decode the data that follows from where
            // this block ended.
            data = (IntPtr)p;
            return result;
        }

        internal static Street QueryStreet(FeatureInfo feature)
        {
            // Null from the engine gives null here. Otherwise the struct is copied into a Street
            // before FreeStreet runs in finally, so the native memory is released even if the
            // Street constructor throws.
            var street = NativeMethods2.GetStreetFromFeature(feature);
            if (street == null)
                return null;
            try
            {
                return new Street(*street);
            }
            finally
            {
                NativeMethods2.FreeStreet(street);
            }
        }

        internal static LatLon[] QueryStreetPoints(FeatureInfo feature, out int pointCount, out bool isReversed)
        {
            var points = NativeMethods2.GetStreetPoints(feature);
            // The out values are set before the null check, so a missing street gives an empty
            // array, count 0 and not reversed.
            pointCount = 0;
            isReversed = false;
            if (points == null)
                return new LatLon[0];
            try
            {
                pointCount = points->num_points;
                // Points are copied in the engine's order; reversed is only reported, never
                // applied to the array.
                isReversed = points->reversed != 0;
                var result = new LatLon[pointCount];
                for (int i = 0; i < pointCount; i++)
                    result[i] = points->points[i];
                return result;
            }
            finally
            {
                // Runs on both the normal and the exception path, after every point has been
                // copied.
                NativeMethods2.ReleaseStreetPoints((IntPtr)points);
            }
        }

        internal static LatLon[] QueryLinkEnds(FeatureInfo feature)
        {
            // Every point of the engine's line string is copied, not only the first and last; null
            // gives an empty array, and the line is destroyed in finally.
            var line = NativeMethods2.GetLineString(feature);
            if (line == null)
                return new LatLon[0];
            try
            {
                var result = new LatLon[line->num_points];
                for (int i = 0; i < line->num_points; i++)
                    result[i] = line->points[i];
                return result;
            }
            finally
            {
                NativeMethods2.DestroyLineString((IntPtr)line);
            }
        }

        internal static Address gb_addressToAddress(gb_address address)
        {
            return new Address(address);
        }

        internal static AddressEx gb_addressToAddressEx(gb_address address)
        {
            return new AddressEx(address);
        }

        /// <summary>
        /// The address at <paramref name="location"/>, or null when the engine finds none.
        /// </summary>
        internal static Address ReverseGeocode(LatLon location)
        {
            // A zero return means no address, and the struct is then discarded.
            var address = default(gb_address);
            if (NativeMethods2.SyraLorReverseGeoCoderRgc(ref address, location) == 0)
                return null;
            return gb_addressToAddress(address);
        }

        internal static Address ReverseGeocode(double lat, double lon)
        {
            return ReverseGeocode(new LatLon(lat, lon));
        }

        internal static GeocodeContext ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
            return ReverseGeoCodeFull(args, ReverseGeocodeFlags.Default);
        }

        internal static GeocodeContext ReverseGeoCodeFull(ReverseGeoCodeArgs args, ReverseGeocodeMode mode)
        {
            return ReverseGeoCodeFull(args, mode == ReverseGeocodeMode.Full ? ReverseGeocodeFlags.Full : ReverseGeocodeFlags.Default);
        }

        /// <summary>
        /// The address at the arguments' location with where it was found; null when the engine
        /// finds none.
        /// </summary>
        internal static GeocodeContext ReverseGeoCodeFull(ReverseGeoCodeArgs args, ReverseGeocodeFlags flags)
        {
            var address = default(gb_address);
            var extra = default(ExtendedAddressInfo);
            // Only Location and Flags are set, so Heading and MaxDistance reach the engine as 0.0.
            var interop = new ReverseGeocodeInteropArgs { Location = args.Location, Flags = (uint)flags };
            if (NativeMethods2.ReverseGeocode(ref address, ref extra, ref interop) == 0)
                return null;
            // Both conversions read the same gb_address. IsResolved is always true here, because
            // only a nonzero engine return reaches this point.
            var result = new GeocodeContext
            {
                Address = gb_addressToAddress(address),
                ExtendedAddress = gb_addressToAddressEx(address),
                Origin = extra.Origin,
                Destination = extra.Destination,
                Feature = address.offset,
                FileOffset = extra.SegmentOffset,
                ResultIndex = extra.PointIndex,
                IsComplete = extra.IsComplete != 0,
                IsResolved = true
            };
            return result;
        }

        /// <summary>
        /// The names of postcode <paramref name="zip"/> of data file <paramref name="file"/>, read
        /// once and then kept.
        /// </summary>
        internal static FakeZipInfo ReadFakeZipCached(uint file, int zip)
        {
            // The zip is cast to uint before widening, so it cannot sign-extend over the file.
            // File 5 with zip 12 gives 0x000000050000000C, and file 5 with zip -1 gives
            // 0x00000005FFFFFFFF.
            var key = ((long)file << 32) | (uint)zip;
            // The lock is released while ReadFakeZip runs, so two threads missing the same key can
            // both read it; the later write wins, and each thread returns its own instance.
            lock (fakeZipCache)
            {
                FakeZipInfo info;
                if (fakeZipCache.TryGetValue(key, out info))
                    return info;
            }
            // ReadFakeZip throws, so a miss passes that exception to the caller and nothing is
            // added to the cache.
            var read = ReadFakeZip(file, zip);
            lock (fakeZipCache)
            {
                fakeZipCache[key] = read;
            }
            return read;
        }

        internal static FakeZipInfo ReadFakeZipCached(int file, int zip)
        {
            // The file id is reinterpreted as uint, so -1 keys the same entry as file 4294967295.
            return ReadFakeZipCached((uint)file, zip);
        }

        private static FakeZipInfo ReadFakeZip(uint file, int zip)
        {
            // Builds its message from the text given here and throws it before reading either
            // argument.
            throw EngineNotLoaded("Reading postcode names");
        }

        internal static SpeedLimit GetSpeedLimit(LatLon point, double mph, VehicleSpec vehicleSpec, Zennetia.SyraLor.RegionalSpeedLimits.RegionalSpeedLimitProfile profile, DateTime dateTime)
        {
            // Throws for every argument; nothing is validated or read first.
            throw EngineNotLoaded("The speed limit query");
        }

        internal static Street[] QueryStreets(Rectangle rect, StreetType type, CancellationToken cancellationToken)
        {
            // Both street overloads throw the same message, and neither observes the cancellation
            // token.
            throw EngineNotLoaded("The street query");
        }

        internal static Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The street query");
        }

        internal static Polygon[] QueryPolygons(BoundingBox boundingBox, string polygonType, double simplification, CancellationToken cancellationToken)
        {
            // The area and nearest polygon queries share one message, so the exception text does
            // not say which was asked for.
            throw EngineNotLoaded("The polygon query");
        }

        internal static Polygon[] FindNearestPolygons(LatLon point, string polygonType, double searchRadius, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The polygon query");
        }

        internal static PointFeature[] QueryPoints(BoundingBox boundingBox, string type, uint maximumCount, CancellationToken cancellationToken)
        {
            // The area and nearest point queries throw the same message, whatever the count or
            // population weighting.
            throw EngineNotLoaded("The point query");
        }

        internal static PointFeature[] FindNearestPoints(LatLon point, string type, uint maximumCount, double preferLargerPopulation, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The point query");
        }

        internal static PointAddress[] QueryPointAddressesDisplay(BoundingBox boundingBox)
        {
            throw EngineNotLoaded("The point address query");
        }

        /// <summary>
        /// Shares its message with the display query.
        /// </summary>
        internal static PointAddress[] GetLinkPointAddresses(ulong streetLinkId, Country country)
        {
            throw EngineNotLoaded("The point address query");
        }

        internal static Line[] QueryLines(BoundingBox boundingBox, string streetType, double maxSegLength, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The line query");
        }

        internal static Line[] FindNearestLines(LatLon point, string streetType, double searchRadius, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The line query");
        }

        internal static GISObject[] QueryCustomLines(uint[] positions, string tableName, uint tableId, double maxSegLength, CancellationToken cancellationToken)
        {
            // All three custom table queries share one message, so the exception text does not
            // tell which geometry was asked for.
            throw EngineNotLoaded("The custom table query");
        }

        internal static GISObject[] QueryCustomPoints(uint[] positions, string tableName, uint tableId, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The custom table query");
        }

        internal static GISObject[] QueryCustomPolygons(uint[] positions, string tableName, uint tableId, double maxSegLength, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The custom table query");
        }

        internal static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
        {
            // Throws for any point, including LatLon.Empty.
            throw EngineNotLoaded("The constraint query");
        }

        internal static LabelFeature[] QueryLabelFeatures(BoundingBox boundingBox, string streetName, double maxSegLength, CancellationToken cancellationToken)
        {
            throw EngineNotLoaded("The label query");
        }

        internal static RampEnds[] QueryRampEnds(BoundingBox boundingBox)
        {
            // Throws without reading the bounding box.
            throw EngineNotLoaded("The ramp query");
        }

        /// <summary>
        /// The location of the city <paramref name="name"/> in the region (state) named
        /// <paramref name="state"/>, looked up in the data files <paramref name="countryIds"/>;
        /// with <paramref name="bounds"/>, only a city within them is found. Returns
        /// <see cref="LatLon.Empty"/> when the engine finds none. The file list is passed on
        /// ended by -1.
        /// </summary>
        internal static unsafe LatLon GetCityLocation(int[] countryIds, string name, string state, Country regionCountry, BoundingBox bounds)
        {
            // files holds the ids plus one trailing -1; null or empty countryIds still gives {-1},
            // and {3, 7} becomes {3, 7, -1}.
            var files = new int[(countryIds == null ? 0 : countryIds.Length) + 1];
            if (countryIds != null)
                Array.Copy(countryIds, files, countryIds.Length);
            files[files.Length - 1] = -1;

            LatLon point = LatLon.Empty;
            // The allocator is created before the try and deleted in finally, so it is released
            // even when a lookup throws, and it outlives the native call.
            IntPtr allocator = NativeMethods.CreateGeocoderAllocator();
            try
            {
                // fixed pins files so the engine gets a stable pointer. The pin ends with this
                // block, so the pointer is valid only during the call.
                fixed (int* searchFiles = files)
                {
                    if (bounds != null)
                    {
                        // The bounds' Rectangle is copied to a local so it can be passed by ref.
                        Rectangle within = bounds.Rectangle;
                        // Null name and state are replaced by empty strings before marshalling.
                        NativeMethods.GetCityLocationWithinBounds(allocator, searchFiles, name ?? string.Empty, state ?? string.Empty,
                            regionCountry, ref point, ref within);
                    }
                    else
                    {
                        NativeMethods.GetCityLocation(allocator, searchFiles, name ?? string.Empty, state ?? string.Empty,
                            regionCountry, ref point);
                    }
                }
            }
            finally
            {
                NativeMethods.DeleteGeocoderAllocator(allocator);
            }
            // point starts as LatLon.Empty and is returned unchanged when the engine writes
            // nothing to it.
            return point;
        }

        internal static LatLonSpan GetPointAlongLinkFromNumber(FeatureInfo feature, int streetNumber, string streetNumberText, out string normalizedStreetNumber, out int pointIndex)
        {
            // Throws before assigning normalizedStreetNumber or pointIndex, so callers receive no
            // out values.
            throw EngineNotLoaded("The street number query");
        }
    }
}
