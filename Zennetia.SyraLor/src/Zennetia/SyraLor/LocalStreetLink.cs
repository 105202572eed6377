/*
 * Two StreetLink implementations share this code. LocalStreetLink reads geometry, names, address
 * data and flags through an UnmanagedStreetLink record filled from native code, and caches what it
 * derives. RemoteStreetLink holds the same values restored from serialized data. A LocalStreetLink
 * is identified only by a FeatureInfo and a link number, and its properties go through Unmanaged
 * or EnsureInitialized before reading cached fields. The routing helpers compare the link's end
 * points, ignoring Z, with a turn location to pick headings, check dividers and one-way codes, and
 * flag U-turns. RemoteStreetLink.Deserialize reads the keys written by StreetLink.GetObjectData
 * and treats the newer keys as optional.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using System.Runtime.Serialization;
using Zennetia.SyraLor.Repositories;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor
{
    #region UnmanagedStreetLink Struct

    /// <summary>
    /// Partial struct to hold information from SyraLor to marshal to the managed class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    [MakeNativeStruct("localstreetlink_gen.h", "LocalStreetLink")]
    struct UnmanagedStreetLink
    {

        /// <summary>
        /// TimeZone.MaxTimeZoneNum (255) means no time zone; the TimeZone property then falls back
        /// to GMT.
        /// </summary>
        public int TimeZoneNum;         //!< Optional time zone id for this link
        public int StartZ, EndZ;        //!< Address range for link
        public int LAddrRef, LAddrNRef; //!< Left Address Refinement and Refinement index (Only applies to link furthest along street).
        public int RAddrRef, RAddrNRef; //!< Right Address Refinement and Refinement index (Only applies to link furthest along street).
        public LinkExtraData ExtraData;      //!< Optional Extra data flags and attribute values.
        public ulong LinkId;
        public int NumNames;

        //!< Flags
        public int Flags;

        public uint StartX, StartY;    //!< Deltas
        public System.IntPtr Points;
        /// <summary>
        /// ExtractPoints decodes NumPoints + 1 points, so a value of 1 yields two points, one at
        /// each end of the link.
        /// </summary>
        public int NumPoints;
        public System.IntPtr LZip, RZip;

        [CustomNativeType("utf8char*")]
        System.IntPtr pc1;
        [CustomNativeType("utf8char*")]
        System.IntPtr pc2;
        
        /// <summary>
        /// Because Marshal.Copy auto allocs, you need to prepare this, and copy-in every member
        /// </summary>
        [CustomNativeType("const utf8char**")]
        public System.IntPtr Names;
                
        [CustomNativeType("SyraLor::Data::StreetInfoPtr*")]
        System.IntPtr _siPtr;

        // per-point helper iterator info
        LatLon _pointIterator;
        System.IntPtr _pointIteratorNextField;
        int _pointIteratorNumPointsField;

        /// <summary>
        /// Reserves 10 bytes each for pc1 and pc2 and a table of 100 pointers for Names, which is
        /// 800 bytes in a 64-bit process and 400 bytes in a 32-bit one. Each call pairs with one
        /// call to Free, which releases the same three blocks.
        /// </summary>
        public unsafe void Allocate()
        {
            pc1 = Marshal.AllocHGlobal(10);
            pc2 = Marshal.AllocHGlobal(10);
            Names = Marshal.AllocHGlobal(100 * sizeof(IntPtr));
        }

        /// <summary>
        /// Releases the three blocks from Allocate; the pointer fields keep their old values
        /// afterwards.
        /// </summary>
        public void Free()
        {
            Marshal.FreeHGlobal(pc1);
            Marshal.FreeHGlobal(pc2);
            Marshal.FreeHGlobal(Names);
        }
    }

    #endregion

    #region LocalStreetLink Class

    [Unobfuscated]
    partial class LocalStreetLink : StreetLink
    {
        /// <summary>
        /// Native record for this link; read it through Unmanaged so that EnsureInitialized runs
        /// first.
        /// </summary>
        UnmanagedStreetLink _unmanaged;
        /// <summary>
        /// Cache for TimeZone; it is null until the first read.
        /// </summary>
        TimeZone? tz = null;
        string[] _names;
        RouteFlag _flags;
        LatLon[] _pts;
        /// <summary>
        /// Cache for Rectangle, filled on first use.
        /// </summary>
        Rectangle? _rect;
        Street _street;
        string _vendor;
        string _lzip, _rzip;
        bool _initialized;
        /// <summary>
        /// Cached Distance. Zero means not yet computed, so a link whose rounded value is 0 is
        /// measured again on each read.
        /// </summary>
        ushort _dist;

        /// <summary>
        /// Stores only the identity; the other fields stay empty until a property calls
        /// EnsureInitialized.
        /// </summary>
        protected LocalStreetLink(FeatureInfo link_id, uint link_no)
        {
            this.linkid = link_id;
            this.linkno = link_no;
        }

        /// <summary>
        /// UnmanagedStreetLink is a struct, so each read returns a copy of the whole record made
        /// after EnsureInitialized.
        /// </summary>
        UnmanagedStreetLink Unmanaged
        {
            get
            {
                EnsureInitialized();
                return _unmanaged;
            }
        }

        void ExtractPoints()
        {
            IntPtr inputPtr = _unmanaged.Points;
            // inputPtr is a local copy passed by ref, so any change the helper makes to it leaves
            // _unmanaged.Points unchanged.
            LatLon[] pts = GBMarshalHelper.DeDeltaPoints(ref inputPtr, _unmanaged.NumPoints + 1, _unmanaged.StartX, _unmanaged.StartY);

            // StartZ is added to the x field of the first point and EndZ to that of the last. If
            // NumPoints is 0, only one point is decoded and it receives both offsets.
            pts[0]._x += (uint)_unmanaged.StartZ;
            pts[pts.Length - 1]._x += (uint)_unmanaged.EndZ;
            _pts = pts;
        }

        /// <summary>
        /// Heading in the direction of link
        /// </summary>
        /// <param name="startEnd"></param>
        /// <returns></returns>
        internal double StartHeading(LatLon startEnd)
        {
            // If startEnd matches the first point, the pair (0, 1) is used; otherwise the pair
            // (last, last - 1) is used. Any location other than the first point is therefore
            // treated as the far end, and the link needs at least two points.
            int point1;
            int point2;

            if (startEnd.EqualsNoZ(Points[0]))
            {
                point1 = 0;
                point2 = 1;
            }
            else
            {
                point1 = Points.Length - 1;
                point2 = Points.Length - 2;
            }
            return MathUtil.GetHeading(Points[point1], Points[point2]);
        }

        internal double EndHeading(LatLon startEnd)
        {
            // Uses the reverse of StartHeading's pair at the same end: (1, 0) at the first point
            // or (last - 1, last) at the other end.
            int point1;
            int point2;
            if (startEnd.EqualsNoZ(Points[0]))
            {
                point1 = 1;
                point2 = 0;
            }
            else
            {
                point1 = Points.Length - 2;
                point2 = Points.Length - 1;
            }
            return MathUtil.GetHeading(Points[point1], Points[point2]);
        }

        // true when the link CAN be traversed in the intended direction at turnLoc
        internal bool CheckDivider(LatLon turnLoc)
        {
            // Code '1' blocks only a turn at the first point, '2' only a turn at the last point,
            // and 'A' blocks both ends. Any other code allows the link.
            switch (Flags.DIVIDER)
            {
                case '1':
                    if (Points[0].EqualsNoZ(turnLoc))
                    {
                        return false;
                    }
                    break;
                case '2':
                    if (Points[Points.Length - 1].EqualsNoZ(turnLoc))
                    {
                        return false;
                    }
                    break;
                case 'A':
                    return false;
            }
            return true;
        }

        // true when the current link can be followed from a corner vertex

        internal bool LegalTurn(List<LocalStreetLink> allLinks, LocalStreetLink toLink, IntersectionAppearance turnInt, Country country, out bool isUTurn)
        {            
            // For intersections that are not overlays, turnLoc must be an end of toLink, and
            // toLink must allow travel from there to its other end. A one-way toLink that points
            // into the turn is rejected; overlay intersections skip this check.
            LatLon turnLoc = turnInt.Location;
            isUTurn = false;

            if (!(turnInt is OverlayIntersectionAppearance))
            {
                if (toLink.Points[0].EqualsNoZ(turnLoc))
                {
                    if (!toLink.AllowTowards(turnLoc, toLink.Points[toLink.Points.Length - 1]))
                    {
                        return false;
                    }
                }
                else if (toLink.Points[toLink.Points.Length - 1].EqualsNoZ(turnLoc))
                {
                    if (!toLink.AllowTowards(turnLoc, toLink.Points[0]))
                    {
                        return false;
                    }
                }
                else
                {
                    // turnLoc matches neither end of toLink; the message lists both links' end
                    // points and allLinks.Count.
                    throw new SyraLorInternalException(
                        string.Format("Fatal Error: Cannot determine if turn from ({4} -> {5}) is legal when turnLoc ({0}) is not at either end of the street ({2} -> {3}). AllLinks.Count = {1}",
                                          turnLoc, allLinks.Count, toLink.Points[0], toLink.Points[toLink.Points.Length - 1], this.Points[0], this.Points[this.Points.Length - 1]),
                            InternalExceptions.CannotDetermineLegality);
                }
            }

            // Heading change between leaving this link and entering toLink, both measured at
            // turnLoc and brought into -180..180: 10 - 350 = -340 becomes 20.
            double delta = toLink.StartHeading(turnLoc) - this.EndHeading(turnLoc);

            if (delta < -180)
            {
                delta += 360;
            }
            if (delta > 180)
            {
                delta -= 360;
            }
            
            // A change beyond 170 degrees either way, such as -175, marks a U-turn, but the method
            // still returns true.
            if (Math.Abs(delta) > 170)
            {
                isUTurn = true;
            }

            return true;
        }

        internal bool AllowTowards(LatLon from, LatLon towards)
        {
            // towards must be an end of the link, ignoring Z. from is checked the same way only
            // when it is valid.
            if(!towards.EqualsNoZ(Points[0]) && !towards.EqualsNoZ(Points[Points.Length - 1]))
            {
                throw new SyraLorInternalException(InternalExceptions.DestinationPointNotOnLink);
            }
            if(from.IsValid && !from.EqualsNoZ(Points[0]) && !from.EqualsNoZ(Points[Points.Length - 1]))
            {
                throw new SyraLorInternalException(InternalExceptions.OriginPointNotOnLink);
            }


            // 'B' allows both directions, 'T' only travel towards the first point, and 'F' only
            // travel towards the last point; any other code returns false. from takes no part in
            // the decision. If the first and last points coincide, towards matches the first
            // point, so only 'B' or 'T' pass.
            if (this.Flags.DIR_TRAVEL == 'B')
            {
                return true;
            }

            if (Points[0].EqualsNoZ(towards))
            {
                if (this.Flags.DIR_TRAVEL == 'T')
                {
                    return true;
                }
            }
            else
            {
                if (this.Flags.DIR_TRAVEL == 'F')
                {
                    return true;
                }
            }

            return false;
        }

        [Unobfuscated]
        internal ushort Distance
        {
            get
            {
                // Half the summed length of the points in metres, rounded to the nearest whole
                // number and capped at 65535. A 301 m link gives 150.5, stored as 151. Any length
                // over 131070 m stores 65535.
                if (_dist == 0)
                {
                    var dm = new DistanceMeter();

                    for (int i = 0; i < Points.Length; i++)
                    {
                        dm.Add(Points[i]);
                    }

                    double dist = dm.Distance(DistanceUnit.METERS) / 2;

                    if (dist > ushort.MaxValue)
                    {
                        _dist = ushort.MaxValue;
                    }
                    else
                    {
                        _dist = (ushort)(dist + 0.5);
                    }
                }
                return _dist;
            }
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, so a RemoteStreetLink never equals a
            // LocalStreetLink.
            LocalStreetLink other = obj as LocalStreetLink;
            if (other == null)
            {
                return false;
            }

            return other.linkid == linkid && other.linkno == linkno;
        }

        public override int GetHashCode()
        {
            // Built from the same two values that Equals compares, and overrides StreetLink's
            // 17/31 hash.
            return linkid.GetHashCode() ^ (int)linkno;
        }

        [Unobfuscated]
        internal static LocalStreetLink GetStreetLink(Zennetia.SyraLor.Routing.Intersection.Link link)
        {
            // Builds an uninitialized link from the intersection link's Street and LinkNo. Each
            // call creates a new object, which is equal to any other built for the same pair.
            return new LocalStreetLink(link.Street, link.LinkNo);
        }


        [Unobfuscated]
        internal static LocalStreetLink GetStreetLink(FeatureInfo link_id, uint link_no)
        {
            return new LocalStreetLink(link_id, link_no);
        }

        [Unobfuscated]
        protected struct LocalStreetLinkId
        {
            /// <summary>
            /// Holds the same two values that LocalStreetLink's Equals and GetHashCode compare.
            /// </summary>
            [Unobfuscated]
            public FeatureInfo linkid;
            [Unobfuscated]
            public uint linkno;

            public LocalStreetLinkId(FeatureInfo id, uint no)
            {
                this.linkid = id;
                this.linkno = no;
            }
        }

        internal override int TimeZoneNum
        {
            get { return Unmanaged.TimeZoneNum; }
        }
        public override TimeZone TimeZone
        {
            get
            {
                // Cached after the first read; a link with no zone (MaxTimeZoneNum) gets GMT and no
                // lookup.
                if (!tz.HasValue)
                {
                    // The zone is looked up by the file number from linkid together with the
                    // link's zone number.
                    tz = TimeZone.GMT;
                    if (TimeZoneNum != TimeZone.MaxTimeZoneNum)
                    {
                        tz = TimeZone.GetTimeZone((int)linkid.file, TimeZoneNum).Value;
                    }
                }
                return tz.Value;
            }
        }
        public override string[] Names
        {
            get
            {
                EnsureInitialized();
                return _names;
            }
        }


        public override RouteFlag Flags
        {
            // Built from linkid and the native flag bits, then cached, so the native flags are
            // read only on the first call.
            get { return _flags ?? (_flags = NativeRouting.GetRouteFlag(linkid, Unmanaged.Flags)); }
        }

        public override ulong LinkId
        {
            get
            {
                return Unmanaged.LinkId;
            }
        }

        public override LatLon[] Points
        {
            get
            {
                // Returns the cached array itself, so a caller that edits it changes what every
                // later reader sees.
                EnsureInitialized();
                return _pts;
            }
        }

        internal Rectangle Rectangle
        {
            get
            {
                if (_rect.HasValue)
                {
                    return _rect.Value;
                }
                // Starts with x1 and y1 at uint.MaxValue and x2 and y2 at 0, then passes that box
                // by ref to FindRectangle with the points. The result is cached in _rect.
                Rectangle rect;
                rect.x1 = rect.y1 = uint.MaxValue;
                rect.x2 = rect.y2 = 0;
                RectangleCalculator.FindRectangle(ref rect, Points);
                _rect = rect;
                return _rect.Value;
            }
        }

        public override int Z_Start
        {
            get
            {
                return Unmanaged.StartZ;
            }
        }

        public override int Z_End
        {
            get
            {
                return Unmanaged.EndZ;
            }
        }

        public override int LAddrRef
        {
            get
            {
                return Unmanaged.LAddrRef;
            }
        }

        public override string LPostcode
        {
            get
            {
                EnsureInitialized();
                return _lzip;
            }
        }
        public override string RPostcode
        {
            get
            {
                EnsureInitialized();
                return _rzip;
            }
        }

        public override int LAddrNRef
        {
            get
            {
                return Unmanaged.LAddrNRef;
            }
        }


        public override int RAddrRef
        {
            get
            {
                return Unmanaged.RAddrRef;
            }
        }

        public override int RAddrNRef
        {
            get
            {
                return Unmanaged.RAddrNRef;
            }
        }

        public override Street Street
        {
            get
            {
                // Queried once by linkid and cached; a null result is queried again on the next
                // read.
                return _street ?? (_street = GBMarshalHelper.QueryStreet(linkid));
            }
        }

        public override LinkExtraData ExtraData
        {
            get
            {
                return Unmanaged.ExtraData;
            }
        }

        internal override NewClassificationData? QueryRouteClass()
        {
            // The query uses this link's LinkId and a box built from Rectangle. A zero return
            // means no classification, and the method returns null.
            NewClassificationData data = new NewClassificationData();
            BoundingBox box = new BoundingBox(this.Rectangle);
            if (NativeRouting2.NewLinkClassificationQueryStreetLinkRouteClass(LinkId, box.Rectangle, out data) != 0)
            {
                return data;
            }
            return null;
        }

        public override string Vendor
        {
            get
            {
                // Vendor name from the repository entry selected by linkid.file. A null name is
                // not cached, so it is fetched again each time.
                return _vendor ?? (_vendor = SimpleRepository.GetById(linkid.file).VendorName);
            }
        }
    }

    #endregion

    #region RemoteStreetLink Class

    /// <summary>
    /// Every property returns a stored field; nothing is read from native code.
    /// </summary>
    [Unobfuscated]
    class RemoteStreetLink : StreetLink
    {
        Zennetia.SyraLor.Routing.RouteFlag _flags;
        ulong _linkId;
        int _lAddrNRef;
        int _lAddrRef;
        string[] _names;
        LatLon[] _points;
        int _rAddrNRef;
        int _rAddrRef;
        Street _street;
        int _zEnd;
        int _zStart;
        /// <summary>
        /// The postcodes start empty, so they stay empty strings rather than null when the payload
        /// lacks them.
        /// </summary>
        string _lzip = string.Empty;
        string _rzip = string.Empty;
        LinkExtraData _extraData;
        string _vendor;

        public RemoteStreetLink()
        {
        }

        private T[] ConvertDeserializedArray<T>(SerializationInfo info, string infoKey, Type serializedAs)
        {
            // If T[] is expected, the value is read as T[] directly, and a failed cast sends it
            // down the object[] path. On that path, or for any other serializedAs, the value is
            // read as an object array and its elements are copied into a new T[].
            T[] result = null;
            if (serializedAs == typeof(T[]))
            {
                try
                {
                    result = (T[])info.GetValue(infoKey, typeof(T[]));
                }
                catch (InvalidCastException)
                {
                    serializedAs = typeof(object[]);
                }
            }
            if (result == null)
            {
                object[] objArray = (object[])info.GetValue(infoKey, serializedAs);
                result = new T[objArray.Length];
                objArray.CopyTo(result, 0);
            }
            return result;
        }

        public void Deserialize(SerializationInfo info, StreamingContext context, bool latLonArrayAsObject)
        {
            // Reads the keys that StreetLink.GetObjectData writes, and SerializationInfo throws if
            // a required key is absent. Names always goes through the object[] path; Points is
            // read as LatLon[] or as object[] depending on latLonArrayAsObject.
            _flags = (Zennetia.SyraLor.Routing.RouteFlag)info.GetValue("Flags", typeof(Zennetia.SyraLor.Routing.RouteFlag));
            _lAddrNRef = info.GetInt32("LAddrNRef");
            _lAddrRef = info.GetInt32("LAddrRef");
            _names = ConvertDeserializedArray<string>(info, "Names", typeof(object[]));
            Type serializedAs = latLonArrayAsObject ? typeof(object[]) : typeof(LatLon[]);
            _points = ConvertDeserializedArray<LatLon>(info, "Points", serializedAs);
            _rAddrNRef = info.GetInt32("RAddrNRef");
            _rAddrRef = info.GetInt32("RAddrRef");
            _street = (Street)info.GetValue("Street", typeof(Street));
            _zEnd = info.GetInt32("Z_End");
            _zStart = info.GetInt32("Z_Start");

            // Restores the identity fields inherited from StreetLink, which its GetHashCode
            // combines.
            this.linkid = (FeatureInfo)info.GetValue("linkid", typeof(FeatureInfo));
            this.linkno = info.GetUInt32("linkno");
            Zennetia.SyraLor.Internal.SurrogateHelper.TryGetOptionalValue<ulong>(info, "LinkId", ref this._linkId);
            // ExtraData and Vendor are optional for older peers and keep their defaults when missing.
            Zennetia.SyraLor.Internal.SurrogateHelper.TryGetOptionalValue<LinkExtraData>(info, "ExtraData", ref this._extraData);
            Zennetia.SyraLor.Internal.SurrogateHelper.TryGetOptionalValue<string>(info, "Vendor", ref this._vendor);
            Zennetia.SyraLor.Internal.SurrogateHelper.TryGetOptionalValue<string>(info, "LPostcode", ref this._lzip);
            Zennetia.SyraLor.Internal.SurrogateHelper.TryGetOptionalValue<string>(info, "RPostcode", ref this._rzip);
        }

        internal override int TimeZoneNum
        {
            // Remote links carry no zone, so they report MaxTimeZoneNum and GMT.
            get { return TimeZone.MaxTimeZoneNum; }
        }
        public override TimeZone TimeZone
        {
            get { return TimeZone.GMT; }
        }

        public override RouteFlag Flags
        {
            get { return _flags; }
        }

        public override ulong LinkId
        {
            get
            {
                return _linkId;
            }
        }
        public override int LAddrNRef
        {
            get
            {
                return _lAddrNRef;
            }
        }

        public override int LAddrRef
        {
            get
            {
                return _lAddrRef;
            }
        }
        public override string LPostcode
        {
            get
            {
                return _lzip;
            }
        }
        public override string RPostcode
        {
            get
            {
                return _rzip;
            }
        }

        public override string[] Names
        {
            get
            {
                return _names;
            }
        }

        public override LatLon[] Points
        {
            get
            {
                return _points;
            }
        }

        public override int RAddrNRef
        {
            get
            {
                return _rAddrNRef;
            }
        }

        public override int RAddrRef
        {
            get
            {
                return _rAddrRef;
            }
        }

        public override Street Street
        {
            get
            {
                return _street;
            }
        }

        public override int Z_End
        {
            get
            {
                return _zEnd;
            }
        }

        public override int Z_Start
        {
            get
            {
                return _zStart;
            }
        }

        /// <summary>
        /// StreetLink does not override Equals, so two RemoteStreetLinks are equal only when they
        /// are the same object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// StreetLink does not override ToString, so this gives object.ToString's type name.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        public override LinkExtraData ExtraData
        {
            get
            {
                return _extraData;
            }
        }
        public override string Vendor
        {
            get
            {
                return _vendor;
            }
        }
    }

    #endregion
}
