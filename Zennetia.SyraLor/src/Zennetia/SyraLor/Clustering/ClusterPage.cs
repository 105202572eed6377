/*
 * Serves clustering requests over HTTP by choosing a branch from the "r" parameter: "clusters"
 * returns cluster JSON, "image" returns a cluster image, and anything else returns a small HTML
 * page. Each branch finishes by storing a response-writing Action in the shared async result, so
 * the response is written only at that point. The synchronous and Page overloads both lead to the
 * request/response BeginServeRequest. That overload also disposes a transient layer once the
 * request completes.
 */
using System;
using System.Web;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.ImageUtils;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Clustering {
  /// <summary>An ASP.NET handler that can be based to SyraLor.RequestClusters.</summary>
  public static class ClusterPage {
    /// <summary>Handles a SyraLor.RequestClusters request through the data in the context.</summary>
    public static void ServeRequest(IClusterLayer layer, JSONObject userObject, HttpContext context) {
      // Passes no callback or state and hands the async result straight to EndServeRequest.
      EndServeRequest(BeginServeRequest(layer, userObject, context, null, null));
    }

    /// <summary>Handles a SyraLor.RequestClusters request through the data in the page.</summary>
    public static void ServeRequest(IClusterLayer layer, JSONObject userObject, System.Web.UI.Page page) {
      if (page == null) throw new System.ArgumentNullException("page");
      // Registers the Begin/End pair as an asynchronous PreRenderComplete step, so the request
      // runs during the page lifecycle; the lambda ignores the sender and event arguments.
      page.AddOnPreRenderCompleteAsync(
        (_, __, cb, state) =>
          BeginServeRequest(layer, userObject, page.Request, page.Response, cb, state),
        EndServeRequest);
    }

    /// <summary>Begins an async SyraLor.RequestClusters request.</summary>
    public static System.IAsyncResult BeginServeRequest(
      IClusterLayer layer, JSONObject userObject, System.Web.HttpContext context, System.AsyncCallback callback, object state
    ) {
      if (context == null) throw new System.ArgumentNullException("context");
      return BeginServeRequest(layer, userObject, context.Request, context.Response, callback, state);
    }

    /// <summary>Begins an async SyraLor.RequestClusters request.</summary>
    public static System.IAsyncResult BeginServeRequest(
      IClusterLayer layer, JSONObject userObject, System.Web.HttpRequest request, System.Web.HttpResponse response, System.AsyncCallback callback, object state
    ) {
      // The license check runs before any argument is validated.
      Zennetia.SyraLor.Internal.SyraLorLicense.RequireClustering();
      if (layer == null) throw new System.ArgumentNullException("layer");
      if (request == null) throw new System.ArgumentNullException("request");
      if (response == null) throw new System.ArgumentNullException("response");
      // Copying the callback into original lets the new lambda call it without calling itself. The
      // finally block still runs the caller's callback if Dispose throws.
      if (layer is TransientClusterLayer) {
        var original = callback;
        callback = (c) => {
          try { layer.Dispose(          ); }
          finally { if (original != null) original(c); }
        };
      }
      return Concurrency.AsyncResult<System.Action>.Begin(callback, state, c => {
        // A missing "r" falls through to the informational HTML page.
        var requestType = Get("r", request);
        if (requestType == "clusters") CanIHasClusters(c, layer, userObject, request, response);
        else if (requestType == "image") CanIHasImages(c, layer, request, response);
        else c.SetResult(() => {
          response.StatusCode = 200; // Nothing went wrong, but we haven't got anything for them :P
          response.Write("<html><head><title>SyraLor Clusters</title></head><body><h3>ClusterPage</h3><p>This page provides an RPC interface for SyraLor clustering.</p></body></html>");
        });
      });
    }

    /// <summary>Gets the result from the request.</summary>
    public static void EndServeRequest(System.IAsyncResult result) {
      ((Concurrency.AsyncResult<Action>) result).Result();
    }

    /// <summary>Could haz clusturz plox?</summary>
    private static void CanIHasClusters(
      Concurrency.AsyncResult<Action> asyncResult, IClusterLayer layer, JSONObject userObject, HttpRequest request, HttpResponse response
    ) {
      // Both corners are parsed from strings by LatLon. The optional rid defaults to 0 and is
      // placed in the JSONResponse.
      var bb = new BoundingBox { P1 = new LatLon(Get("p1", request)), P2 = new LatLon(Get("p2", request)) };
      var worldPixelWidth = int.Parse(Get("worldpx", request));
      var rid = int.Parse(Get("rid", request) ?? "0");

      layer.BeginGetClusters(worldPixelWidth, bb, ce => {
        ClusterSet clusterSet;
        // A failure during generation is logged and replaced with an empty ClusterSet, so the
        // client still receives a response that carries its user object.
        try { clusterSet = layer.EndGetClusters(ce); }
        catch (System.Exception error) {
          clusterSet = new ClusterSet();
          Zennetia.SyraLor.Diagnostics.Log.LogException(error, "Exception thrown when trying to generate clusters: ");
        }
        clusterSet.UserObject = userObject;
        asyncResult.SetResult(() => {
          // bool.Parse accepts only "true" or "false", in any letter case.
          var compressed = request["compressed"] != null && bool.Parse(request["compressed"]);
          if (compressed) {
            // gzip is tried before deflate. Each stream wraps the existing filter, and the
            // matching Content-Encoding header is added.
            if (HasAcceptEncodingGZip(request, "gzip")) {
              response.Filter = new System.IO.Compression.GZipStream(response.Filter, System.IO.Compression.CompressionMode.Compress);
              response.AppendHeader("Content-Encoding", "gzip");
            } else if (HasAcceptEncodingGZip(request, "deflate")) {
              response.Filter = new System.IO.Compression.DeflateStream(response.Filter, System.IO.Compression.CompressionMode.Compress);
              response.AppendHeader("Content-Encoding", "deflate");
            }
          }

          // Any rspformat value other than exactly "json" selects the compact format.
          var rspFormat = request["rspformat"] == "json"
            ? InternalJSONFormatter.JSONFormat.JSON
            : InternalJSONFormatter.JSONFormat.Compact;

          // An expiry date in the past, together with private cache control, keeps shared caches
          // from storing the response.
          response.ExpiresAbsolute = new System.DateTime(1990, 1, 1);
          response.CacheControl = "private";

          response.StatusCode = 200;
          response.ContentType = "application/json";

          var jsonResponse = new JSONResponse(clusterSet, rid);
          var formatter = new InternalJSONFormatter();
          // Without "c", plain JSON goes to the output stream. An invalid name gets status 400 and
          // no body. A valid name is written first, followed by the JSON wrapped as a quoted
          // argument.
          var callbackName = request["c"];
          if (callbackName == null) {
            formatter.Serialize(response.OutputStream, jsonResponse, rspFormat);
          } else if (!IsCallbackName(callbackName)) {
            response.StatusCode = 400;
          } else {
            response.Write(callbackName);
            string responseString;
            // The JSON is serialized to memory first so it can be read back as a string and
            // escaped.
            using (var responseStream = new System.IO.MemoryStream()) {
              formatter.Serialize(responseStream, jsonResponse, rspFormat);
              responseStream.Seek(0, System.IO.SeekOrigin.Begin);
              using (var texter = new System.IO.StreamReader(responseStream)) { responseString = texter.ReadToEnd(); }
            }

            response.Write(string.Format("('{0}')", responseString.Replace("\\", "\\\\").Replace("'", "\\u0027")));
          }
        });
      }, null);
    }

    /// <summary>Can I has imagez?</summary>
    private static void CanIHasImages(
      Concurrency.AsyncResult<System.Action> asyncResult, IClusterLayer layer, HttpRequest request, HttpResponse response
    ) {
      var imageId = Get("imageid", request);
      // A failure is logged and answered with status 500 and no body; a success gets status 200
      // and the image.
      layer.BeginGetImage(imageId, ar => {
        System.Action respond;
        try {
          var img = layer.EndGetImage(ar);
          respond = () => {
            response.StatusCode = 200;
            ASPGraphicsUtils.RespondWithImage(request, response, img);
          };
        } catch (System.Exception error) {
          Zennetia.SyraLor.Diagnostics.Log.LogException(error, "Exception thrown when trying to get image: ");
          respond = () => { response.StatusCode = 500; };
        }
        asyncResult.SetResult(respond);
      }, null);
    }

    /// <summary>Detects if the request accepts the given encoding.</summary>
    private static bool HasAcceptEncodingGZip(HttpRequest request, string gzip) {
      var acceptsCompressed = request.Headers["Accept-Encoding"];
      // This is a substring match. With "gzip, deflate", both encodings pass. With "gzip;q=0",
      // gzip is refused.
      return !string.IsNullOrEmpty(acceptsCompressed)
             && acceptsCompressed.Contains(gzip)
             && !acceptsCompressed.Contains(gzip + ";q=0");
    }

    /// <summary>Detects if the name is a plain, optionally dotted, script identifier.</summary>
    private static bool IsCallbackName(string name) {
      // Letters, digits, '_', '$' and '.' are the only characters allowed. For example,
      // "app.onClusters" passes, while "f(1)" fails at '(' and an empty name is refused.
      if (name.Length == 0) return false;
      foreach (var ch in name) {
        if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '$' && ch != '.') return false;
      }
      return true;
    }

    /// <summary>Gets a query string or form item.</summary>
    private static string Get(string key, HttpRequest request) {
      // The query string wins over the form when both carry the key; the result is null when
      // neither does.
      return request.QueryString[key] ?? request.Form[key];
    }
  }
}
