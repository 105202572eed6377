/*
 * Defines the abstract base for layers whose imagery comes from a remote URL: it holds the
 * settings that XML configuration fills in and turns them into values the layer can use.
 * Initialize runs after deserialization. It validates the settings, fills Baron placeholders into
 * the URLs and builds Url and LegendUrl. It then derives server and client expiry times and
 * cacheability, authenticates and tunes the connection pool for layers with an AuthUrl, and
 * finally hands off to the subclass's InitializeExtended. Each fetch result is passed to
 * RecordFetchOutcome, which keeps a sliding ErrorWindow of recent outcomes and switches the layer
 * into and out of a reduced timeout that EffectiveRequestTimeout reports. The window, the
 * reduced-timeout flag and the warning counter are shared state, updated under one lock.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using System.Net;
   using System.Web;
   using System.Xml;
   using System.Xml.Serialization;
   using GeoStream;
   using GeoStream.Authentication;
   using Internal;
   using NativeInterop;

   public abstract class ExternalLayer : IServerLayer
   {
      /// <summary>
      /// Floor for the derived reduced timeout, used only when RequestTimeoutSeconds is at least
      /// this large; see ReducedTimeoutSecs.
      /// </summary>
      private const int UnresponsiveReqTimeoutSecsDefault = 5;
      private const int UnresponsiveErrorThresholdDefault = 3;
      /// <summary>
      /// Default window length; RecordFetchOutcome also uses it as the spacing between repeated
      /// unresponsiveness warnings, whatever sample size is configured.
      /// </summary>
      private const int UnresponsiveErrorSampleSizeDefault = 20;

      /// <summary>
      /// Placeholders that Initialize replaces in the URL settings of Baron layers.
      /// </summary>
      private const string ProductCodeSubstring = "{ProductCode}";
      private const string AccessKeySubstring = "{AccessKey}";

      /// <summary>
      /// Only these values are accepted from CacheabilityString; Initialize rejects any other
      /// parsed value.
      /// </summary>
      private static readonly HttpCacheability[] AllowedCacheability =
         new[] { HttpCacheability.NoCache, HttpCacheability.Private, HttpCacheability.Public };

      private string urlString;
      /// <summary>
      /// Raw legend URL text as configured; Initialize turns it into LegendUrl when it is
      /// non-empty.
      /// </summary>
      [Serialize("m_LegendUrlString")]
      internal string LegendString;
      private string name;
      private string description;
      private int opacity;
      private string tag;
      private string username;
      private string password;
      private string renderMode;
      private Uri m_Url;
      private Uri m_LegendUrl;
      private string authUrl;
      private int expiryMinutes;
      private TimeSpan expiry;
      private string cacheabilityString;
      /// <summary>
      /// Used unchanged when CacheabilityString is empty.
      /// </summary>
      private HttpCacheability cacheability = HttpCacheability.Public;
      /// <summary>
      /// int.MinValue marks "not configured", which makes SetExpiryTimes copy the server Expiry
      /// into ClientExpiry.
      /// </summary>
      private int clientExpiryMinutes = int.MinValue;
      private TimeSpan clientExpiry;
      internal int requestTimeoutSeconds;
      /// <summary>
      /// Sliding record of recent fetch outcomes, only touched inside the lock in
      /// RecordFetchOutcome.
      /// </summary>
      private ErrorWindow m_UnresponsiveHistory = new ErrorWindow();
      private int unresponsiveRequestTimeoutSeconds;
      private int unresponsiveErrorThreshold;
      private double unresponsiveErrorProportionThreshold;
      private int unresponsiveErrorSampleSize;
      private string tilePortionAllowedErrorStrings;
      private string copyright;
      /// <summary>
      /// Null until HasLegend is assigned, which lets the getter fall back to deriving the answer.
      /// </summary>
      private Nullable<bool> hasLegend;
      private bool enableRetina;
      private string userAgent;
      private AuthType authType;
      private string productCode;
      private string secretKey;
      private string accessKey;
      private int timeStepUpdateMinutes;
      private string timeStepUrl;
      private int minutesInFuture;
      private bool allowFallback;
      private string legendDataUrl;
      private int maximumSubstituteZoom;
      private string substituteLayerNameForLowZooms;
      private ExternalLayer substituteLayerForLowZooms;

      /// <summary>
      /// Collect any XML attributes and elements the serializer cannot map to a member, so they are
      /// kept rather than dropped.
      /// </summary>
      [XmlAnyAttribute]
      public XmlAttribute[] XAttributes;
      [XmlAnyElement]
      public XmlElement[] XElements;

      /// <summary>
      /// Each concrete layer supplies its own type name, written as an XML attribute.
      /// </summary>
      [XmlAttribute]
      public abstract string Type { get; }

      /// <summary>
      /// Sets defaults before the XML serializer applies configured values; any of these can be
      /// overridden by configuration and is only validated later by Initialize.
      /// </summary>
      internal ExternalLayer()
      {
         ExpiryMinutes = 60;
         RequestTimeoutSeconds = 30;
         UnresponsiveErrorThreshold = UnresponsiveErrorThresholdDefault;
         UnresponsiveErrorProportionThreshold = 0.3;
         UnresponsiveErrorSampleSize = UnresponsiveErrorSampleSizeDefault;
         // Setting this to 0 makes ReducedTimeoutSecs derive the reduced timeout from
         // RequestTimeoutSeconds.
         UnresponsiveRequestTimeoutSeconds = 0; // 0 signifies "default behaviour"
         TilePortionAllowedErrorStrings = string.Empty;
         Copyright = string.Empty;
         Opacity = 50; // default to 50% opaque
         Description = string.Empty;
         Tag = string.Empty;
         EnableRetina = true;
         AuthType = AuthType.Default;
         AllowFallback = false;
         MaximumSubstituteZoom = 0; // default to no substitute
         SubstituteLayerForLowZooms = null;
      }

      #region Metadata

      [Serialize, XmlAttribute]
      public string Name
      {
         get
         {
            return name;
         }
         set
         {
            name = value;
         }
      }

      [XmlAttribute, Serialize]
      public string Description
      {
         get
         {
            return description;
         }
         set
         {
            description = value;
         }
      }

      [XmlAttribute]
      public int Opacity
      {
         get
         {
            return opacity;
         }
         set
         {
            opacity = value;
         }
      }

      [Serialize, XmlAttribute]
      public string Tag
      {
         get
         {
            return tag;
         }
         set
         {
            tag = value;
         }
      }

      [XmlAttribute]
      public string Username
      {
         get
         {
            return username;
         }
         set
         {
            username = value;
         }
      }

      [XmlAttribute]
      public string Password
      {
         get
         {
            return password;
         }
         set
         {
            password = value;
         }
      }


      #endregion

      #region Settings

      [Serialize, XmlAttribute]
      public string RenderMode
      {
         get
         {
            return renderMode;
         }
         set
         {
            renderMode = value;
         }
      }

      /// <summary>
      /// Null until Initialize builds it from urlString; it is not serialized itself, UrlString
      /// carries it.
      /// </summary>
      [XmlIgnore]
      public Uri Url
      {
         get
         {
            return m_Url;
         }
         set
         {
            m_Url = value;
         }
      }

      [XmlIgnore]
      public Uri LegendUrl
      {
         get
         {
            return m_LegendUrl;
         }
         set
         {
            m_LegendUrl = value;
         }
      }

      /// <summary>
      /// Before Initialize this returns the configured text; afterwards it returns Url.ToString(),
      /// which includes Baron placeholder substitution and Uri's formatting. The setter only writes
      /// the raw text, so setting it after Initialize does not change Url.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      [Browsable(false)]
      [XmlAttribute("Url")]
      public string UrlString
      {
         get
         {
            if (Url != null)
            {
               return Url.ToString();
            }

            return urlString;
         }
         set
         {
            urlString = value;
         }
      }

      [XmlAttribute]
      public string AuthUrl
      {
         get
         {
            return authUrl;
         }
         set
         {
            authUrl = value;
         }
      }

      /// <summary>
      /// The setter stores into LegendString, while the getter reads LegendUrl, which only
      /// Initialize sets, so the value read back is null until Initialize has run with a non-empty
      /// legend string.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      [Browsable(false)]
      [XmlAttribute("LegendUrl")]
      public string LegendUrlString
      {
         get
         {
            if (LegendUrl != null)
            {
               return LegendUrl.ToString();
            }

            return null;
         }
         set
         {
            LegendString = value;
         }
      }

      [XmlAttribute, Serialize]
      public int ExpiryMinutes
      {
         get
         {
            return expiryMinutes;
         }
         set
         {
            expiryMinutes = value;
         }
      }

      /// <summary>
      /// Server-side lifetime derived from ExpiryMinutes by SetExpiryTimes; not serialized.
      /// </summary>
      internal TimeSpan Expiry
      {
         get
         {
            return expiry;
         }
         set
         {
            expiry = value;
         }
      }

      [XmlAttribute("Cacheability")]
      public string CacheabilityString
      {
         get
         {
            return cacheabilityString;
         }
         set
         {
            cacheabilityString = value;
         }
      }

      /// <summary>
      /// Parsed from CacheabilityString by Initialize; stays Public when no string is configured.
      /// </summary>
      internal HttpCacheability Cacheability
      {
         get
         {
            return cacheability;
         }
         set
         {
            cacheability = value;
         }
      }

      [XmlAttribute]
      public int ClientExpiryMinutes
      {
         get
         {
            return clientExpiryMinutes;
         }
         set
         {
            clientExpiryMinutes = value;
         }
      }

      /// <summary>
      /// Derived from ClientExpiryMinutes by SetExpiryTimes.
      /// </summary>
      internal TimeSpan ClientExpiry
      {
         get
         {
            return clientExpiry;
         }
         set
         {
            clientExpiry = value;
         }
      }

      [XmlAttribute, Serialize]
      public int RequestTimeoutSeconds
      {
         get
         {
            return requestTimeoutSeconds;
         }
         set
         {
            requestTimeoutSeconds = value;
         }
      }

      /// <summary>
      /// Seconds to use while the layer is marked unresponsive; 0 or less makes ReducedTimeoutSecs
      /// derive the value instead.
      /// </summary>
      [XmlAttribute, Serialize]
      public int UnresponsiveRequestTimeoutSeconds
      {
         get
         {
            return unresponsiveRequestTimeoutSeconds;
         }
         set
         {
            unresponsiveRequestTimeoutSeconds = value;
         }
      }

      /// <summary>
      /// Number of consecutive failures that triggers the reduced timeout; 0 or less disables this
      /// trigger.
      /// </summary>
      [XmlAttribute, Serialize]
      public int UnresponsiveErrorThreshold
      {
         get
         {
            return unresponsiveErrorThreshold;
         }
         set
         {
            unresponsiveErrorThreshold = value;
         }
      }
      
      /// <summary>
      /// Failure fraction of the recent window that triggers the reduced timeout; 0 or less
      /// disables this trigger.
      /// </summary>
      [XmlAttribute, Serialize]
      public double UnresponsiveErrorProportionThreshold
      {
         get
         {
            return unresponsiveErrorProportionThreshold;
         }
         set
         {
            unresponsiveErrorProportionThreshold = value;
         }
      }

      /// <summary>
      /// Length of the outcome window; a change resizes the window on the next recorded fetch, and
      /// 0 or less disables the proportion trigger.
      /// </summary>
      [XmlAttribute, Serialize]
      public int UnresponsiveErrorSampleSize
      {
         get
         {
            return unresponsiveErrorSampleSize;
         }
         set
         {
            unresponsiveErrorSampleSize = value;
         }
      }

      [XmlAttribute]
      public bool AllowFallback
      {
         get
         {
            return allowFallback;
         }
         set
         {
            allowFallback = value;
         }
      }

      [XmlAttribute]
      public int MaximumSubstituteZoom
      {
         get
         {
            return maximumSubstituteZoom;
         }
         set
         {
            maximumSubstituteZoom = value;
         }
      }

      [XmlAttribute]
      public string SubstituteLayerNameForLowZooms
      {
         get
         {
            return substituteLayerNameForLowZooms;
         }
         set
         {
            substituteLayerNameForLowZooms = value;
         }
      }

      internal ExternalLayer SubstituteLayerForLowZooms
      {
         get
         {
            return substituteLayerForLowZooms;
         }
         set
         {
            substituteLayerForLowZooms = value;
         }
      }

      /// <summary>
      /// Records one fetch result and decides whether the layer uses the reduced timeout. With the
      /// defaults (3 consecutive, 0.3, window 20), three failures in a row or six failures among
      /// the last 20 fetches switch it on. A success switches it off only if the failure proportion
      /// is also below its threshold; otherwise the layer stays reduced.
      /// </summary>
      internal void RecordFetchOutcome(bool success)
      {
         lock (m_lock)
         {
            // The window is resized to the current sample size before the result is added, so
            // configuration changes take effect here.
            m_UnresponsiveHistory.RecordResult(success, UnresponsiveErrorSampleSize);

            // With a sample size of 0 or less the window is empty and the proportion would be 0/0,
            // so this guard skips computing it.
            bool evalProportion = UnresponsiveErrorSampleSize > 0 && UnresponsiveErrorProportionThreshold > 0;
            bool useProportionTimeout = evalProportion
               && m_UnresponsiveHistory.GetFailureProportion() >= UnresponsiveErrorProportionThreshold;
            // A success resets the consecutive count to 0, so hasErrors can only be true on a
            // failed fetch.
            bool hasErrors = UnresponsiveErrorThreshold > 0
               && m_UnresponsiveHistory.GetConsecutiveFailures() >= UnresponsiveErrorThreshold;

            if (success && m_ReducedTimeoutForUnresponsiveness && !useProportionTimeout)
            {
               // one success is all we need to show the server is responsive again
               m_ReducedTimeoutForUnresponsiveness = false;
               // Clearing the counter makes the next unresponsive episode warn on its first call.
               m_CountSinceLastUnresponsiveMessage = 0;
               GeoStreamSettings.WMSLogger.Info("The {0} layer has had a successful fetch and is using a normal timeout again.", Name);
            }
            else if (hasErrors || useProportionTimeout)
            {
               // This causes it to output a warning the first time it changes timeouts,
               // and only one warning every 20 requests after that
               m_ReducedTimeoutForUnresponsiveness = true;

               // A counter of 0 gives a warning on entering the reduced state, then one every 20
               // calls; when both triggers hold, the consecutive-failure message is the one
               // logged.
               if (hasErrors && m_CountSinceLastUnresponsiveMessage % UnresponsiveErrorSampleSizeDefault == 0)
               {
                  var errCount = m_UnresponsiveHistory.GetConsecutiveFailures();

                  GeoStreamSettings.WMSLogger.Warn("The {0} layer has had {1} consecutive fetch failures and is using a reduced timeout."
                     , Name, errCount);
               }
               else if (useProportionTimeout && m_CountSinceLastUnresponsiveMessage % UnresponsiveErrorSampleSizeDefault == 0)
               {
                  // Scaled to a percentage for the message, e.g. 0.35 becomes 35.
                  var errProportion = m_UnresponsiveHistory.GetFailureProportion() * 100.0;

                  GeoStreamSettings.WMSLogger.Warn("The {0} layer has had {1}% of recent fetches fail and is using a reduced timeout."
                     , Name, errProportion);
               }

               // Also incremented on successes that leave the layer reduced because the failure
               // proportion is still too high.
               m_CountSinceLastUnresponsiveMessage++;
            }
         }
      }

      /// <summary>
      /// Set and cleared only by RecordFetchOutcome; read by EffectiveRequestTimeout.
      /// </summary>
      private bool m_ReducedTimeoutForUnresponsiveness;
      private int m_CountSinceLastUnresponsiveMessage;
      private object m_lock = new object();

      /// <summary>
      /// Timeout a fetch should use now: ReducedTimeoutSecs while the layer is flagged
      /// unresponsive, otherwise RequestTimeoutSeconds.
      /// </summary>
      internal TimeSpan EffectiveRequestTimeout
      {
         get
         {
            if (m_ReducedTimeoutForUnresponsiveness)
               return TimeSpan.FromSeconds(ReducedTimeoutSecs);

            return TimeSpan.FromSeconds(RequestTimeoutSeconds);
         }
      }

      /// <summary>
      /// An explicit UnresponsiveRequestTimeoutSeconds wins. Otherwise it is a third of the normal
      /// timeout (integer division), but not below 5 seconds unless the normal timeout is itself
      /// shorter. E.g. 30 gives max(10, 5) = 10; 12 gives max(4, 5) = 5; 3 gives max(1, 3) = 3.
      /// </summary>
      private int ReducedTimeoutSecs
      {
         get
         {
            if (UnresponsiveRequestTimeoutSeconds > 0)
               return UnresponsiveRequestTimeoutSeconds;

            var minimumTimeout = Math.Min(UnresponsiveReqTimeoutSecsDefault, RequestTimeoutSeconds);

            return Math.Max(RequestTimeoutSeconds / 3, minimumTimeout);
         }
      }

      [XmlAttribute]
      public string TilePortionAllowedErrorStrings
      {
         get
         {
            return tilePortionAllowedErrorStrings;
         }
         set
         {
            tilePortionAllowedErrorStrings = value;
         }
      }

      /// <summary>
      /// Splits on commas without trimming or dropping empty entries: "a, b" yields "a" and " b",
      /// and the empty default yields a single empty entry.
      /// </summary>
      public string[] TilePortionAllowedErrorStringList
      {
         get
         {
            return TilePortionAllowedErrorStrings.Split(',');
         }
      }

      [XmlAttribute, Serialize]
      public string Copyright
      {
         get
         {
            return copyright;
         }
         set
         {
            copyright = value;
         }
      }

      /// <summary>
      /// An explicitly set value wins; otherwise a legend exists when legend URL text is
      /// configured, or, for Baron layers, when LegendDataUrl is set.
      /// </summary>
      [Serialize]
      public bool HasLegend
      {
         get
         {
            return hasLegend != null ? hasLegend.Value : (!string.IsNullOrEmpty(LegendString) || (AuthType == AuthType.Baron && !string.IsNullOrEmpty(LegendDataUrl)));
         }
         set
         {
            hasLegend = value;
         }
      }
      [Serialize, XmlAttribute]
      public bool EnableRetina
      {
         get
         {
            return enableRetina;
         }
         set
         {
            enableRetina = value;
         }
      }

      [XmlAttribute]
      public string UserAgent
      {
         get
         {
            return userAgent;
         }
         set
         {
            userAgent = value;
         }
      }
      #endregion

      /// <summary>
      /// Per-task connection count that Initialize multiplies by the wait-intensive worker limit to
      /// size the service point's connection limit; subclasses can override it.
      /// </summary>
      internal virtual int MaxConnectionsPerTask
      {
         get
         {
            return 1;
         }
      }


      #region Baron

      [XmlAttribute]
      public AuthType AuthType
      {
         get
         {
            return authType;
         }
         set
         {
            authType = value;
         }
      }

      [XmlAttribute]
      [Serialize]
      public string ProductCode
      {
         get
         {
            return productCode;
         }
         set
         {
            productCode = value;
         }
      }
      [XmlAttribute]
      public string SecretKey
      {
         get
         {
            return secretKey;
         }
         set
         {
            secretKey = value;
         }
      }

      [XmlAttribute]
      public string AccessKey
      {
         get
         {
            return accessKey;
         }
         set
         {
            accessKey = value;
         }
      }      
      
      [XmlAttribute]
      public int TimeStepUpdateMinutes
      {
         get
         {
            return timeStepUpdateMinutes;
         }
         set
         {
            timeStepUpdateMinutes = value;
         }
      }

      [XmlAttribute]
      public string TimeStepUrl
      {
         get
         {
            return timeStepUrl;
         }
         set
         {
            timeStepUrl = value;
         }
      }

      [XmlAttribute]
      public int MinutesInFuture
      {
         get
         {
            return minutesInFuture;
         }
         set
         {
            minutesInFuture = value;
         }
      }

      [XmlAttribute]
      public string LegendDataUrl
      {
         get
         {
            return legendDataUrl;
         }
         set
         {
            legendDataUrl = value;
         }
      }

      #endregion

      /// <summary>
      /// Validates the deserialized settings and derives Url and the other runtime values, which
      /// stay unset until it runs; invalid configuration throws ArgumentException. Subclass setup
      /// in InitializeExtended runs last, after all base values are in place.
      /// </summary>
      public virtual void Initialize()
      {
         // Baron layers need all five settings checked here, and their placeholders are
         // substituted before Url is built from urlString below.
         if (AuthType == AuthType.Baron)
         {
            if (string.IsNullOrEmpty(ProductCode))
            {
               throw new System.ArgumentException("ProductCode must be set on Baron layers");
            }
            if (string.IsNullOrEmpty(SecretKey))
            {
               throw new System.ArgumentException("SecretKey must be set on Baron layers");
            }
            if (string.IsNullOrEmpty(AccessKey))
            {
               throw new System.ArgumentException("AccessKey must be set on Baron layers");
            }
            if (string.IsNullOrEmpty(TimeStepUrl))
            {
               throw new System.ArgumentException("TimeStepUrl must be set on Baron layers");
            }
            if (TimeStepUpdateMinutes <= 0)
            {
               throw new System.ArgumentException("TimeStepUpdatePeriod must be set to a positive value on Baron layers");
            }

            // A URL containing {ProductCode} and {AccessKey} gets both values; SecretKey is
            // checked above but not put into any URL here.
            urlString = urlString.Replace(ProductCodeSubstring, ProductCode).Replace(AccessKeySubstring, AccessKey);
            TimeStepUrl = TimeStepUrl.Replace(ProductCodeSubstring, ProductCode).Replace(AccessKeySubstring, AccessKey);

            // The legend data URL only takes the product code.
            if (!string.IsNullOrEmpty(LegendDataUrl))
            {
               LegendDataUrl = LegendDataUrl.Replace(ProductCodeSubstring, ProductCode);
            }
         }


         // Throws if urlString is not an absolute URI, and this happens before the name check
         // below.
         Url = new Uri(urlString);

         if (string.IsNullOrEmpty(Name))
         {
            throw new ArgumentException("Layer name missing");
         }

         // An empty mode defaults to overlay; otherwise only overlay or underlay, in any letter
         // case, is accepted and kept as written.
         if (string.IsNullOrEmpty(RenderMode))
         {
            RenderMode = "overlay";
         }
         else if (!"overlay".Equals(RenderMode, StringComparison.InvariantCultureIgnoreCase)
            && !"underlay".Equals(RenderMode, StringComparison.InvariantCultureIgnoreCase))
         {
            throw new ArgumentException("Invalid RenderMode " + RenderMode);
         }

         if (!string.IsNullOrEmpty(LegendString))
         {
            LegendUrl = new Uri(LegendString);
         }

         if (Opacity < 0 || Opacity > 100)
         {
            throw new ArgumentException("Layer: " + Name + " Opacity must be between 0 and 100");
         }

         // Depends only on the minute settings, which are final by now.
         SetExpiryTimes();

         // Authentication failures are logged rather than thrown, so the layer still initializes;
         // the connection tuning below applies only to layers with an AuthUrl.
         if (!string.IsNullOrEmpty(AuthUrl))
         {
            try
            {
               // Making sure we have an up-to-date authorization key
               ImageryAuthentication.Authenticate(Name, AuthUrl);
            }
            catch (UnauthorizedException)
            {
               GeoStreamSettings.WMSLogger.Error("Imagery layer {0} failure. Unable to authenticate with ImageryCache at url: {1}", Name, AuthUrl);
            }
            catch (Exception ex)
            {
               GeoStreamSettings.WMSLogger.Error("Imagery layer {0} failure when authenticating, exception message: {1}", Name, ex.Message);
            }

            // UrlString now returns Url.ToString(), so this looks up the service point for the
            // substituted URL.
            var sp = ServicePointManager.FindServicePoint(new Uri(UrlString));
            // Stops the framework from sending Expect: 100-continue and waiting for the interim
            // response on requests with a body.
            sp.Expect100Continue = false;
            sp.ConnectionLimit = MaxConnectionsPerTask * WorkerPool.GetActiveTaskLimit(WorkerPoolType.WaitIntensive);
         }

         if (!string.IsNullOrEmpty(CacheabilityString))
         {
            HttpCacheability outValue;
            // Parsing ignores case; Enum.TryParse also accepts numeric text, so the Contains check
            // is what limits the result to the three allowed values.
            if (!Enum.TryParse(CacheabilityString, true, out outValue) || !AllowedCacheability.Contains(outValue))
            {
               throw new ArgumentException(
                  string.Format(@"{0} is an invalid value for Cacheability. Must be one of {1}",
                                CacheabilityString, string.Join(",", AllowedCacheability)));
            }

            Cacheability = outValue;
         }

         InitializeExtended();
      }

      protected abstract void InitializeExtended();

      /// <summary>
      /// Positive minutes become that many minutes, 0 gives TimeSpan.MaxValue and negative gives
      /// TimeSpan.Zero. ClientExpiryMinutes follows the same rules, except the unset marker
      /// int.MinValue copies Expiry, so with the defaults the client also gets 60 minutes.
      /// </summary>
      private void SetExpiryTimes()
      {
         if (ExpiryMinutes > 0)
         {
            Expiry = TimeSpan.FromMinutes(ExpiryMinutes);
         }
         else if (ExpiryMinutes == 0)
         {
            Expiry = TimeSpan.MaxValue;
         }
         else
         {
            Expiry = TimeSpan.Zero;
         }

         if (ClientExpiryMinutes > 0)
         {
            ClientExpiry = TimeSpan.FromMinutes(ClientExpiryMinutes);
         }
         else if (ClientExpiryMinutes == 0)
         {
            ClientExpiry = TimeSpan.MaxValue;
         }
         else if (ClientExpiryMinutes == int.MinValue)
         {
            ClientExpiry = Expiry;
         }
         else
         {
            ClientExpiry = TimeSpan.Zero;
         }

      }

      /// <summary>
      /// Fixed-length sliding window of fetch outcomes with running success and failure counts,
      /// plus a consecutive-failure count that is not bounded by the window.
      /// </summary>
      internal class ErrorWindow
      {
         private int m_SuccessCount;
         private int m_FailureCount;
         private int m_ConsecutiveFailureCount;
         private Queue<bool> m_History = new Queue<bool>();

         /// <summary>
         /// Keeps the window at exactly sampleSize entries: after any resize, adding one result and
         /// dropping the oldest leaves the length unchanged. E.g. on a first call with 20, the
         /// empty window is padded with 20 successes, a failure is added and one padding success
         /// dropped, leaving 1 failure in 20 (0.05). With 0 or less, the new result is added and
         /// removed again, so only the consecutive count changes.
         /// </summary>
         public void RecordResult(bool success, int sampleSize)
         {
            if (m_History.Count != sampleSize)
            {
               Resize(sampleSize);
            }

            Add(success);
            RemoveOldest();
         }

         private void Add(bool success)
         {
            m_History.Enqueue(success);

            if (success)
            {
               m_SuccessCount++;
               m_ConsecutiveFailureCount = 0;
            }
            else
            {
               m_FailureCount++;
               m_ConsecutiveFailureCount++;
            }
         }

         /// <summary>
         /// Only adjusts the windowed counts; m_ConsecutiveFailureCount is left alone, so a run of
         /// failures can be longer than the window.
         /// </summary>
         private void RemoveOldest()
         {
            bool wasSuccess = m_History.Dequeue();

            if (wasSuccess)
            {
               m_SuccessCount--;
            }
            else
            {
               m_FailureCount--;
            }
         }

         /// <summary>
         /// Growing pads with successes so a larger window does not raise the failure proportion;
         /// shrinking drops the oldest entries first, and a negative size empties the window.
         /// </summary>
         private void Resize(int sampleSize)
         {
            while (m_History.Count < sampleSize)
            {
               m_History.Enqueue(true);
               m_SuccessCount++;
            }

            while (m_History.Count > Math.Max(sampleSize, 0))
            {
               RemoveOldest();
            }
         }

         /// <summary>
         /// Fraction of failures in the window; an empty window gives 0/0, which is NaN, and
         /// RecordFetchOutcome avoids calling this when the sample size is 0 or less.
         /// </summary>
         internal double GetFailureProportion()
         {
            return (double)m_FailureCount / (m_SuccessCount + m_FailureCount);
         }

         internal int GetConsecutiveFailures()
         {
            return m_ConsecutiveFailureCount;
         }
      }
   }
}
