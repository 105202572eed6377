/*
 * Holds the managed settings of a native route calculation strategy and pushes each change across
 * to it through the handle that subclasses expose as UnmanagedStrategy. Most setters first store
 * the value in a field and then call NativeRouting2, while several getters (network loading, super
 * links, bad APs, heuristic, A* speed) refresh their field from the native side on every read.
 * Managed callbacks for custom costs, key access and keep-out fences are wrapped in delegates held
 * in fields, so the native side calls back into this object. Routing profiles are kept per country
 * in a dictionary and registered natively as they change.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing.LinkEdit;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// Base for objects that specify a route calculation strategy.
    /// </summary>
    [JSONSerializable]
    public abstract class RoutingStrategy : IDisposable
    {
        /// <summary>
        /// Adapter handed to native code: returns 0 when no KeyAccessPredicate is set or it answers
        /// false, and 1 otherwise. The native time value is converted with
        /// NativeRouting.ConvertRoutingTime before the predicate sees it.
        /// </summary>
        private int InvokeKeyAccessDelegate(LatLon constraintStart, LatLon constraintEnd, ulong linkId, ulong time, TimeZone timezone)
        {
            if (KeyAccessPredicate == null || !(KeyAccessPredicate(constraintStart, constraintEnd, linkId, NativeRouting.ConvertRoutingTime(time), timezone))) { return 0; }

            return 1;
        }

        /// <summary>
        /// Available to subclasses as a penalty bound in whole seconds.
        /// </summary>
        protected const int ConstraintViolationMaxPenaltySeconds = 300;
        /// <summary>
        /// Seconds-to-centiseconds factor. Costs and LinkCost.Time are in hundredths of a second,
        /// so 3 seconds becomes 300.
        /// </summary>
        protected const uint RoutingCostSecondsMultiplier = 100;

        private bool m_allowUTurns = true;
        private DeadendUTurnBehavior m_allowUTurnsAtDeadend;
        protected bool m_ignoreConstraints = false;
        private bool m_obeyPreferredConstraints = false;
        private RoadCrossingBehavior m_roadCrossingBehavior;
        protected bool m_ignoreDrivingDirection;
        private bool _useFerries = true;
        private bool m_enhancedShortestRouting = false;

        internal NetworkLoadingParamsData _NetworkLoadingParams;
        internal LazyNetworkLoadingParamsData _LazyNetworkLoadingParams;

        /// <summary>
        /// Never null: the setter below replaces null with an empty set.
        /// </summary>
        private Set<string> _customRoutingAccessKeys = new Set<string>();

        private float m_extraProcessingRatio = 1.0f;

        /// <summary>
        /// Reads always overwrite the cached field with the native values, so the field mirrors the
        /// last read or write and is not a source of truth.
        /// </summary>
        internal NetworkLoadingParamsData NetworkLoadingParams
        {
            get 
            {   
                 NativeRouting2.GetNetworkLoadingParams(UnmanagedStrategy, out _NetworkLoadingParams); 
                 return _NetworkLoadingParams;
            }
            set 
            { 
                _NetworkLoadingParams = value; 
                NativeRouting2.RoutingStrategySetNetworkLoadingParameters(UnmanagedStrategy, _NetworkLoadingParams); 
            }
        }

        internal LazyNetworkLoadingParamsData LazyNetworkLoadingParams
        {
            get 
            {   
                // Each read fetches the parameters from the native strategy through
                // RoutingStrategyGetLazyNetworkLoadingParameters.
                NativeRouting2.RoutingStrategyGetLazyNetworkLoadingParameters(UnmanagedStrategy, out _LazyNetworkLoadingParams);
                return _LazyNetworkLoadingParams;
            }
            set 
            { 
                _LazyNetworkLoadingParams = value; 
                NativeRouting2.RoutingStrategySetLazyNetworkLoadingParameters(UnmanagedStrategy, _LazyNetworkLoadingParams);
            }
        }

        [ Serialize(StartAtVersion = "4.10.0.0"), OptionalMember ]
        public Set<string> CustomRoutingAccessKeys
        {
            get { return _customRoutingAccessKeys; }
            internal set
            {
                // Stores a copy, so later changes to the caller's set do not reach this strategy.
                _customRoutingAccessKeys = value == null? new Set<string>() : new Set<string>(value);
            }
        }

        [ Serialize, OptionalMember ]
        protected bool EnhancedShortestRouting
        {
            get
            {
                return m_enhancedShortestRouting;
            }
            set
            {
                m_enhancedShortestRouting = value;
                // The native API takes the flag as an int, 1 for true and 0 for false.
                NativeRouting2.SetEnhancedShortestRouting(UnmanagedStrategy, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Extra costs to apply in custom routing
        /// </summary>
        internal CostModelDataStreetLinks StreetLinkCostModelData
        {
            // The native call fills the struct through an out parameter; the freshly constructed
            // value is only its starting state.
            get
            {
                CostModelDataStreetLinks result = new CostModelDataStreetLinks();
                NativeRouting2.GetStreetLinkCostModel(UnmanagedStrategy, out result);
                return result;
            }
            set
            {
                // The struct is copied into unmanaged memory, passed to native code by pointer,
                // and the buffer is freed right after the call. The false argument tells
                // StructureToPtr there is no previous content to release.
                IntPtr cData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CostModelDataStreetLinks)));
                Marshal.StructureToPtr(value, cData, false);

                NativeRouting2.SetStreetLinkCostModel(UnmanagedStrategy, cData);
                Marshal.FreeHGlobal(cData);
            }
        }

        internal CostModelDataGeneral GeneralCostModelData
        {
            get
            {
                CostModelDataGeneral result = new CostModelDataGeneral();
                NativeRouting2.GetGeneralCostModel(UnmanagedStrategy, out result);
                return result;
            }
            set
            {
                // Same marshal, call and free sequence as the street link cost model, for the
                // general cost model struct.
                IntPtr cData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CostModelDataGeneral)));
                Marshal.StructureToPtr(value, cData, false);

                NativeRouting2.SetGeneralCostModel(UnmanagedStrategy, cData);
                Marshal.FreeHGlobal(cData);
            }
        }


        internal CostModelDataUTurn UTurnCostModelData
        {
            get
            {
                CostModelDataUTurn result = new CostModelDataUTurn();
                NativeRouting2.GetUTurnCostModel(UnmanagedStrategy, out result);
                return result;
            }
            set
            {
                // Same marshal, call and free sequence, for the U-turn cost model struct.
                IntPtr cData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CostModelDataUTurn)));
                Marshal.StructureToPtr(value, cData, false);

                NativeRouting2.SetUTurnCostModel(UnmanagedStrategy, cData);
                Marshal.FreeHGlobal(cData);
            }
        }

        /// <summary>
        /// Has no managed field at all; both accessors go straight to the native strategy.
        /// </summary>
        internal double RoutePeripheralNonpenalizedRadiusKm
        {
            get
            {
                return NativeRouting2.RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm(UnmanagedStrategy);
            }

            set
            {
                NativeRouting2.RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm(UnmanagedStrategy, value);
            }
        }

        [ Serialize, OptionalMember ]
        public float ExtraProcessingRatio
        {
            get { return m_extraProcessingRatio; }
            set 
            { 
                // Accepted range is 1 to 100 inclusive; values outside it throw before anything is
                // stored or sent to native code.
                if(value < 1.0f || value > 100.0f)
                {throw new InvalidProcessingRatioException();}
                m_extraProcessingRatio = value;
                // Native code receives the square root, so 4 is sent as 2 and 100 as 10, while the
                // getter still returns the unrooted value.
                NativeRouting2.SetExtraProcessingRatio(UnmanagedStrategy, (float)Math.Sqrt(value));
            }
        }

        /// <summary>
        /// Write-only. Null is ignored, and so is any value while Repository.s_NoneConfiguredMode
        /// is set; otherwise the base64 text is loaded as link edits.
        /// </summary>
        [ Serialize, OptionalMember ]
        internal string LinkEditBytesCompressed
        {
            set
            {
                if(value == null || Repository.s_NoneConfiguredMode) {return;}
                SetLinkEdits(value);
            }
        }

        /// <summary>
        /// A string that is not valid base64 makes Convert.FromBase64String throw outside the try,
        /// so it is not wrapped in LinkEditException.
        /// </summary>
        private void SetLinkEdits(string linkEditsCompressed)
        {
            // Link edits must be written to a file as the API is file based
            byte[] bytes = Convert.FromBase64String(linkEditsCompressed);
            try
            {
                using (var file = new TempFile())
                {
                    // Write file to disk
                    using (var stream = new FileStream(file.Path, FileMode.Open))
                    {
                        var writer = new BinaryWriter(stream);
                        writer.Write(bytes);
                    }
                    // Runs inside the TempFile using block, so the file is still present when
                    // CompiledLinkEdits.Create reads it. The LinkEdits setter then passes the
                    // native handle to the strategy.
                    var loadedLinkEdits = CompiledLinkEdits.Create(file.Path);
                    this.LinkEdits = loadedLinkEdits;
                }
            }
            catch(IOException e)
            {
                throw new LinkEditException("The LinkEditBytes feature requires that the server has permissions to create and write a file in the user's %temp% directory. See inner Exception for more info.", e);
            }
        }

        /// <summary>
        /// Functional classes run from 1 to 6; any value outside that range throws
        /// InvalidFunctionalClassException.
        /// </summary>
        internal static void CheckFunctionalClass(int funcClass)
        {
            if (funcClass > 6 || funcClass < 1)
                throw new InvalidFunctionalClassException();
        }

        /// <summary>
        /// Speed categories run from 1 to 8; anything else throws InvalidSpeedCategoryException.
        /// </summary>
        internal static void CheckSpeedCategory(int speedCat)
        {
            if (speedCat > 8 || speedCat < 1)
                throw new InvalidSpeedCategoryException();
        }

        [OptionalMember, Serialize] 
        internal VehicleType[] allowedVehicleTypes 
        { 
            get
            {
                // One entry for each functional class 1 to 6, stored at index class minus 1. For
                // example, class 3 goes to vt[2].
                VehicleType[] vt = new VehicleType[6];
                for(uint i = 1; i <= 6; i++)
                {
                    NativeRouting2.GetAllowedVehicleTypes(UnmanagedStrategy, i, out vt[i - 1]);
                }
                return vt;
            }
            set
            {
                // The value must hold at least six entries; entry i-1 is sent for functional class
                // i.
                for(uint i = 1; i <= 6; i++)
                {
                    NativeRouting2.SetAllowedVehicleTypes(UnmanagedStrategy, i, value[i - 1]);
                }
            }
        }

        /// <summary>
        /// Sets allowed vehicle types by highway functional class.
        /// </summary>
        public void SetAllowedVehicleTypes(int funcClass, VehicleType vehicleType)
        {
            // Validating first keeps out-of-range classes from reaching the native call.
            CheckFunctionalClass(funcClass);
            NativeRouting2.SetAllowedVehicleTypes(UnmanagedStrategy, (uint)funcClass, vehicleType);
        }

        // ReadOnly, not serialized
        /// <summary>
        /// Gets a set of allowed vehicle types for given functional class.
        /// </summary>

        public VehicleType GetAllowedVehicleTypes(int funcClass)
        {
            CheckFunctionalClass(funcClass);
            VehicleType vehicleType;
            NativeRouting2.GetAllowedVehicleTypes(UnmanagedStrategy, (uint)funcClass, out vehicleType);
            return vehicleType;
        }

        // not serializable yet, because the client sends a bitfield that contains only a 32bit address instead of the whole class
        private CompiledLinkEdits m_LinkEdits;
        /// <summary>
        /// The native side receives the UnmanagedLinkEdits handle, or IntPtr.Zero when set to null.
        /// The managed object is kept in m_LinkEdits as long as it is assigned.
        /// </summary>
        public CompiledLinkEdits LinkEdits
        {
            get { return m_LinkEdits; }
            set
            {
                m_LinkEdits = value;
                if (m_LinkEdits != null)
                    NativeRouting2.SetLinkEdits(UnmanagedStrategy, m_LinkEdits.UnmanagedLinkEdits);
                else
                    NativeRouting2.SetLinkEdits(UnmanagedStrategy, IntPtr.Zero);
            }
        }

        [ Serialize, OptionalMember ]
        public IGeoFence KeepOut
        {
            get { return m_keepOut; }

            set
            {
                // The fence is stored before the delegate is built, because IsKeepOut reads
                // m_keepOut when native code calls it.
                m_keepOut = value;
                if (value == null)
                    m_keepOutDelegate = null;
                else
                    m_keepOutDelegate = new RouteKeepOutFunc(this.IsKeepOut);
                    
                // The delegate is held in m_keepOutDelegate as well as passed to native code, so
                // it stays reachable while registered. Null clears the native keep-out check.
                NativeRouting2.RoutingSetKeepout(UnmanagedStrategy, m_keepOutDelegate);
            }
        }

        /// Provided to allow the library to be flexible 
        public virtual RouteCostUnits CostUnits
        {
            // Seconds unless a subclass overrides it.
            get { return RouteCostUnits.Seconds; }
        }

        internal abstract IntPtr UnmanagedStrategy { get; }


        /// <summary>
        /// A.k.a Keep out delegate.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        internal delegate int RouteKeepOutFunc(LatLon location);

        /// <summary>
        /// Native callback for the keep-out fence: returns 1 when the location lies inside the
        /// fence and 0 otherwise. It is only registered while m_keepOut is non-null.
        /// </summary>
        private int IsKeepOut(LatLon loc)
        {
            if (!m_keepOut.Contains(loc))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        private RouteKeepOutFunc m_keepOutDelegate = null;
        private IGeoFence m_keepOut = null;

        /// <summary>
        /// Created once by the CustomCostFunction setter and then reused, so the delegate
        /// registered with native code keeps a live reference.
        /// </summary>
        internal RouteCustomEvalCallback customInt;

        /// <summary>
        /// Native callback for custom routing. It packs the link data into a CustomRoutingInfo and
        /// calls the user's cost function, which can change linkCost through the ref parameter so
        /// the native router sees the adjusted cost.
        /// </summary>
        internal void CallSimpleCustom(
            LatLon LinkStart,
		    LatLon LinkEnd,
		    float length,
            IntPtr flags, 
            IntPtr lastFlags, 
		    ulong link_id,
		    LinkCost cumulativeCost,
            ref LinkCost linkCost,
            FeatureInfo streetOffset,
            uint linkNo,
            long ctime,
            int timezone,
            IntPtr uObj
            )
        {
            CustomRoutingInfo info = 
                new CustomRoutingInfo(
                LinkStart,
		        LinkEnd,
		        length,
                flags, 
                lastFlags,
		        link_id,
		        cumulativeCost, 
                streetOffset,
                linkNo,
                ctime,
                timezone
                );

            // m_customSimple is set after the native registration in CustomCostFunction, so this
            // call relies on that setter having finished.
            m_customSimple(info, ref linkCost);
        }

        #region Helper functions
        /// <summary>
        /// Uses only Time, converted from centiseconds to whole seconds with truncation. For
        /// example, Time 12345 adds 123 seconds.
        /// </summary>
        public DateTime CalculateTimeAfter(DateTime start, LinkCost cost)
        {
            // Assumption: this generic unit converter cannot calculate breaks, navigation duration needed for that.
            return start + new TimeSpan(0, 0, (int)(cost.Time / RoutingCostSecondsMultiplier));
        }
        #endregion

        [ Serialize, OptionalMember ]
        protected Hashtable Profiles
        {
            get
            {
                // Returns a copy, so changing the returned table does not change the registered
                // profiles.
                return new Hashtable(_profiles);
            }
            set
            {
                // Keys must be Country names as strings, matched case-insensitively by Enum.Parse;
                // an unknown name throws. Countries missing from the table keep their current
                // profile.
                foreach (DictionaryEntry profile in value)
                {
                    SetProfile((Country)Enum.Parse(typeof(Country),(string)profile.Key,true),(RoutingProfile)profile.Value);
                }

            }
        }

        [Obsolete("Use RegisterProfile")]
        public RoutingProfile DefaultProfile
        {
            set
            {
                m_defaultProfile = value;
                // The default profile is registered natively under Country.Unknown but is not
                // added to _profiles, so HasProfiles ignores it.
                NativeRouting2.RoutingStrategySetProfile(UnmanagedStrategy, Country.Unknown, value.UnmanagedProfile);
            }

            get
            {
                return m_defaultProfile;
            }
        }

        public void RegisterProfile(RoutingProfile profile, Country country, VehicleSpec vehicleSpec) 
        {
            // Registers the profile natively for the given country; _profiles is not changed.
            NativeRouting2.RoutingStrategySetProfileWithVehicleSpec(UnmanagedStrategy, country, profile.UnmanagedProfile);
        }

        [Obsolete("Use DefaultProfile")]
        public void SetProfile(RoutingProfile profile)
        {
            DefaultProfile = profile;
        }

        public void SetProfile(Country[] countries, RoutingProfile profile)
        {
            foreach(Country country in countries)
            {
                SetProfile(country, profile);
            }
        }

        /// <summary>
        /// Native code is called only when the country has no entry yet or its stored profile
        /// differs by !=. Setting the same profile again does nothing.
        /// </summary>
        public void SetProfile(Country country, RoutingProfile profile)
        {
            RoutingProfile p = null;
            if(!_profiles.TryGetValue(country, out p) || p != profile)
            {
                _profiles[country] = profile;
                NativeRouting2.RoutingStrategySetProfile(UnmanagedStrategy, country, profile.UnmanagedProfile);
            }
        }

        /// <summary>
        /// Falls back to the default profile when the country has none, and that default may itself
        /// be null.
        /// </summary>
        public RoutingProfile GetProfile(Country country)
        {
            RoutingProfile profile = null;
            if(!_profiles.TryGetValue(country, out profile))
            {
                profile = m_defaultProfile;
            }
            return profile;
        }

        /// <summary>
        /// Country-specific profiles, kept in step with what SetProfile has sent to native code.
        /// </summary>
        protected Dictionary<Country, RoutingProfile> _profiles = new Dictionary<Country, RoutingProfile>();
        protected RoutingProfile m_profile;
        protected RoutingProfile m_defaultProfile;

        /// <summary>
        /// Counts only country-specific profiles, not the default one.
        /// </summary>
        internal bool HasProfiles
        {
            get
            {
                return _profiles != null && _profiles.Count > 0;
            }
        }
        
        RouteCustomCostFunc     m_customSimple = null;
        /// <summary>
        /// Bound once in the constructor and readonly, so the same delegate instance is passed to
        /// native code on every KeyAccessPredicate assignment.
        /// </summary>
        private readonly NativeTimeCostCallback m_keyAccessPredicateInt;

        #region General parameters

        [Serialize, OptionalMember]
        public bool AllowUTurns {
            get { return m_allowUTurns;}
            set
            {
                m_allowUTurns = value;
                NativeRouting2.RoutingStrategyAllowUTurns(UnmanagedStrategy, m_allowUTurns);
            }
        }

        internal virtual bool CheckIllegalManeuvers {
            get { return true; }
        }

        internal DeadendUTurnBehavior AllowUTurnsAtDeadend {
            get { return m_allowUTurnsAtDeadend;}
            set
            {
                m_allowUTurnsAtDeadend = value;
                NativeRouting2.SetDeadendUTurnBehavior(UnmanagedStrategy, value);
            }
        }

        /// <summary>
        /// Outside a dead end the answer is AllowUTurns. At a dead end, Allowed and Forbidden
        /// decide it directly, and Implied (or any other value) allows the turn when AllowUTurns is
        /// true or RoadCrossingBehavior is nonzero. For example, AllowUTurns false with a nonzero
        /// crossing behavior gives true.
        /// </summary>
        internal virtual bool AllowUTurn(bool isDeadend)
        {
            if (!isDeadend) { return AllowUTurns; }

            switch (AllowUTurnsAtDeadend)
            {
                case DeadendUTurnBehavior.Allowed: 
                    return true;
                case DeadendUTurnBehavior.Forbidden: 
                    return false;
                case DeadendUTurnBehavior.Implied:
                default:
                    return (AllowUTurns) || (!AllowUTurns && (RoadCrossingBehavior != 0));
            }
        }

        [ Serialize, OptionalMember ]
        public bool IgnoreConstraints {
            get { return m_ignoreConstraints;}
            set
            {
                m_ignoreConstraints = value;
                // Native code takes the opposite sense, whether constraints are enabled, so the
                // flag is negated.
                NativeRouting2.RoutingStrategyEnableConstraints(UnmanagedStrategy, !m_ignoreConstraints);
            }
        }

        [ Serialize, OptionalMember ]
        public bool ObeyPreferredConstraints {
            get { return m_obeyPreferredConstraints;}
            set
            {
                m_obeyPreferredConstraints = value;
                NativeRouting2.RoutingStrategyObeyPreferredConstraints(UnmanagedStrategy, m_obeyPreferredConstraints);
            }
        }

        [ Serialize, OptionalMember ]
        public bool IgnoreDrivingDirection
        {
            get { return m_ignoreDrivingDirection; }
            set
            {
                m_ignoreDrivingDirection = value;
                NativeRouting2.RoutingStrategyIgnoreDrivingDirection(UnmanagedStrategy, m_ignoreDrivingDirection);
            }
        }

        private bool m_alwaysExpandSuperLinks;
        /// <summary>
        /// The getter overwrites the field from native code on every read.
        /// </summary>
        internal bool AlwaysExpandSuperLinks
        {
            get
            { 
                NativeRouting2.RoutingStrategyGetAlwaysExpandSuperLinks(UnmanagedStrategy, out m_alwaysExpandSuperLinks);
                return m_alwaysExpandSuperLinks;
            }
            set
            { 
                m_alwaysExpandSuperLinks = value;
                NativeRouting2.RoutingStrategySetAlwaysExpandSuperLinks(UnmanagedStrategy, m_alwaysExpandSuperLinks);
            }
        }

        private bool _discardBadAPs;
        [ Serialize(StartAtVersion="4.26.0.0"), OptionalMember ]
        internal bool DiscardBadAPs
        {
            get
            {
                NativeRouting2.RoutingStrategyGetDiscardBadAPs(UnmanagedStrategy, out _discardBadAPs);
                return _discardBadAPs;
            }
            set
            {
                _discardBadAPs = value;
                NativeRouting2.RoutingStrategySetDiscardBadAPs(UnmanagedStrategy, _discardBadAPs);
            }
        }


        private double m_AstarSpeedMetresPerSecond;
        /// <summary>
        /// The getter refreshes the field from native code on every read, as with the other
        /// native-backed flags nearby.
        /// </summary>
        internal double AstarSpeedMetresPerSecond
       {
            get
            {
                m_AstarSpeedMetresPerSecond = NativeRouting2.RoutingStrategyGetAstarSpeedMetersPerSecond(UnmanagedStrategy);
                return m_AstarSpeedMetresPerSecond;
            }
            set
            {
                m_AstarSpeedMetresPerSecond = value;
                NativeRouting2.RoutingStrategySetAstarSpeedMetersPerSecond(UnmanagedStrategy, m_AstarSpeedMetresPerSecond);
            }
        }

        private bool enableHeuristic;
        internal bool EnableHeuristic
        {
            get
            {
                NativeRouting2.RoutingStrategyGetEnableHeuristic(UnmanagedStrategy, out enableHeuristic);
                return enableHeuristic;
            }
            set
            {
                enableHeuristic = value;
                NativeRouting2.RoutingStrategySetEnableHeuristic(UnmanagedStrategy, enableHeuristic);
            }
        }

        [ Serialize, OptionalMember ]
        public RoadCrossingBehavior RoadCrossingBehavior {
            get { return m_roadCrossingBehavior;}
            set
            {
                m_roadCrossingBehavior = value;
                // Sent to native code as its int value.
                NativeRouting2.RoutingStrategyForbidRoadCrossing(UnmanagedStrategy, (int)m_roadCrossingBehavior);
            }
        }

        [ Serialize(StartAtVersion="4.17.0.0"), OptionalMember ]
        public bool UseFerries {
            get { return _useFerries; }
            set 
            {
                _useFerries = value;
                NativeRouting2.RoutingStrategySetUseFerries(UnmanagedStrategy, _useFerries);
            }
        }

        [ Serialize, OptionalMember ]
        public bool UseTollRoads {
            get { return m_useTollRoads; }
            set 
            {
                m_useTollRoads = value;
                NativeRouting2.RoutingStrategySetTollRoads(UnmanagedStrategy, m_useTollRoads ? 1 : 0); 
            }
        }
        private bool m_useTollRoads = true;

        #endregion

        #region Customisation functions

        // We need to store references to all delegates used in the dotnet->ctypes-> sidecar -> API pipeline, else dotnet GC will throw them away


        public RouteCustomCostFunc CustomCostFunction {
            // Native code is handed customInt, which calls CallSimpleCustom. Null unregisters the
            // native callback, and m_customSimple is then cleared as well.
            set
            {
                if (value != null)
                {
                    if (customInt == null) { customInt = new RouteCustomEvalCallback(CallSimpleCustom); }
                    NativeRouting2.SetRoutingOptions(UnmanagedStrategy, customInt, IntPtr.Zero);
                }
                else
                {
                    NativeRouting2.SetRoutingOptions(UnmanagedStrategy, null, IntPtr.Zero);
                }
                m_customSimple = value;
            }
            get{ return m_customSimple; }
        }

        public KeyAccessPredicate KeyAccessPredicate {
            // The same adapter delegate is registered even when the value is null;
            // InvokeKeyAccessDelegate then answers 0. The predicate is read each time native code
            // calls, so replacing it takes effect without another registration.
            set
            {
                _keyAccessPredicate = value;
                NativeRouting2.SetRouteFlags(UnmanagedStrategy, m_keyAccessPredicateInt);
            }
            get{ return _keyAccessPredicate; }
        }
        private KeyAccessPredicate _keyAccessPredicate;

        #endregion

        /// <summary>
        /// Penalties which are applies to a routing calculation.  Note that when performing
        /// custom routing, penalties are always added manually in your custom code.
        /// </summary>
        protected uint _uTurnPenaltySeconds;
        protected uint crossingTurnPenaltySeconds;

        /// <summary>
        /// Stored in whole seconds, so values are truncated. For example, setting 250 centiseconds
        /// stores 2 seconds and reading it back gives 200.
        /// </summary>
        internal uint InternalUTurnPenaltyCentiseconds
        {
            get
            {
                return _uTurnPenaltySeconds * RoutingCostSecondsMultiplier;
            }
            set
            {
                _uTurnPenaltySeconds = value / RoutingCostSecondsMultiplier;
            }
        }

        /// <summary>
        /// Same seconds storage and truncation as the U-turn penalty. For example, 1999
        /// centiseconds becomes 19 seconds and reads back as 1900.
        /// </summary>
        internal uint InternalCrossingTurnPenaltyCentiseconds
        {
            get
            {
                return crossingTurnPenaltySeconds * RoutingCostSecondsMultiplier;
            }
            set
            {
                crossingTurnPenaltySeconds = value / RoutingCostSecondsMultiplier;
            }
        }

        protected bool freeTrafficSignalCrossing = true;
        internal bool CrossAtTrafficSignalsUnpenalized { get { return freeTrafficSignalCrossing; } }
        
        private TrafficRouting m_traffic;
        [ Serialize, OptionalMember ]
        internal TrafficRouting Traffic
        {
            get { return m_traffic; }
            // A non-null value installs the traffic data's native speed override on this strategy;
            // null removes any override.
            set
            {
                m_traffic = value;
                if(m_traffic != null) { NativeTrafficMethods.SetTrafficLinkSpeedOverride(m_traffic.Traffic.native, UnmanagedStrategy); }
                else { NativeTrafficMethods.RemoveTrafficLinkSpeedOverride(UnmanagedStrategy); }
            }
        }

        protected RoutingStrategy()
        {
            // Binding here gives the native key-access callback one delegate instance that lives
            // as long as this strategy.
            m_keyAccessPredicateInt = InvokeKeyAccessDelegate;
        }

        /// <summary>
        /// You must release all resources associated with RoutingStrategy objects when the disposing is complete.
        /// </summary>
        public abstract void Dispose();

        #region Creation from XML
        /// <summary>
        /// Create a RoutingStrategy objecting based of of the .XML representation thereof.
        /// </summary>
        /// <param name="node">Node infomation is being read from.</param>
        /// <returns>Newly generated object.</returns>
        public static RoutingStrategy FromXml(XmlNode node)
        {
            // Delegates to RoutingStrategyXml, which chooses and builds the concrete strategy from
            // the node.
            return RoutingStrategyXml.StrategyFromXml(node);
        }
        #endregion

        #region Conversion to XML
        /// <summary>
        /// Save the RoutingStrategy object to XML.
        /// </summary>
        /// <param name="parent">Location where XMl is to be placed.</param>
        public void ToXml (XmlElement parent)
        {
            RoutingStrategyXml.StrategyToXml(this, parent);
        }
        #endregion

        #region Equality Overriding
        /// <summary>
        /// Returns a hash of all options that when modified should change the behaviour of RoutingStrategy.
        /// </summary>
        /// <returns>Hash of the route options.</returns>
        public override int GetHashCode()
        {
            // Mixes the runtime type name with six settings in turn, multiplying by 17 before each
            // is added. Strategies of different subclasses with equal settings therefore usually
            // hash differently, and settings outside these six do not affect the result.
            int hash = this.GetType().ToString().GetHashCode();
            hash *= 17;
            hash += AllowUTurns.GetHashCode();
            hash *= 17;
            hash += RoadCrossingBehavior.GetHashCode();
            hash *= 17;
            hash += UseFerries.GetHashCode();
            hash *= 17;
            hash += UseTollRoads.GetHashCode();
            hash *= 17;
            hash += ObeyPreferredConstraints.GetHashCode();
            hash *= 17;
            hash += AllowUTurnsAtDeadend.GetHashCode();

            return hash;
        }
        #endregion
    }
}
