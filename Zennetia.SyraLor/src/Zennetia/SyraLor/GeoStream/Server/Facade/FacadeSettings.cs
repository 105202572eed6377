/*
 * Loads an XML facade configuration into static state: a service name, a named-link distance
 * threshold and a list of issuer URLs. It then asynchronously fetches each issuer's OpenID
 * discovery document and the JWK set that document points to, caching the keys by key id.
 * TryLoadSettings is the entry point: it parses under the lock and then starts the requests. Each
 * HTTP call carries a RequestState through its begin/end callbacks, a timeout wait and a retry
 * timer with exponential back-off. A pending counter tracks issuers still in flight, and readers
 * query the cache and issuer list under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Nii.JSON;

namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
  public class FacadeSettings
  {
    /// <summary>
    /// JSON property read from each key in the JWK set's "keys" array; keys without a non-empty
    /// value for it are not cached.
    /// </summary>
    public const string KeyIdProperty = "kid";
    private const string FacadeSettingsKey = "Facade";
    private const string ServiceKey = "Service";
    private const string NamedLinkDistanceThresholdKey = @"NamedLinkDistanceThreshold";
    private const string IssuersKey = "Issuers";
    private const string IssuerKey = "Issuer";
    private const string UrlKey = @"Url";
    private const string NameKey = @"Name";
    private const string ValueKey = @"Value";
    private const string WellKnownOpenIdConfigurationEndpointSuffix = ".well-known/openid-configuration";
    private const string JwksUriKey = @"jwks_uri";
    private const string KeysKey = @"keys";
    private const int JwkRequestAttempts = 2;

    /// <summary>
    /// Stays null if the Service element has no non-empty Name attribute.
    /// </summary>
    public static string ServiceName { get; private set; }

    /// <summary>
    /// Stays 0 unless the config supplies a Value attribute that parses as an integer.
    /// </summary>
    internal static int NamedLinkDistanceThresholdMetres
    {
      get { return namedLinkDistanceThresholdMetres; }
      set { namedLinkDistanceThresholdMetres = value; }
    }

    /// <summary>
    /// Guards the key cache, the issuer list and the pending/done flags; callbacks on thread-pool
    /// threads take it too.
    /// </summary>
    private static readonly object SyncLockObject = new object();
    private static readonly Dictionary<string, Zennetia.SyraLor.Serialization.JSONObject> JwkIdsToJwkDictionary = new Dictionary<string, Zennetia.SyraLor.Serialization.JSONObject>();
    private static readonly List<string> Issuers = new List<string>();
    /// <summary>
    /// Set to the issuer count when requests start and decremented once per issuer that finishes or
    /// is abandoned.
    /// </summary>
    private static int pendingRequests;
    /// <summary>
    /// False until RequestJwksFromIssuers runs, so RequestsPending reports true before any request
    /// has been started.
    /// </summary>
    private static bool doneRequests;
    private static int namedLinkDistanceThresholdMetres;

    /// <summary>
    /// Timeout applies to each single attempt; the back-off starts at the minimum and doubles per
    /// retry up to the maximum.
    /// </summary>
    private static readonly TimeSpan CertificateRequestTimeout = TimeSpan.FromSeconds(30.0);
    private static readonly TimeSpan CertificateRequestMinBackOff = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan CertificateRequestMaxBackOff = TimeSpan.FromSeconds(30.0);

    /// <summary>
    /// Fills the static fields from the file and appends to Issuers, so a second load adds to the
    /// list instead of replacing it.
    /// </summary>
    private static void ParseSettings(string settingsPath)
    {
      // A missing file is not an error: nothing is parsed, Issuers stays empty and IsIssuerValid
      // rejects every issuer.
      if (!File.Exists(settingsPath))
      {
        GeoStreamSettings.GeoStreamLog.Info("{0} file not found at {1}. No requests will pass authorization.", "facade.config", settingsPath);
        return;
      }
      var configFile = new XmlDocument();
      configFile.Load(settingsPath);
      var rootNode = configFile.SelectSingleNode(FacadeSettingsKey);
      if (rootNode == null)
      {
        throw new ConfigurationException(string.Format("Facade config file missing root element: {0}", FacadeSettingsKey));
      }
      var serviceNode = rootNode.SelectSingleNode(ServiceKey);
      if (serviceNode != null)
      {
        string name;
        // The element is required, but a missing or empty Name attribute is tolerated and leaves
        // ServiceName unchanged.
        if (TryGetXmlNodeAttributeValue(serviceNode, NameKey, out name))
        {
          ServiceName = name;
        }
      }
      else
      {
        throw new ConfigurationException(string.Format("Facade config file missing service name element: {0}", ServiceKey));
      }
      var namedLinkDistanceThresholdNode = rootNode.SelectSingleNode(NamedLinkDistanceThresholdKey);
      if (namedLinkDistanceThresholdNode != null)
      {
        string valueStr;
        int value;
        // A missing or non-integer Value is silently ignored; only a missing element throws.
        if (TryGetXmlNodeAttributeValue(namedLinkDistanceThresholdNode, ValueKey, out valueStr) && Int32.TryParse(valueStr, out value))
        {
          NamedLinkDistanceThresholdMetres = value;
        }
      }
      else
      {
        throw new ConfigurationException(string.Format("Facade config file missing named link distance threshold element: {0}", NamedLinkDistanceThresholdKey));
      }
      var issuersNode = rootNode.SelectSingleNode(IssuersKey);
      // Issuers are optional; Issuer elements without a non-empty Url attribute are skipped.
      var issuerNodes = issuersNode != null ? issuersNode.SelectNodes(IssuerKey) : null;
      if (issuerNodes != null)
      {
        foreach (XmlNode issuerNode in issuerNodes)
        {
          string uri;
          if (TryGetXmlNodeAttributeValue(issuerNode, UrlKey, out uri))
          {
            Issuers.Add(uri);
          }
        }
      }
    }

    private static bool TryGetXmlNodeAttributeValue(XmlNode xmlNode, string attributeName, out string attributeValue)
    {
      attributeValue = string.Empty;
      var attributes = xmlNode.Attributes;
      if (attributes == null)
      {
        return false;
      }
      var attributeNode = attributes.GetNamedItem(attributeName);
      if (attributeNode == null)
      {
        return false;
      }
      attributeValue = attributeNode.InnerText;
      // Reports false for an empty attribute as well as a missing one, so callers treat both
      // alike.
      return !String.IsNullOrEmpty(attributeValue);
    }

    private static void RequestJwksFromIssuers()
    {
      lock (SyncLockObject)
      {
        // Marked done at the start, so from here on RequestsPending depends only on the counter;
        // with zero issuers it is false at once.
        doneRequests = true;
        pendingRequests = Issuers.Count;
        foreach (var issuer in Issuers)
        {
          // For an issuer "abc" this gives "abc/.well-known/openid-configuration".
          string discoveryUri = String.Format("{0}/{1}", issuer, WellKnownOpenIdConfigurationEndpointSuffix);
          WebRequest discoveryRequest;
          try
          {
            // Only checks that the URI can be used; RequestJwtInformation builds a fresh request
            // from Url on every attempt.
            discoveryRequest = WebRequest.Create(discoveryUri);
          }
          catch (Exception exception)
          {
            GeoStreamSettings.GeoStreamLog.LogException(exception, "Failed to create a request for {0}.", discoveryUri);
            // The lock is re-entrant, so this call can take it again on the same thread.
            DecrementPendingRequests();
            continue;
          }
          var state = new RequestState
          {
            Request = discoveryRequest,
            Url = discoveryUri,
            BackOff = CertificateRequestMinBackOff,
            OnSuccess = openIdConfiguration =>
            {
              if (!openIdConfiguration.has(JwksUriKey))
              {
                return;
              }
              string jwksUri = openIdConfiguration.get<string>(JwksUriKey);
              RequestJwkInformationFromIssuer(jwksUri);
            }
          };
          RequestJwtInformation(state);
        }
      }
    }

    /// <summary>
    /// Takes object so it can also serve as the retry Timer's callback.
    /// </summary>
    private static void RequestJwtInformation(object stateObject)
    {
      var state = stateObject as RequestState;
      if (state != null)
      {
        try
        {
          // Disposes the timer that fired this retry, because the Timer is created with a
          // repeating period.
          if (state.retryTimer != null)
          {
            state.retryTimer.Dispose();
          }
          var request = WebRequest.Create(state.Url);
          state.Request = request;
          var asyncResult = request.BeginGetResponse(HandleResponse, state);
          // Waits once, for up to 30 seconds, on the pending response; on timeout it aborts the
          // request, which ends HandleResponse with a WebException and so leads to a retry.
          state.timeoutRegistration = ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle,
            new WaitOrTimerCallback((requestStateObject, wasTimeOut) =>
            {
              try
              {
                var discoveryRequestState = requestStateObject as RequestState;
                if (discoveryRequestState != null)
                {
                  if (wasTimeOut)
                  {
                    discoveryRequestState.Request.Abort();
                    GeoStreamSettings.GeoStreamLog.Warn("Request to {0} timed out.", discoveryRequestState.Url);
                  }
                  if (discoveryRequestState.timeoutRegistration != null)
                  {
                    discoveryRequestState.timeoutRegistration.Unregister(asyncResult.AsyncWaitHandle);
                  }
                }
              }
              catch(Exception exception)
              {
                GeoStreamSettings.GeoStreamLog.LogException(exception, "An unexpected exception occurred when aborting a JWT request.");
                DecrementPendingRequests();
              }
            }), state, CertificateRequestTimeout, true);
        }
        catch (Exception exception)
        {
          GeoStreamSettings.GeoStreamLog.LogException(exception, "An unexpected exception occured when requesting the JWT Issuers. Retrying in {0} ms", state.BackOff.TotalMilliseconds);
          SetTimerToRetryRequest(state);
        }
      }
    }

    /// <summary>
    /// Schedules the retry with the current back-off, then doubles it for the next failure.
    /// </summary>
    private static void SetTimerToRetryRequest(RequestState state)
    {
      state.retryTimer = new Timer(RequestJwtInformation, state, state.BackOff, state.BackOff);
      state.BackOff = GetNewBackOffTime(state.BackOff);
    }

    /// <summary>
    /// Doubles the delay but caps it at 30 s: 1, 2, 4, 8, 16, then 30 s for every later retry.
    /// </summary>
    private static TimeSpan GetNewBackOffTime(TimeSpan oldBackOffTime)
    {
      return TimeSpan.FromTicks(Math.Min(oldBackOffTime.Ticks * 2, CertificateRequestMaxBackOff.Ticks));
    }

    /// <summary>
    /// Completion callback for every request; reads the body as JSON and passes it to the state's
    /// OnSuccess.
    /// </summary>
    private static void HandleResponse(IAsyncResult iAsyncResult)
    {
      var state = iAsyncResult.AsyncState as RequestState;
      if (state != null)
      {
        try
        {
          var response = state.Request.EndGetResponse(iAsyncResult);
          var stream = response.GetResponseStream();
          if (stream != null)
          {
            using (var streamReader = new StreamReader(stream))
            {
              string result = streamReader.ReadToEnd();
              var jsonResult = new JSONObject(result);
              // Exceptions thrown here, including JSON parse errors and those raised inside
              // OnSuccess, fall into the general catch and are retried.
              state.OnSuccess(jsonResult);
            }
          }
          else
          {
            DecrementPendingRequests();
          }
        }
        catch(WebException webException)
        {
          var httpWebResponse = webException.Response as HttpWebResponse;
          if (httpWebResponse != null)
          {
            // 400 and 404 are treated as permanent: the issuer is counted as finished and no retry
            // is scheduled.
            if (httpWebResponse.StatusCode == HttpStatusCode.BadRequest || httpWebResponse.StatusCode == HttpStatusCode.NotFound)
            {
              GeoStreamSettings.GeoStreamLog.LogException(webException, "Failed to retrieve response from {0}. Server responded with {1}. No use retrying.", state.Url, httpWebResponse.StatusCode);
              DecrementPendingRequests();
              return;
            }
          }
          // Equality holds once the back-off has been capped, which switches the log from a
          // warning to a logged exception.
          if (state.BackOff == CertificateRequestMaxBackOff)
          {
            GeoStreamSettings.GeoStreamLog.LogException(webException, "Failed to retrieve response from {0}. Max back off time reached. Retrying in {1} ms.", state.Url, CertificateRequestMaxBackOff.TotalMilliseconds);
          }
          else
          {
            GeoStreamSettings.GeoStreamLog.Warn("Failed to retrieve response from {0} with exception: {1}. Retrying in {2} ms.", state.Url, webException.Message, state.BackOff.TotalMilliseconds);
          }
          // Every other web failure, timeouts and aborts included, is retried with no attempt
          // limit.
          SetTimerToRetryRequest(state);
        }
        catch(Exception exception)
        {
          GeoStreamSettings.GeoStreamLog.LogException(exception, "An unexpected exception occured. Retrying in {0} ms", state.BackOff.TotalMilliseconds);
          SetTimerToRetryRequest(state);
        }
      }
    }

    /// <summary>
    /// Logs once the count reaches zero; the count is read under the lock through RequestsPending.
    /// </summary>
    private static void DecrementPendingRequests()
    {
      Interlocked.Decrement(ref pendingRequests);
      if (!RequestsPending())
      {
        GeoStreamSettings.GeoStreamLog.Info("All requests for the GeoStream Facade JWK issuers have finished");
      }
    }

    /// <summary>
    /// Second stage for an issuer: fetches the JWK set and counts the issuer as finished once the
    /// set has been processed.
    /// </summary>
    private static void RequestJwkInformationFromIssuer(string jwksUri)
    {
      var jwkRequest = WebRequest.Create(jwksUri);
      var state = new RequestState
      {
        Request = jwkRequest,
        Url = jwksUri,
        BackOff = CertificateRequestMinBackOff,
        OnSuccess = jwk =>
        {
          if (!jwk.has(KeysKey))
          {
            return;
          }
          var keyArray = jwk.get<JsonArray>(KeysKey);
          foreach (var key in keyArray.Values)
          {
            var keyDictionary = key as JSONObject;
            if (keyDictionary != null)
            {
              // Keys are stored by id, so a later key with the same kid overwrites an earlier one,
              // even from another issuer.
              string kid = keyDictionary.get<string>(KeyIdProperty);
              if (!String.IsNullOrEmpty(kid))
              {
                lock (SyncLockObject)
                {
                  // Stores a copy converted to the Serialization JSON type that TryGetJwkForKid
                  // hands out.
                  JwkIdsToJwkDictionary[kid] = new Zennetia.SyraLor.Serialization.JSONObject(keyDictionary);
                }
              }
            }
          }
          // Reached only when the response has a "keys" member.
          DecrementPendingRequests();
        }
      };
      RequestJwtInformation(state);
    }

    /// <summary>
    /// Returns false only when parsing throws; the requests run outside the lock and finish in the
    /// background after this returns.
    /// </summary>
    internal static bool TryLoadSettings(string settingsPath)
    {
      lock (SyncLockObject)
      {
        try
        {
          ParseSettings(settingsPath);
        }
        catch (Exception exception)
        {
          GeoStreamSettings.GeoStreamLog.LogException(exception, "Failed to load facade settings from {0}. Exception: {1}", settingsPath, exception.Message);
          return false;
        }
      }
      RequestJwksFromIssuers();
      return true;
    }

    /// <summary>
    /// Only sees keys whose fetch has finished; callers can check RequestsPending first. kid must
    /// not be null, because Dictionary lookups throw on a null key.
    /// </summary>
    public static bool TryGetJwkForKid(string kid, out Zennetia.SyraLor.Serialization.JSONObject jwk)
    {
      lock (SyncLockObject)
      {
        if (JwkIdsToJwkDictionary.ContainsKey(kid))
        {
          jwk = JwkIdsToJwkDictionary[kid];
          return true;
        }
      }
      jwk = null;
      return false;
    }

    /// <summary>
    /// Exact string match against the configured Url values.
    /// </summary>
    public static bool IsIssuerValid(string issuer)
    {
      lock (SyncLockObject)
      {
        return Issuers.Contains(issuer);
      }
    }

    public static bool RequestsPending()
    {
      lock (SyncLockObject)
      {
        return pendingRequests > 0 || !doneRequests;
      }
    }

    /// <summary>
    /// Mutable per-request state shared by the begin/end callbacks, the timeout wait and the retry
    /// timer.
    /// </summary>
    private class RequestState
    {
      public WebRequest Request;
      public string Url;
      public TimeSpan BackOff;
      public Action<JSONObject> OnSuccess;
      public Timer retryTimer;
      public RegisteredWaitHandle timeoutRegistration;
    }
  }
}
