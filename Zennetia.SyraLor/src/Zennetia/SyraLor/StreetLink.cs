using System;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using System.Runtime.Serialization;
using Zennetia.SyraLor.Repositories;
using NativeInterop;

namespace Zennetia.SyraLor
{
    // NOTE: StreetLink must be binary serializable
    /// <summary>
    /// Base class for StreetLinks
    /// </summary>
    public abstract class StreetLink : ISerializable
    {

        /// <summary>
        /// Internal id used by Street links
        /// </summary>
        [Unobfuscated]
        internal FeatureInfo linkid;
        /// <summary>
        /// Index within the street
        /// </summary>
        [Unobfuscated]
        internal uint linkno;

        /// <summary>
        /// Gets the route flags for the StreetLink
        /// </summary>
        public abstract RouteFlag Flags { get; }

        /// <summary>
        /// Street Number 'adjustment' for the left of the street
        /// (This value is relative to the value return by LAddrRef)
        /// </summary>
        public abstract int LAddrNRef { get; }

        /// <summary>
        /// The left address of the street where the block number is even
        /// </summary>
        public abstract int LAddrRef { get; }

        /// <summary>
        /// Array of names for the street link.
        /// May or may not include RouteName
        /// </summary>
        public abstract string[] Names { get; }
        /// <summary>
        /// All the points which make up this street link, in order
        /// The first element should be the same as the last element of the
        /// previous street link, and the last element should be the same as the first
        /// element of the next street link - assuming sequential ID's
        /// </summary>
        public abstract LatLon[] Points { get; }
        /// <summary>
        /// Gets the source data vendor as defined in the metadata
        /// </summary>
        public abstract string Vendor { get; }
        /// <summary>
        /// Street Number 'adjustment' for the left of the street
        /// (This value is relative to the value return by RAddrRef)
        /// </summary>
        public abstract int RAddrNRef { get; }
        /// <summary>
        /// Permitted postcode range for the left side of the street
        /// </summary>
        public abstract string LPostcode { get; }
        /// <summary>
        /// Permitted postcode range for the right side of the street
        /// </summary>
        public abstract string RPostcode { get; }
        /// <summary>
        /// This is used with Z_Start/Z_End to determine the full
        /// address range of the geocode points.
        /// </summary>
        public abstract int RAddrRef { get; }
        /// <summary>
        /// Gets the parent street of this StreetLink.
        /// </summary>
        /// <remarks>
        /// The street is an object which contains some information common to all/most
        /// street links, including some specific Boolean routing flags that are not contained
        /// in the Routing.Instruction
        /// </remarks>
        public abstract Street Street { get; }
        /// <summary>
        /// Z position offset from the 'from' point
        /// </summary>
        public abstract int Z_End { get; }
        /// <summary>
        /// Z position offset from the 'to' point
        /// </summary>
        public abstract int Z_Start { get; }

        /// <summary>
        /// Gets the LinkId for uniquely identifying the link.
        /// </summary>
        /// <remarks>
        /// Warning - may not work for LocalStreetLinks in the
        /// SyraLorGI.BinaryCache.enabled = false mode!
        /// </remarks>
        public abstract ulong LinkId { get; }

        /// <summary>
        /// Used to specify the offset from UTC in minutes.
        /// </summary>
        [Unobfuscated]
        internal abstract int TimeZoneNum { get; }

        /// <summary>
        /// Provides useful TimeZone information
        /// </summary>
        public abstract TimeZone TimeZone { get; }

        /// <summary>
        /// Gets the extra TeleAtlas attribute flags and values for the StreetLink.
        /// </summary>
        public abstract LinkExtraData ExtraData { get; }

        /// <summary>
        /// Get the first point of the Streetlink - convenience property equivalent to Points[0]
        /// </summary>
        public LatLon FirstPoint { get { return this.Points[0]; } }
        /// <summary>
        /// Get the last point of the Streetlink - convenience property equivalent to Points[Points.Length - 1]
        /// </summary>
        public LatLon LastPoint { get { return this.Points[Points.Length - 1]; } }
        /// <summary>
        /// Gets the Expanded LogicalStreetLink array, as per the flags.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public LogicalStreetLink[] GetExpandedStreet(ExpansionFlags flags)
        {
            // A GeoStreamRepository on this thread means the data is remote, so the expansion runs
            // on the server and not over local data.
            GeoStreamRepository repository = Repository.CurrentThreadRepository as GeoStreamRepository;
            if (repository != null)
            {
                // The server finds the link again from its first point, LinkId and Vendor, so
                // these three must reach it unchanged.
                object obj = repository.Invoke("DataQuery.ashx", "GetExpandedStreet", Points[0], LinkId, Vendor, flags);
                // Results come back as object[] and are cast one by one; a null reply or a
                // non-array reply throws here.
                return ArrayUtils.ConvertAll( (object[])obj, delegate(object serialized) { return (LogicalStreetLink)serialized; });
            }
            else
            {
                LinkExpander expander = new LinkExpander(this, flags);
                return expander.Expand();
            }
        }

        internal bool IsPedestrianOnly
        {
            get
            {
                // Pedestrian-only means pedestrian access is set and every vehicle class is
                // cleared; any vehicle flag, even bus or taxi, makes this false.
                return (this.Flags.AR_PEDEST && 
                    !this.Flags.AR_AUTO && 
                    !this.Flags.AR_BUS && 
                    !this.Flags.AR_CARPOOL && 
                    !this.Flags.AR_DELIV && 
                    !this.Flags.AR_EMERVEH && 
                    !this.Flags.AR_TAXIS && 
                    !this.Flags.AR_TRAFF && 
                    !this.Flags.AR_TRUCK);
            }
        }

        /// <summary>
        /// Returns a hashcode based on the LinkId and the LinkNo.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the same two fields that LocalStreetLink compares in Equals, so equal local
            // links hash alike.
            int hash = 17;
            hash = hash * 31 + linkid.GetHashCode();
            hash = hash * 31 + linkno.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Null here means no classification is available; only local links query native data.
        /// </summary>
        internal virtual NewClassificationData? QueryRouteClass()
        {
            return null;
        }

        internal virtual double MeasureLength(DistanceUnit unit)
        {
            DistanceMeter dm = new DistanceMeter();
            dm.AddPoints(Points);
            return dm.Distance(unit);
        }

        /// <summary>
        /// Returns the terius end of the link from a position offset from one end of the link
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public LatLon GetOtherEnd(LatLon from)
        {
            // The point must equal one end exactly, Z included; routing code elsewhere compares
            // with EqualsNoZ, which ignores Z.
            if (from != FirstPoint && from != LastPoint)
            {
                throw new ArgumentException("LatLon must match either the start or the end.");
            }

            // For a closed loop with FirstPoint equal to LastPoint this always returns LastPoint,
            // the same point.
            if (from == FirstPoint)
            {
                return LastPoint;
            }
            else
            {
                return FirstPoint;
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Populate the serialization info
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Any subclass is rebuilt as RemoteStreetLink on the far side, so every key below must
            // match what RemoteStreetLink.Deserialize reads.
            info.SetType(typeof(RemoteStreetLink));
            info.AddValue("Flags", Flags);
            info.AddValue("LAddrNRef", LAddrNRef);
            info.AddValue("LAddrRef", LAddrRef);
            info.AddValue("Names", Names);
            info.AddValue("Points", Points);
            info.AddValue("RAddrNRef", RAddrNRef);
            info.AddValue("RAddrRef", RAddrRef);
            info.AddValue("Street", Street);
            info.AddValue("Z_End", Z_End);
            info.AddValue("Z_Start", Z_Start);

            info.AddValue("linkid", linkid);
            info.AddValue("linkno", linkno);
            info.AddValue("LinkId", LinkId);

            info.AddValue("LPostcode", this.LPostcode);
            info.AddValue("RPostcode", this.RPostcode);

            Version serializedByVersion = null;
            // The streaming context may carry the peer's version; with no version, every optional
            // field is written.
            serializedByVersion = context.Context as Version;
            if (false || serializedByVersion == null || serializedByVersion >= new Version(3, 6, 3, 0))
            {
                info.AddValue("ExtraData", ExtraData);
            }
            if (false || serializedByVersion == null || serializedByVersion >= new Version(3, 9, 3, 2))
            {
                info.AddValue("Vendor", Vendor);
            }
        }

        #endregion
    }
}
