/*
 * Merges the StreetLink segments that share one link id into one logical link. The constructor
 * copies the segments, takes the address range as the minimum and maximum of all four address
 * references of every segment, and joins their point lists. Most descriptive properties read the
 * first segment, and the two static Get methods decide which segments are grouped.
 */
using System;
using System.Collections.Generic;

using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [JSONSerializable]
    public class LogicalStreetLink
    {
        public LogicalStreetLink() { }

        /// <summary>
        /// The order is left, left-N, right, right-N, but only the minimum and maximum are taken,
        /// so the order does not matter.
        /// </summary>
        static List<int> AddressRefs (StreetLink sl) 
        {
            return new List<int> { sl.LAddrRef, sl.LAddrNRef, sl.RAddrRef, sl.RAddrNRef };
        }

        static List<int> Flatten(List<int> l1, List<int> l2)
        {
            return new List<int>(ArrayUtils.Concat(l1,l2));
        }
            
        LogicalStreetLink(IEnumerable<StreetLink> links)
        {
            if(links == null)
                throw new ArgumentNullException("Links collection cannot be null.");
            
            // Links must be set before GetPointsWithZLevel runs, because that method reads the
            // first and last segment for the z-levels.
            Links = new List<StreetLink>(links).ToArray();
            
            if(Links.Length == 0)
                throw new ArgumentException("Cannot create a LogicalStreetLink with 0 links.");
            
            var alladdrs = ArrayUtils.ConvertAll(links, AddressRefs);
            var flattenedaddrs = ArrayUtils.Aggregate(alladdrs, Flatten);
            
            // With segments holding 10, 18, 11, 19 and 20, 28, 21, 29, LowAddress is 10 and
            // HighAddress is 29.
            LowAddress = ArrayUtils.Aggregate(flattenedaddrs, Math.Min);
            HighAddress = ArrayUtils.Aggregate(flattenedaddrs, Math.Max);
            
            Points = GetPointsWithZLevel(links);            
        }
        
        public string Vendor {get {return Links[0].Vendor;}}
        
        public ulong LinkId {get {return Links[0].LinkId;}}
        
        [Serialize]
        public int LowAddress {get; private set;}
        
        [Serialize]
        public int HighAddress {get; private set;}
        
        public string StreetName {get {return ArrayUtils.FirstOrNull(Links[0].Names) ?? string.Empty;}}
        
        public string Postcode {get {return Links[0].LPostcode;}}
        
        public Country Country {get {return Flags.Country;}}
        
        public uint FunctionalClass {get {return Flags.FUNC_CLASS;}}
        
        public char SpeedCategory {get {return Flags.SPEED_CAT;}}
        
        public int SpeedLimit {get {return Flags.ImpliedSpeedLimit;}}
        
        public SpeedUnit SpeedLimitUnit {get {return Flags.SPEED_UNITS;}}
        
        public SpeedLimitSource SpeedLimitSource {get {return Flags.SpeedLimitSource;}}
        
        [Serialize]
        public LatLon[] Points {get; private set;}
        
        public RouteFlag Flags {get {return Links[0].Flags;}}
        
        public LatLon StartPoint {get {return Points[0];}}
        
        public LatLon EndPoint {get {return Points[Points.Length - 1];}}
        
        [Serialize]
        public StreetLink[] Links {get; private set;}
        
        LatLon[] GetPointsWithZLevel(IEnumerable<StreetLink> links)
        {
            var ptStreetLinks = ArrayUtils.ConvertAll(links, l => l.Points);
            
            // Each later segment drops its first point, which repeats the last point of the
            // segment before it, so segments of 3 and 4 points give 6.
            var points = new List<LatLon>(ArrayUtils.Aggregate(ptStreetLinks,
                (p1, p2) => ArrayUtils.Concat(p1, ArrayUtils.Skip(p2, 1)))).ToArray();
            
            // Only the two outer points get a z-level, from the first segment's start and the last
            // segment's end.
            points[0].ZLevel = (uint)Links[0].Z_Start;
            points[points.Length - 1].ZLevel = (uint)Links[Links.Length - 1].Z_End;

            return points;
        }

        
        public static LogicalStreetLink Get(StreetLink link)
        {
            // Takes every link on the street with the same LinkId, wherever it sits in the array
            // and whatever its Vendor.
            return new LogicalStreetLink(ArrayUtils.FindAll(link.Street.Links, l => l.LinkId == link.LinkId));
        }

        public static IList<LogicalStreetLink> Get(Street street)
        {
            var links = street.Links;
            var logicallinks = new List<LogicalStreetLink>();
            var skip = 1;
            
            for (var i = 0; i < links.Length; i += skip)
            {
                skip = 1;
                // Grows skip while the following links match links[i] in both LinkId and Vendor,
                // so only adjacent runs merge; ids 5, 5, 7 give two links, then one.
                for (; i + skip < links.Length && links[i].LinkId == links[i + skip].LinkId && links[i].Vendor == links[i+skip].Vendor; skip++) ;
                
                logicallinks.Add(
                    new LogicalStreetLink(ArrayUtils.Take(ArrayUtils.Skip(links, i), skip)));
            }
            
            return logicallinks;
        }
    }
    
}
