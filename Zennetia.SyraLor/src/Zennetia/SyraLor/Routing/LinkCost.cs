using System;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// When <see cref="RoutingStrategy">routing</see> a link is chosen by much it costs to travel.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A high-level representation of the efficacy of a route-segment.
    /// There are primarily three characteristics about a route: cost, meters and time. Cost is a
    /// time-weighted cost of the route and is intended to be be used to compare different routing strategies.
    /// Meters and Time are intended to be figures of real world distance and time of the route segment, or
    /// the estimated distance and time according to the <see cref="RoutingStrategy"/> being used.
    /// </para>
    /// <para>
    /// Often it is only desirable to compare cost, as it is also writable, this property will often manipulated.
    /// For example, if a link is undesirable in the routing, such as a bridge with a height restriction, some of the
    /// intensity will be added to the current cost.
    /// </para>
    /// <para>
    /// If a link is considered completely not allowed then it's cost will be achieved by normalizing Time and Meters
    /// to zero and adding <see cref="Prohibited"/> to Cost.
    /// </para>
    /// </remarks>
    [JSONSerializable]
    public struct LinkCost
    {
        /// A cost representing the best possible cost of a route to a link.
        /// Note that <see cref="LinkCost.Meters"/> and <see cref="LinkCost.Time"/> are not set.
        public static LinkCost Free = new LinkCost(0, 0, 0);

        /// A cost representing the worst possible cost of a route to a link.
        internal static LinkCost Infinite = new LinkCost(0xfffffffe, 0xffffffff, 0xffffffff);
        
        ///An undesirable routing strategy used to achieve a cost of Prohibited.
        internal static uint UndesirableLinkPenalty = 10000000;
        /// A link that is expensive rather than impossible.
        public static LinkCost Never = new LinkCost(UndesirableLinkPenalty, 0, 0);

        /// A link that is prohibited to travel along by the <see cref="RoutingStrategy"/>.
        /// Note that <see cref="LinkCost.Meters"/> and <see cref="LinkCost.Time"/> are not set.
        internal static LinkCost Prohibited = new LinkCost(UndesirableLinkPenalty, 0, 0);

        /// <summary>
        /// An arbitrary measurement of efficiency in the link. Can be used to compare the
        /// performance of different routing strategies.
        /// </summary>
        [Serialize(StartAtVersion = "3.5.2.18")]
        private uint _Cost;

        /// <summary>
        /// <para>
        /// Tolled measurement of estimated distance travelled in metres. This reading 
        /// accumulated will 
        /// equal the actual distance travelled.
        /// </para>
        /// </summary>
        [Serialize(StartAtVersion = "3.5.2.18")]
        private uint _Meters;

        /// <summary>
        /// <para>
        /// The estimated time taken in hundredths of a second (v seconds). Collective 
        /// estimate of travel times in seconds.  This is a toll metric and can sum to 
        /// very large values.
        /// </para> <para>
        /// This reading is typical of the fastest possible travel rather than the amount 
        /// of time taken to travel.
        /// </para>
        /// </summary>
        [Serialize(StartAtVersion = "3.5.2.18")]
        private uint _Time;

        #region Constructors
        /// <summary>
        /// A cost with the specified <see cref="Cost"/>, <see cref="Meters"/>, <see cref="Time"/>.
        /// </summary>
        /// <param name="cost">Initial <see cref="Cost"/> for this Cost.</param>
        /// <param name="meters">Initial <see cref="Meters"/> for this Cost.</param>
        /// <param name="time">Initial <see cref="Time"/> for this Cost.</param>
        public LinkCost(uint cost, uint meters, uint time)
        {
            // No range checks are done here, so any three uint values are accepted, including ones
            // at or above the penalty thresholds below.
            _Cost = cost;
            _Meters = meters;
            _Time = time;
        }
        #endregion

        #region Properties
        /// <summary>
        /// This accessor reads and writes _Cost under an older serialized member name for data
        /// before the version where _Cost is serialized by its own attribute, so both old and new
        /// streams fill the same field.
        /// </summary>
        [ Serialize(SerializeAs = "_xd83e7fb7c6f7f176", StopAtVersion = "3.5.2.18") ]
        private uint _Cost_xd83e7fb7c6f7f176
        {
            set { _Cost = value; }
            get { return _Cost; }
        }

        /// An arbitrary measurement of efficiency in the link. Can be used to compare the
        /// performance of different routing strategies.
        public uint Cost {get{return _Cost;}}

        /// <summary>
        /// Maps _Meters under its older serialized member name, in the same way as the Cost
        /// accessor above.
        /// </summary>
        [ Serialize(SerializeAs = "_x3f75ad3d03ae6c5b", StopAtVersion = "3.5.2.18") ]
        private uint _Meters_x3f75ad3d03ae6c5b
        {
            set { _Meters = value; }
            get { return _Meters; }
        }
        /// Tolled measurement of actual distance in metres.
        public uint Meters {get{return _Meters;}}

        /// <summary>
        /// <para>
        /// The estimated time taken in hundredths of a second (v seconds). Collective 
        /// estimate of travel times in seconds.  This is a toll metric and can sum to 
        /// very large values.
        /// </para> <para>
        /// This reading is typical of the fastest possible travel rather than the amount 
        /// of time taken to travel.
        /// </para>
        /// </summary>

            public uint Time {get{return _Time;}}

        /// <summary>
        /// Maps _Time under its older serialized member name, in the same way as the Cost accessor
        /// above.
        /// </summary>
        [ Serialize(SerializeAs = "_xa6342b350e917726", StopAtVersion = "3.5.2.18") ]
        private uint _Time_xa6342b350e917726
        {
            set { _Time = value; }
            get { return _Time; }
        }
        #endregion
        #region Addition
        public override string ToString()
        {
            return string.Format("Cost:{0} Meters:{1} Time:{2}", Cost, Meters, Time);
        }

        /// <summary>
        /// LinkCost is a struct, so this and the add methods change only the copy they are called
        /// on. Each field saturates on its own, so an overflow in Cost leaves Meters and Time
        /// unaffected.
        /// </summary>
        internal void Add(LinkCost cost)
        {
            addCost(cost.Cost);
            addMeters(cost.Meters);
            addTime(cost.Time);
        }

        /// Perform an addition on cost avoiding overflow exceptions.
        public void addCost(uint cost)
        {
            // An overflow clamps to uint.MaxValue instead of wrapping. For example, 4,294,967,290
            // + 10 gives 4,294,967,295.
            try
            {
                checked
                {
                    _Cost += cost;
                }
            }
            catch (OverflowException)
            {
                _Cost = uint.MaxValue;
            }
        }

        /// Perform an addition on cost avoiding overflow exceptions.
        public void addCost(int cost)
        {
            // A negative amount subtracts. An underflow clamps to 1, not 0, so 5 plus -10 gives 1.
            try
            {
                checked
                {
                    if(cost >= 0){
                        _Cost += (uint)cost;
                    }
                    else {
                        // For int.MinValue, 0 - cost itself overflows inside checked, so control
                        // goes to the catch, which sets 1.
                        _Cost -= (uint)(0-cost);
                    }
                }
            }
            catch (OverflowException)
            {
                // The sign of the argument picks the clamp: positive overflow saturates high, and
                // negative underflow goes to 1. Zero can never throw.
                if(cost > 0){
                    _Cost = uint.MaxValue;
                }
                else{
                    _Cost = 1;
                }
            }
        }

        /// Perform an addition on distance avoiding overflow exceptions.
        public void addMeters(uint meters)
        {
            try
            {
                checked
                {
                    _Meters += meters;
                }
            }
            catch (OverflowException)
            {
                _Meters = uint.MaxValue;
            }
        }

        /// Perform an addition on distance avoiding overflow exceptions.
        public void addMeters(int meters)
        {
            // Same clamping rules as addCost(int): positive overflow gives uint.MaxValue, negative
            // underflow gives 1.
            try
            {
                checked
                {
                    if(meters >= 0){
                        _Meters += (uint)meters;
                    }
                    else {
                        _Meters -= (uint)(0-meters);
                    }
                }
            }
            catch (OverflowException)
            {
                if(meters > 0){
                    _Meters = uint.MaxValue;
                }
                else{
                    _Meters = 1;
                }
            }
        }

        /// Perform an addition on time avoiding overflow exceptions.
        public void addTime(uint time)
        {
            try
            {
                checked
                {
                    _Time += time;
                }
            }
            catch (OverflowException)
            {
                _Time = uint.MaxValue;
            }
        }

        /// Perform an addition on time avoiding overflow exceptions.
        public void addTime(int time)
        {
            // Same clamping rules as addCost(int): positive overflow gives uint.MaxValue, negative
            // underflow gives 1.
            try
            {
                checked
                {
                    if(time >= 0){
                        _Time += (uint)time;
                    }
                    else {
                        _Time -= (uint)(0-time);
                    }
                }
            }
            catch (OverflowException)
            {
                if(time > 0){
                    _Time = uint.MaxValue;
                }
                else{
                    _Time = 1;
                }
            }
        }
        #endregion
        #region Desirabality checking
        /// Flags a link as undesirable, incurring a cost penalty.
        public bool UndesirableLink
        {
            // Any cost of 10,000,000 or more counts as undesirable, including Never, Prohibited
            // and Infinite.
            get { return Cost >= UndesirableLinkPenalty; }
            set{
                // The penalty is added only while the cost is below the threshold, so repeated
                // sets add it once. For example, 250 becomes 10,000,250.
                if(value && Cost < UndesirableLinkPenalty){
                    _Cost = _Cost + UndesirableLinkPenalty;
                }
            }
        }

        /// <summary>
        /// The top bit marks a prohibited link. Infinite's cost of 0xfffffffe also has this bit
        /// set, so ProhibitedLink reads true for Infinite.
        /// </summary>
        internal const uint ProhibitedLinkCost = 0x80000000;

        /// Flags a link as prohibited, thus no cost penalty.
        public bool ProhibitedLink
        {
            get { return (Cost & ProhibitedLinkCost) != 0; }
            set{
                if(value){
                    // + binds tighter than |, so this computes (Cost + penalty) | top bit. For
                    // example, 500 becomes 2,157,484,148.
                    _Cost = Cost + Prohibited.Cost | ProhibitedLinkCost;
                }
                else{
                    // Only the top bit is cleared, and the penalty added when it was set stays.
                    // For example, 2,157,484,148 becomes 10,000,500, which is still
                    // UndesirableLink.
                    _Cost = Cost & 0x7fffffff;
                }
            }
        }
        #endregion
        #region Operators
        /// <summary>
        /// All three fields must match. Never and Prohibited hold identical values, so they compare
        /// equal.
        /// </summary>
        public static bool operator==(LinkCost rc1, LinkCost rc2)
        {
            return rc1.Cost == rc2.Cost &&
                   rc1.Meters == rc2.Meters &&
                   rc1.Time == rc2.Time;
        }

        public static bool operator!=(LinkCost rc1, LinkCost rc2)
        {
            return !(rc1 == rc2);
        }

        public override bool Equals(object obj)
        {
            return obj is LinkCost && this == (LinkCost)obj;
        }

        public override int GetHashCode()
        {
            // XOR of the raw values means equal fields cancel out, so (5, 5, 0) hashes the same as
            // (0, 0, 0). Equal costs always hash equally.
            return Cost.GetHashCode() ^ Meters.GetHashCode() ^ Time.GetHashCode();
        }
        #endregion
    }
}
