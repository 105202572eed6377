/*
 * Enforces the library's feature licensing from process-wide static state. The first guarded call
 * reaches ParseLicense, which validates the license through LicenseManager, reads the trial, SDK,
 * beta and test markers, checks MinVersion against this assembly, and folds the license's
 * key/value constraints into a LicenseFeature bit mask. Each Require method first passes a weight
 * to Check, then tests its feature bit. Check enforces the test-license time window and the
 * trial/SDK/test usage cap, and revalidates after 50000 weight units or six hours. Every failure
 * goes through ShowLicenseError and RaiseAndThrow, so subscribers to Exception see it before it is
 * thrown.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Elrora.Licensing;

#endregion

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// ComVisible(false) keeps the type out of COM, and LicenseProvider names the provider that
    /// LicenseManager.Validate uses for this type.
    /// </summary>
    [ComVisible(false)]
    [LicenseProvider(typeof(SyraLorLicenseProvider))]
    public class SyraLorLicense
    {
        #region Feature Flags

        /// <summary>
        /// Each single feature owns one bit, from Routing (bit 0) to Rebrand (bit 23), and the
        /// package members are unions of those bits.
        /// </summary>
        [Flags]
        private enum LicenseFeature
        {
            /// <summary>
            /// -1 sets every bit of the int, including bits no feature uses, so it contains any
            /// combination; as a required term it is met only by a mask with all 32 bits set.
            /// </summary>
            All = -1,
            None = 0,
            Routing = 1,
            Geocoding = 2,
            DataQuery = 4,
            Mapping = 8,
            Chameleon = 16,
            GeoStreamClient = 32,
            GeoStreamServer = 64,
            Navigation = 128,
            Traffic = 256,
            Geofences = 512,
            SatelliteImagery = 1024,
            TileLayers = 2048,
            TruckAttributes = 4096,
            RouteMatrices = 8192,
            TurnPenalties = 16384,
            RouteFitting = 32768,
            CustomData = 65536,
            NavFramework = 131072,
            Cadastral = 262144,
            Transactional = 524288,
            ReachableAreas = 1048576,
            Clustering = 2097152,
            RouteTimeWindows = 4194304,
            Rebrand = 8388608,

            /// <summary>
            /// 4095 is 2^12 - 1, i.e. the twelve features Routing through TileLayers; likewise
            /// 524287 is 2^19 - 1 (Routing through Cadastral) and 16777215 is 2^24 - 1 (all 24
            /// features).
            /// </summary>
            StandardPackage = 4095,
            ProfessionalPackage = 524287,
            EnterprisePackage = 16777215,
            /// <summary>
            /// Worked example: 14 = 2 + 4 + 8, so SecurityPackage is Geocoding, DataQuery and
            /// Mapping; 5632 below is 4096 + 1024 + 512, i.e. TruckAttributes, SatelliteImagery and
            /// Geofences.
            /// </summary>
            SecurityPackage = 14,
            TrackingPackage = 524814,
            RoutingPackage = 524815,
            AdvancedRoutingPackage = 1589775,
            NavigationPackage = 524943,
            OptimizationPackage = 4760079,
            ExtendedBundle = 5632,
            /// <summary>
            /// 4208143 = 4194304 + 8192 + 4096 + 1024 + 512 + 15: RouteTimeWindows, RouteMatrices,
            /// TruckAttributes, SatelliteImagery and Geofences plus Routing, Geocoding, DataQuery
            /// and Mapping; ParseConstraintLicense falls back to it when trial and package keys
            /// grant nothing.
            /// </summary>
            DefaultPackage = 4208143
        }

        #endregion

        #region Constructor

        public SyraLorLicense()
        {
        }

        #endregion

        #region Fields/Variables

        /// <summary> Whether the license belongs to the maker's own organization.</summary>
        internal static bool isInternalOrganization = false;

        /// <summary>String of keys as stored in registry</summary>
        private static readonly Dictionary<string, LicenseFeature> TransactionalConstraintsMapping
            = new Dictionary<string, LicenseFeature>
            {
                {"Routing", LicenseFeature.Routing},
                {"Geocoding", LicenseFeature.Geocoding},
                {"DataQuery", LicenseFeature.DataQuery},
                {"Mapping", LicenseFeature.Mapping},
                {"Chameleon", LicenseFeature.Chameleon},
                {"GeoStreamClient", LicenseFeature.GeoStreamClient},
                {"GeoStreamServer", LicenseFeature.GeoStreamServer},
                {"Navigation", LicenseFeature.Navigation},
                {"Traffic", LicenseFeature.Traffic},
                {"Geofences", LicenseFeature.Geofences},
                {"SatelliteImagery", LicenseFeature.SatelliteImagery},
                {"TileLayers", LicenseFeature.TileLayers},
                {"TruckAttributes", LicenseFeature.TruckAttributes},
                {"RouteMatrices", LicenseFeature.RouteMatrices},
                {"TurnPenalties", LicenseFeature.TurnPenalties},
                {"RouteFitting", LicenseFeature.RouteFitting},
                {"Alchemy", LicenseFeature.CustomData},
                {"NavFramework", LicenseFeature.NavFramework},
                {"Cadastral", LicenseFeature.Cadastral},
                {"Transactional", LicenseFeature.Transactional},
                {"ReachableAreas", LicenseFeature.ReachableAreas},
                {"Clustering", LicenseFeature.Clustering},
                {"RouteTimeWindows", LicenseFeature.RouteTimeWindows},
                {"Rebrand", LicenseFeature.Rebrand}
            };

        /// <summary>
        /// A package key whose value is anything but "false" ORs in the whole package mask;
        /// "UberLicense" grants All.
        /// </summary>
        private static readonly Dictionary<string, LicenseFeature> LicenseMapping = new Dictionary<string, LicenseFeature>
        {
            {"UberLicense", LicenseFeature.All},
            {"StandardPackage", LicenseFeature.StandardPackage},
            {"ProfessionalPackage", LicenseFeature.ProfessionalPackage},
            {"EnterprisePackage", LicenseFeature.EnterprisePackage},
            {"SecurityPackage", LicenseFeature.SecurityPackage},
            {"TrackingPackage", LicenseFeature.TrackingPackage},
            {"RoutingPackage", LicenseFeature.RoutingPackage},
            {"AdvancedRoutingPackage", LicenseFeature.AdvancedRoutingPackage},
            {"NavigationPackage", LicenseFeature.NavigationPackage},
            {"OptimizationPackage", LicenseFeature.OptimizationPackage}
        };

        /// <summary>
        /// Older key names mapped onto current packages, several sharing one package; "Routing" and
        /// "Navigation" also appear in TransactionalConstraintsMapping, so one such key both adds a
        /// package here and later sets or clears its single bit.
        /// </summary>
        private static readonly Dictionary<string, LicenseFeature> LegacyLicenseMapping = new Dictionary<string, LicenseFeature>
        {
            {"Security", LicenseFeature.SecurityPackage},
            {"Geocoder", LicenseFeature.TrackingPackage},
            {"Tracking", LicenseFeature.TrackingPackage},
            {"Routing", LicenseFeature.RoutingPackage},
            {"MobileLBS", LicenseFeature.RoutingPackage},
            {"AdvancedRouting", LicenseFeature.AdvancedRoutingPackage},
            {"Navigation", LicenseFeature.NavigationPackage},
            {"Optimization", LicenseFeature.OptimizationPackage}
        };

        /// <summary>The validated license</summary>
        private static ExtendedLicense CurrentLicense;

        /// <summary>
        /// Transactions processed since the last check
        /// </summary>
        private static int Count;

        /// <summary>
        /// Time of last check
        /// </summary>
        private static DateTime LastCheck;

        /// <summary>End of the trial period</summary>
        private static DateTime TrialEnds;

        /// <summary>
        /// Guards one-time initialisation in ParseLicense; the per-call checks in Check(int) lock
        /// Singleton instead, so a first Check call holds both, Singleton first.
        /// </summary>
        private static readonly object LicenseLock = new object();

        /// <summary>Branding we're allowed to put on maps</summary>
        private static string Branding;

        /// <summary>
        /// Built once by ParseConstraintLicense during initialisation; later revalidations replace
        /// CurrentLicense but do not rebuild this mask.
        /// </summary>
        private static LicenseFeature CurrentFeatures;

        /// <summary>
        /// Start of the test-license usage window; together with EnforceDowngradeSpan it bounds the
        /// times CheckRoutesCalculated accepts.
        /// </summary>
        private static DateTime EnforceDowngrade = DateTime.MinValue;

        /// <summary>Usage time allowed for a test license</summary>
        private static TimeSpan EnforceDowngradeSpan = TimeSpan.MaxValue;

        /// <summary>
        /// Dictionary of each country and if we're licensed to use its data
        /// </summary>
        private static Dictionary<Country, bool> FeaturesByCountry;

        /// <summary>
        /// Set only after InitialiseVariables returns, so an exception thrown during initialisation
        /// leaves it false and a later ParseLicense call runs initialisation again.
        /// </summary>
        private static bool Initialised = false;

        /// <summary>
        /// The trial, beta, SDK and test markers are read once from the license in
        /// InitialiseVariables.
        /// </summary>
        private static bool trial;

        private static bool beta;

        private static bool sdk;

        private static bool test;

        /// <summary>Routes calculated </summary>
        private static int RoutesCalculated;

        /// <summary>
        /// The instance passed to LicenseManager.Validate and used as the lock object in
        /// Check(int).
        /// </summary>
        private static SyraLorLicense Singleton = new SyraLorLicense();

        #endregion

        #region events

        /// <summary>
        /// Called when a license exception is raised, before it is thrown to the caller.
        /// </summary>
        public static event ExceptionHandler Exception;

        /// <summary>
        /// Invokes the exception event if assigned, then throws the exception to the caller.
        /// </summary>
        /// <param name="e"></param>
        internal static void RaiseAndThrow(Exception e)
        {
            // Handlers run synchronously on the throwing thread; if a handler throws, its
            // exception propagates and e is never thrown.
            if (Exception != null) Exception(e);
            throw e;
        }

        #endregion

        #region IsLicensed Checks

        /// <summary>
        /// IsLicensed checks whether level contains all the license terms
        /// </summary>
        /// <param name="level"></param>
        /// <param name="terms"></param>
        /// <returns></returns>
        private static bool IsLicensed(LicenseFeature level, LicenseFeature terms)
        {
            // Worked example: with level SecurityPackage (14) and terms Mapping (8), 14 & 8 = 8,
            // so true; with terms Routing (1), 14 & 1 = 0, so false. Terms None always pass.
            return (level & terms) == terms;
        }

        #endregion

        #region Feature Parsing/License Parsing

        /// <summary>
        /// Decides what the lowest level of functionality we are licensed for
        /// </summary>
        private static void ParseLicense()
        {
            // Threads that block here while another thread initialises find Initialised true and
            // return without repeating the work.
            lock (LicenseLock)
            {
                if (Initialised) return; // Another Thread has done this, just return.

                // Default is nothing unless we find the correct features.
                CurrentFeatures = LicenseFeature.None;

                // Initialise Country Dictionary
                FeaturesByCountry = new Dictionary<Country, bool>();

                // Runs while CurrentFeatures is still None, so a ShowLicenseError raised inside,
                // such as from ValidateVersion, shows the license dialog before throwing.
                InitialiseVariables();

                // Check Branding
                if (Branding == null || Branding.Trim() == String.Empty)
                    Branding = "{0} {1}, Dalradex Connect Inc.";
                else
                    Branding = String.Format(Branding, DateTime.Now.Year.ToString());

                // Branding from the license is formatted with the current year as {0}; the default
                // text is stored unformatted, keeping its {0} and {1} placeholders.
                Initialised = true;
            }
        }

        private static void InitialiseVariables()
        {
            // Subscribed on every InitialiseVariables run; _Unload then calls the parameterless
            // Check when the domain unloads.
            AppDomain.CurrentDomain.DomainUnload += _Unload;

            // Read the License
            ValidateLicense();

            // These reads all use CurrentLicense, so they must follow ValidateLicense, which
            // throws instead of returning when validation fails.
            trial = ReadTrial();
            sdk = ReadSdk();
            beta = ReadBeta();
            test = ReadTest();
            Branding = GetBranding();
            // A license whose MinVersion is newer than this assembly ends initialisation here
            // through ShowLicenseError, before any features are granted.
            ValidateVersion(CurrentLicense);

            if (trial)
            {
                var limit = CurrentLicense.GetLimit(typeof (TrialLimit)) as TrialLimit;
                // Only trial licenses set TrialEnds; otherwise it keeps DateTime.MinValue.
                TrialEnds = limit.Ends;
            }

            if (test)
            {
                // The test window opens at initialisation time and lasts for GetTimeLimit, two
                // hours unless the license says otherwise.
                EnforceDowngrade = DateTime.Now;
                EnforceDowngradeSpan = GetTimeLimit();
            }

            // Must follow ReadTrial, because a trial license starts from the All mask.
            ParseConstraintLicense();

            FeaturesByCountry = null;
            Check();
        }

        private static void ValidateLicense()
        {
            try
            {
                // The LicenseProvider attribute makes LicenseManager use SyraLorLicenseProvider;
                // Validate throws when no valid license is found, and the result is cast to
                // ExtendedLicense.
                CurrentLicense = (ExtendedLicense) LicenseManager.Validate(typeof (SyraLorLicense), Singleton);
                // Recomputed on every validation, so a revalidated license can change this flag.
                isInternalOrganization = IsInternalLicense(CurrentLicense);
            }
            catch (Exception e)
            {
                Log.LogException(e, "Elrora licensing failed");
                // Rethrown as the library's own exception after logging; the Elrora error itself is
                // not passed to the caller.
                RaiseAndThrow(new InvalidLicenseException("Failed to validate license"));
            }
            Check();

            // Restarts the CheckInterval counters, so the next revalidation is due after another
            // 50000 units or six hours.
            Count = 0;
            LastCheck = DateTime.Now;
        }

        private static void ParseConstraintLicense()
        {
            // turn-on the rights
            CurrentFeatures = LicenseFeature.None;
            // Order matters: trial and package grants come first, then the DefaultPackage
            // fallback, per-feature keys, EnforceFlag grants and finally EnforceNegativeFlag
            // removals, each able to undo the earlier steps.
            if (trial) CurrentFeatures |= LicenseFeature.All;
            foreach (var package in LicenseMapping.Keys)
            {
                var result = GetValue(package);
                // Worked example: "RoutingPackage"="true" ORs in 524815, while
                // "RoutingPackage"="false" or a missing key adds nothing.
                if (result == true) CurrentFeatures |= LicenseMapping[package];
            }

            foreach (var package in LegacyLicenseMapping.Keys)
            {
                var result = GetValue(package);
                if (result == true) CurrentFeatures |= LegacyLicenseMapping[package];
            }

            // Checked before the per-feature keys, so a license that sets only single-feature keys
            // still starts from DefaultPackage and then adjusts it.
            if (CurrentFeatures == LicenseFeature.None)
                CurrentFeatures |= LicenseFeature.DefaultPackage;

            // turn-on/turn-off specific license options
            foreach (var key in TransactionalConstraintsMapping.Keys)
            {
                // "false" clears the bit, other text sets it, and a missing key leaves it alone.
                // Example: "Routing"="false" skips the legacy RoutingPackage grant above, then
                // clears bit 0, leaving no routing. The "Alchemy" key drives CustomData.
                var result = GetValue(key);
                //Easy to miss that this is actually a nullable bool not a bool
                if (result.HasValue)
                {
                    if (result.Value)
                        CurrentFeatures |= TransactionalConstraintsMapping[key];
                    else
                        CurrentFeatures &= ~(TransactionalConstraintsMapping[key]);
                }
            }

            // These keys can only add bits, and they run after the per-feature pass;
            // "Transactional"="false" clears that bit above and is a no-op here.
            EnforceFlag("GsServer", LicenseFeature.GeoStreamServer);
            EnforceFlag("GsClient", LicenseFeature.GeoStreamClient);
            EnforceFlag("AllowReBrand", LicenseFeature.Rebrand);
            EnforceFlag("MapStyles", LicenseFeature.Chameleon);
            EnforceFlag("CustomData", LicenseFeature.CustomData);
            EnforceFlag("TruckAttr", LicenseFeature.TruckAttributes);
            EnforceFlag("TileLayers", LicenseFeature.TileLayers);
            EnforceFlag("CanUseTurnPenalties", LicenseFeature.TurnPenalties);
            EnforceFlag("CanUseNavigation", LicenseFeature.Navigation);
            EnforceFlag("CanUseTraffic", LicenseFeature.Traffic);
            EnforceFlag("CanUseRouteFitting", LicenseFeature.RouteFitting);
            EnforceFlag("Transactional", LicenseFeature.Transactional);
            EnforceFlag("Satellite", LicenseFeature.SatelliteImagery);
            EnforceFlag("CanUseReachableAreas", LicenseFeature.ReachableAreas);
            EnforceFlag("CanUseClustering", LicenseFeature.Clustering);

            // Removals run last, so they override every grant: "NoRoute"="true" clears Routing
            // even for a trial or UberLicense, which also stops that mask from satisfying All.
            EnforceNegativeFlag("NoRoute", LicenseFeature.Routing);
            EnforceNegativeFlag("NoMap", LicenseFeature.Mapping);
            EnforceNegativeFlag("NoGeocode", LicenseFeature.Geocoding);
            EnforceNegativeFlag("NoQuery", LicenseFeature.DataQuery);

            EnforceNegativeFlag("NoGeoFence", LicenseFeature.Geofences);
            EnforceNegativeFlag("NoRouteTimeWin", LicenseFeature.RouteTimeWindows);
            EnforceNegativeFlag("NoRouteMatrix", LicenseFeature.RouteMatrices);
            EnforceNegativeFlag("NoTransactional", LicenseFeature.Transactional);
            EnforceNegativeFlag("NoRouteFitting", LicenseFeature.RouteFitting);
        }

        /// <summary>
        /// Grants the feature if the license constraint is set
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="feature"></param>
        private static void EnforceFlag(string constraint, LicenseFeature feature)
        {
            var result = GetValue(constraint);
            if (result == true)
            {
                CurrentFeatures |= feature;
            }
        }

        /// <summary>
        /// Removes the feature if the license constraint is set
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="feature"></param>
        private static void EnforceNegativeFlag(string constraint, LicenseFeature feature)
        {
            var result = GetValue(constraint);
            if (result == true)
            {
                CurrentFeatures &= ~(feature);
            }
        }

        /// <summary>
        /// Get Values
        /// </summary>
        public static bool? GetValue(string field)
        {
            // Only string values count; any other value, including null, gives null, which
            // ParseConstraintLicense treats as "leave unchanged".
            object del = CurrentLicense.Values[field];
            // Case and surrounding whitespace are ignored: " False " gives false, while any other
            // text, such as "yes" or "0", gives true.
            if (del is string)
                return ((string) del).ToLowerInvariant().Trim() != "false";
            return null;
        }

        private static bool ReadTrial()
        {
            return CurrentLicense.IsTrial;
        }

        private static bool ReadBeta()
        {
            return CurrentLicense.GetLimit(typeof (BetaLimit)) != null;
        }

        private static bool ReadSdk()
        {
            // Presence alone decides: unlike GetValue, a value of "false" here still marks the
            // license as SDK.
            return CurrentLicense.Values["SDK"] != null;
        }

        private static bool ReadTest()
        {
            // As with SDK, any value under "Test", including "false", marks a test license.
            return CurrentLicense.Values["Test"] != null;
        }

        private static TimeSpan GetTimeLimit()
        {
            // Used when TimeLimit is absent or fails TimeSpan.Parse; e.g. "3:30:00" gives three
            // and a half hours, while unparsable text is swallowed and yields two hours.
            var def = TimeSpan.FromHours(2);
            try
            {
                if (CurrentLicense.Values["TimeLimit"] != null)
                    return TimeSpan.Parse(CurrentLicense.Values["TimeLimit"]);
            }
            catch
            {
            }
            return def;
        }

        private static string GetBranding()
        {
            return CurrentLicense.Values["Branding"];
        }

        #endregion

        #region Version Checks

        private static void ValidateVersion(ExtendedLicense license)
        {
            string mismatch = FindVersionMismatch(license);
            if (mismatch != null)
                ShowLicenseError(mismatch);
        }

        /// <summary>
        /// Returns an error message if the license requires a newer version than this assembly,
        /// otherwise null.
        /// </summary>
        internal static string FindVersionMismatch(ExtendedLicense license)
        {
            // Trial licenses skip the MinVersion check entirely.
            if (license.IsTrial)
                return null;

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // Matched by position against the dot-separated MinVersion parts.
            int[] current = {version.Major, version.Minor, version.Build, version.Revision};
            string invalidMessage = "License is invalid.";
            string versionText = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            string unsupportedMessage =
                String.Format(
                    "The license you have selected does not support SyraLor {0}.If you do not have a valid license for this version please contact your sales representative, or register for a trial.",
                    versionText);

            string minVersion = license.Values["MinVersion"];
            if (minVersion != null)
            {
                string[] parts = minVersion.Split(".".ToCharArray());
                // More than four parts cannot be matched against the four assembly components, so
                // the license is rejected.
                if (parts.Length > 4)
                    return invalidMessage;

                for (int index = 0; index < parts.Length; index++)
                {
                    int required;
                    // A part that is not an integer, such as "5.x", rejects the whole license
                    // instead of being skipped.
                    if (!int.TryParse(parts[index], out required))
                        return invalidMessage;
                    if (current[index] > required)
                        break;
                    if (current[index] < required)
                        return unsupportedMessage;
                }
            }
            return null;
        }

        private static bool IsInternalLicense(ExtendedLicense license)
        {
            // The null test comes first, so StartsWith is never called on null; a license with no
            // organization counts as internal.
            return license.Organization == null
                   || license.Organization == "Zennetia"
                   || license.Organization.StartsWith("Dalradex Connect");
        }

        #endregion

        #region Route/Geocode Checks

        private static void Check(int c)
        {
            // Serialises the per-call checks in this order: test time window, usage cap, then
            // counter-based revalidation, which also performs first-time initialisation.
            lock (Singleton)
            {
                CheckRoutesCalculated();
                CheckElrora(c);
                CheckInterval(c);
            }
        }

        private static void CheckElrora(int c)
        {
            // Stores the weight of the current call, not a running total; the running total is
            // kept in Count.
            RoutesCalculated = c;

            if (RoutesCalculated > 1000000 && (IsTrialLicense || IsSdkLicense || IsTestLicense))
            {
                const string msg =
                    "{0} license usage limit reached. {0} licenses are designed to stop working after 1 million transactions so that it can not be used in production environments. To avoid this error please restart your application or the service that is making calls to SyraLor. You can also test with your RUNTIME license to avoid this error in the future.";

                // Trial is tested first, so a license that is both trial and SDK raises the trial
                // exception.
                if (IsTrialLicense && RoutesCalculated > 1000000)
                {
                    Check();
                    RaiseAndThrow(new TrialExpiredException(String.Format(msg, "Trial")));
                }

                if (IsSdkLicense && RoutesCalculated > 1000000)
                {
                    Check();
                    RaiseAndThrow(new SDKExpiredException(String.Format(msg, "SDK")));
                }

                if (IsTestLicense && RoutesCalculated > 1000000)
                {
                    Check();
                    RaiseAndThrow(new SDKExpiredException(String.Format(msg, "Test")));
                }
            }
        }

        private static void CheckRoutesCalculated()
        {
            if (test)
            {
                // Fails both after the window closes and when the clock reads earlier than its
                // start. Example: TimeLimit "2:45:00" expires 2h45m after initialisation, and the
                // message floors the span to 2 hours.
                if (DateTime.Now < EnforceDowngrade ||
                    DateTime.Now > EnforceDowngrade + EnforceDowngradeSpan)
                {
                    string msg =
                        String.Format(
                            "This test license has exceeded its {0} hour usage limit. Please restart your application or the service that is making calls to SyraLor. You can also test with your RUNTIME license to avoid this error in the future.",
                            (int) Math.Floor(EnforceDowngradeSpan.TotalHours));
                    RaiseAndThrow(new TestLicenseExpiredException(msg));
                }
            }
        }

        private static void CheckInterval(int c)
        {
            // Worked example: starting from zero, routing calls weigh 100, so the 501st call
            // leaves Count at 50100, over 50000, and triggers revalidation; mapping calls weigh 10
            // and trigger on the 5001st.
            Count += c;
            if (CurrentLicense == null || Count > 50000 ||
                DateTime.Now - LastCheck > TimeSpan.FromHours(6))
            {
                // A null license means initialisation has not yet succeeded; ParseLicense
                // initialises, then ValidateLicense below validates again, so the first guarded
                // call validates twice.
                if (CurrentLicense == null)
                {
                    ParseLicense();
                }

                ValidateLicense();

                if (CurrentLicense == null)
                    ShowLicenseError("Failed to get a license");

                Count = 0;
            }
        }

        private static void Check()
        {
        }

        #endregion

        #region Invoke

        /// <summary>
        /// Shows the license dialog when mapping is not licensed, then raises an
        /// invalid license exception with the given text.
        /// </summary>
        /// <param name="text"></param>
        internal static void ShowLicenseError(string text)
        {
            // The modal dialog appears only when mapping is not licensed; ShowDialog blocks until
            // it closes, and the exception is thrown either way, so this method never returns
            // normally.
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Mapping))
            {
                var dialog = new LicenseDialog(text, String.Empty, typeof (SyraLorLicense).Assembly);
                dialog.ShowDialog();
            }

            RaiseAndThrow(new InvalidLicenseException(text));
        }

        #endregion

        #region Unload

        private static void _Unload(object sender, EventArgs e)
        {
            Check();
        }

        #endregion

        #region internal validation methods

        // Validation Methods

        internal static void RequireAnyMappingLicense()
        {
            // Unlike the feature checks, this passes only for SDK, trial or test licenses,
            // whatever features are set.
            Check(1);
            if (!sdk && !trial && !test)
                ShowLicenseError("No valid mapping license found");
        }

        internal static void RequireMapRebranding()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Rebrand))
                ShowLicenseError("License forbids Map rebranding");
        }

        internal static void RequireTruckAttributes()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.TruckAttributes))
                ShowLicenseError("No License for truck attributes");
        }

        internal static void RequireNavigation()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Navigation))
                ShowLicenseError("No License for using Navigation");
        }

        internal static void RequireTraffic()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Traffic))
                ShowLicenseError("No License for using Traffic");
        }

        internal static void RequireGeocoding()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Geocoding))
                ShowLicenseError("No valid GeoCode license found");
        }

        internal static void RequireDataQuery()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.DataQuery))
                ShowLicenseError("No valid Query license found");
        }

        internal static void RequireRouting()
        {
            // Routing and the other route computations weigh 100 per call, mapping and
            // transactional checks 10, and the rest 1.
            Check(100);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Routing))
                ShowLicenseError("No valid Routing license found");
        }

        internal static void RequireRouteFitting()
        {
            Check(100);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.RouteFitting))
                ShowLicenseError("No valid Route Fitting license found");
        }

        internal static void RequireMapping()
        {
            Check(10);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Mapping))
                ShowLicenseError("No valid Mapping license found");
        }

        internal static void RequireTransactional()
        {
            Check(10);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Transactional))
                ShowLicenseError("No valid SyraLor Transactional license found");
        }

        internal static void RequireChameleon()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Chameleon))
                ShowLicenseError("No valid Chameleon license found");
        }

        /// <summary>
        /// Throws an invalid license exception if the license does not permit the usage
        /// of custom data
        /// </summary>
        public static void CheckCanUseAlchemy()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.CustomData))
                ShowLicenseError("No valid custom data license found");
        }

        internal static void RequireTurnPenalties()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.TurnPenalties))
                ShowLicenseError("Your license does not allow the use of Turn Penalties.");
        }

        internal static void RequireClustering()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Clustering))
                ShowLicenseError("No valid clustering license found");
        }

        internal static void RequireGeoStreamClient()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.GeoStreamClient))
                ShowLicenseError("No valid GeoStream client license found");
        }

        internal static void RequireGeoStreamServer()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.GeoStreamServer))
                ShowLicenseError("No valid GeoStream server license found");
        }

        internal static void RequireGeofences()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.Geofences))
                ShowLicenseError("Your license does not allow the use of GeoFences.");
        }

        internal static void RequireRouteTimeWindows()
        {
            Check(100);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.RouteTimeWindows))
                ShowLicenseError("Your license does not allow the use of time windows on stops.");
        }

        internal static void RequireRouteMatrices()
        {
            Check(100);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.RouteMatrices))
                ShowLicenseError("Your license does not allow the use of route matrices.");
        }

        internal static void RequireSatelliteImagery()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.SatelliteImagery))
                ShowLicenseError("Your license does not allow the use of satellite imagery.");
        }

        internal static void RequireTileLayers()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.TileLayers))
                ShowLicenseError("Your license does not allow the use of tile layers.");
        }

        internal static void RequireReachableAreas()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.ReachableAreas))
                ShowLicenseError("Your license does not allow the use of reachable areas.");
        }

        /// <summary>
        /// Throws an invalid license exception if the license does not permit the usage
        /// of NavFramework.
        /// </summary>
        public static void CheckCanUseZennetiaSyraLorNavFramework()
        {
            Check(1);
            if (!IsLicensed(CurrentFeatures, LicenseFeature.NavFramework))
                ShowLicenseError("Your SyraLor license does not allow the use of Dalradex Connect SyraLor NavFramework");
        }

        internal static void RequireAccessPaths()
        {
            Check(1);
            // Needs all 32 bits, which only All from a trial or "UberLicense" provides and any
            // later removal breaks, plus an internal organization.
            if (!IsLicensed(CurrentFeatures, LicenseFeature.All) || !isInternalOrganization)
                ShowLicenseError("Your SyraLor license does not allow the use of AccessPaths");
        }

        internal static void RequireCadastral()
        {
            // The IsCadastralAccess getter calls Check(1), so this path is weighed and revalidated
            // like the others.
            if (!IsCadastralAccess) // Valid Cadastral License
            {
                ShowLicenseError("Your SyraLor license does not allow the use of cadastral information.");
            }
        }

        private static bool IsCadastralAccess
        {
            get
            {
                // Reading this property runs the full Check, including revalidation and any
                // exceptions, before testing the Cadastral bit.
                Check(1);
                return IsLicensed(CurrentFeatures, LicenseFeature.Cadastral);
            }
        }

        #endregion

        #region properties

        #region is trial/beta/sdk/test

        /// <summary>
        /// See if we're licensed as a trial
        /// </summary>
        internal static bool IsTrialLicense
        {
            get { return trial; }
        }

        /// <summary>
        /// See if we're licensed as a beta
        /// </summary>
        internal static bool IsBetaLicense
        {
            get { return beta; }
        }

        /// <summary>
        /// See if we're licensed for sdk
        /// </summary>
        internal static bool IsSdkLicense
        {
            get { return sdk; }
        }

        /// <summary>
        /// See if we're licensed for test
        /// </summary>
        internal static bool IsTestLicense
        {
            get { return test; }
        }

        /// <summary>
        /// Time left until the trial ends
        /// </summary>
        internal static TimeSpan TrialTimeRemaining
        {
            // Negative once the trial end has passed; for non-trial licenses TrialEnds keeps
            // DateTime.MinValue, giving a large negative span.
            get { return TrialEnds - DateTime.UtcNow; }
        }

        #endregion

        #region license protocols

        /// <summary>
        /// Get Mapping Branding
        /// </summary>
        internal static string CopyrightNotice
        {
            // Returns Branding as prepared in ParseLicense; it is null until initialisation has
            // run.
            get { return Branding; }
        }

        #endregion

        #endregion
    }
}
