/*
 * Handles HTTP requests for vector map styles and sprite sheets. ProcessRequest checks the
 * license, sets cross-origin headers and then sends a request to the style path if a style
 * parameter is present, otherwise to the sprite path if sprites is present. The style path looks
 * up a style either by an exact version, optionally combined with versioned supplements, or by a
 * min/max version range. Every failure is reported through RespondError, which sets a status code
 * and an Error header and writes no body. Exceptions that are not handled elsewhere become a
 * logged 500.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Web;
using JetBrains.Annotations;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Nii.JSON;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Stateless: every member used by a request is static, and the instance only implements
    /// IHttpHandler.
    /// </summary>
    public class VectorStylePage : IHttpHandler
    {
        #region Constants

        internal const string SpritesParameter = "sprites";
        internal const string PngExtension = ".png";
        internal const string JsonExtension = ".json";
        private const string ResourceSectionToken = @".ashx/";
        private const string StyleParam = "style";
        private const string MinVersionParam = "minversion";
        private const string MaxVersionParam = "maxversion";
        private const string VersionParam = "version";
        private const string SupplementsParam = "supplements";
        private const string ResourceParam = "resource";

        #endregion

        #region Construction

        public VectorStylePage()
        {
        }

        #endregion

        /// <summary>
        /// Matches name[_variant]_vX.Y.Z, where name and variant may not contain underscores or
        /// dots. For "roads_night_v1.2.3" the name is roads, the variant night and the version
        /// 1.2.3. For "roads_v1.2.3" there is no variant.
        /// </summary>
        internal static readonly Regex SupplementPattern =
            new Regex(@"^(?<name>[^_.]+)_((?<variant>[^_.]+)_)?v(?<version>[0-9]+\.[0-9]+\.[0-9]+)$");

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable { get { return false; } }

        #region Query

        public void ProcessRequest(HttpContext context)
        {
            SyraLorLicense.RequireGeoStreamServer();
            CrossOriginHandler.SetAllowCrossSiteRequestOrigin(context);

            try
            {
                var request = context.Request.QueryString;
                // When both parameters are present, style wins and sprites is ignored.
                if (request.Get(StyleParam) != null)
                {
                    HandleStyleRequest(context);
                }
                else if (request.Get(SpritesParameter) != null)
                {
                    HandleResourceRequest(context);
                }
                else
                {
                    RespondBadRequest(context.Response, "No resource specified in request params");
                }
            }
            catch (Exception ex)
            {
                // Any unexpected failure is reported as 500 with a generic message in the Error
                // header; the details are logged on the server.
                GeoStreamSettings.GeoStreamLog.LogException(ex, "Error serving vector style request");
                // The client gets only this generic text; the exception itself goes to the
                // GeoStream log.
                RespondError(context.Response, System.Net.HttpStatusCode.InternalServerError, "Internal server error");
            }
        }

        private static void RespondBadRequest(HttpResponse response, string error)
        {
            RespondError(response, System.Net.HttpStatusCode.BadRequest, error);
        }

        private static void HandleStyleRequest(HttpContext context)
        {
            NameValueCollection request = context.Request.QueryString;
            var styleStr = request.Get(StyleParam);
            if (string.IsNullOrEmpty(styleStr))
            {
                RespondBadRequest(context.Response, "No style name given");
                return;
            }

            var supplementsStr = request.Get(SupplementsParam);
            var supplements = string.IsNullOrEmpty(supplementsStr)
                ? new string[0]
                : supplementsStr.Split(',');

            var version = request.Get(VersionParam);
            // Without an exact version the request must give both minversion and maxversion as
            // ints, and supplements are refused. A missing or non-numeric bound falls through to
            // the invalid-version response.
            if (string.IsNullOrEmpty(version))
            {
                if (supplements.Length > 0)
                {
                    RespondBadRequest(context.Response, "Supplements cannot be requested with version ranges");
                    return;
                }

                int minVersion, maxVersion;
                if (int.TryParse(request.Get(MinVersionParam), out minVersion) &&
                    int.TryParse(request.Get(MaxVersionParam), out maxVersion))
                {
                    RespondStyle(context.Response, styleStr, minVersion, maxVersion);
                    return;
                }
            }
            else
            {
                VectorStyleVersion styleVersion;
                if (VectorStyleVersion.TryParse(version, out styleVersion))
                {
                    // The exact-version path is the only one that accepts supplements.
                    RespondStyle(context.Response, styleStr, styleVersion, supplements);
                    return;
                }
            }

            RespondBadRequest(context.Response, "Missing or invalid version");
        }

        private static void RespondStyle([NotNull] HttpResponse response,
                                         string styleName,
                                         VectorStyleVersion minVersion,
                                         [NotNull]string[] supplementStrings)
        {
            IMapStyleSupplement style;
            string err;
            if (!StyleCatalog.TryGetStyle(styleName, minVersion, out style, out err))
            {
                RespondError(response, System.Net.HttpStatusCode.NotFound, err);
                return;
            }

            if (supplementStrings.Length != 0)
            {
                // Exact-version responses, with or without supplements, are marked publicly
                // cacheable.
                RespondStyle(response, style, supplementStrings, HttpCacheability.Public);
            }
            else
            {
                RespondStyle(response, style, HttpCacheability.Public);
            }
        }

        private static void RespondStyle([NotNull]HttpResponse response,
                                         [NotNull]IMapStyleSupplement style,
                                         [NotNull]string[] supplementStrings,
                                         HttpCacheability cacheability)
        {
            var supplements = new List<IStyleSupplement>();

            // Manually match each supplement against regex to get version out
            foreach (var supplementString in supplementStrings)
            {
                // Supplements are handled in request order, and the first one that fails sends its
                // error and abandons the whole response, so a style is never combined with only
                // some of its supplements.
                var matches = SupplementPattern.Match(supplementString);
                if (!matches.Success)
                {
                    RespondBadRequest(response, string.Format("Could not extract name and version from supplement '{0}'",
                                                              supplementString));
                    return;
                }

                var name = matches.Groups["name"];
                var versionGroup = matches.Groups["version"];
                var variant = matches.Groups["variant"];

                VectorStyleVersion supplementVersion;
                if (!VectorStyleVersion.TryParse(versionGroup.ToString(), out supplementVersion))
                {
                    RespondBadRequest(response, string.Format("Could not parse version from '{0}'", versionGroup));
                    return;
                }

                try
                {
                    // A supplement without a variant is loaded with the base style's name as its
                    // variant.
                    var variantToUse = variant.Success ? variant.ToString() : style.Name;
                    var supplement = StyleCatalog.LoadSupplement(name.ToString(), variantToUse, supplementVersion);
                    supplements.Add(supplement);
                }
                catch (StyleNotFoundException e)
                {
                    // A catalog miss becomes 404; any other load failure becomes 500 with the
                    // exception message.
                    RespondError(response, System.Net.HttpStatusCode.NotFound, e.Message);
                    return;
                }
                catch (Exception e)
                {
                    RespondError(response, System.Net.HttpStatusCode.InternalServerError, e.Message);
                    return;
                }
            }

            RespondStyle(response, style, supplements, cacheability);
        }

        private static void RespondStyle([NotNull] HttpResponse response, 
                                         [NotNull] string styleName,
                                         int minVersion,
                                         int maxVersion)
        {
            IMapStyleSupplement style;
            string err;
            if (!StyleCatalog.TryGetStyle(styleName, minVersion, maxVersion, out style, out err))
            {
                RespondError(response, System.Net.HttpStatusCode.NotFound, err);
                return;
            }

            // Range lookups are sent with NoCache, unlike exact-version lookups, which are public.
            RespondStyle(response, style, HttpCacheability.NoCache);
        }

        private static void RespondStyle([NotNull] HttpResponse response,
                                         [NotNull] IMapStyleSupplement style,
                                         [NotNull] List<IStyleSupplement> supplements,
                                         HttpCacheability cacheability)
        {
            string failMessage = string.Empty;
            // TrueForAll stops at the first supplement that cannot be combined, so failMessage
            // holds the reason for that one only. An empty list passes and the style is combined
            // with nothing.
            if (supplements.TrueForAll(s => style.CanCombine(s, out failMessage)))
            {
                var combined = style.Combine(supplements);
                RespondStyle(response, combined, cacheability);
            }
            else
            {
                RespondError(response, System.Net.HttpStatusCode.InternalServerError,
                             "A valid style and supplements found, but one or more supplements were incompatible " +
                             "with the style: \n" + failMessage);
            }
        }

        private static void RespondStyle([NotNull] HttpResponse response, [NotNull] IMapStyleSupplement style, HttpCacheability cacheability)
        {
            response.Cache.SetCacheability(cacheability);
            style.WriteResponse(response);
        }

        private static void RespondError(HttpResponse response, System.Net.HttpStatusCode code, string error)
        {
            // Sets only status, cache policy and the Error header; callers return right after, and
            // no body is written.
            response.StatusCode = (int)code;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.AddHeader("Error", error);
        }

        private static void HandleResourceRequest(HttpContext context)
        {
            NameValueCollection request = context.Request.QueryString;
            HttpResponse response = context.Response;

            var spriteIdsStr = request.Get(SpritesParameter);
            var spritePath = request.Get(ResourceParam);
            // An explicit resource parameter takes precedence; otherwise the name is taken from
            // the URL path after ".ashx/". The resource is checked before the sprite ids.
            if (string.IsNullOrEmpty(spritePath) && !GetSpritePath(context.Request.RawUrl, out spritePath))
            {
                RespondBadRequest(response, "No sprite resource name provided");
                return;
            }

            if (string.IsNullOrEmpty(spriteIdsStr))
            {
                RespondBadRequest(response, "No sprite ids provided");
                return;
            }

            //split list of comma seperated ids
            var spriteIds = spriteIdsStr.Split(',');
            // Ids are passed as given, with no trimming and with empty entries kept, for example
            // "a,,b" gives three ids.
            RespondResource(response, spriteIds, spritePath);
        }

        private static void RespondResource([NotNull] HttpResponse response, [NotNull]string[] spriteIds, [NotNull]string spritePath)
        {
            try
            {
                // Set before building so success responses are public; a SpriteException goes
                // through RespondError, which switches the response to NoCache.
                response.Cache.SetCacheability(HttpCacheability.Public);
                
                // Every ".png" and ".json" is removed to get the resource name, so "sheet.png"
                // becomes "sheet". The output type is then chosen by Contains, with PNG checked
                // first.
                var resource = spritePath.Replace(PngExtension, string.Empty).Replace(JsonExtension, string.Empty);
                if (spritePath.Contains(PngExtension))
                {
                    response.ContentType = "image/png";
                    using (var image = SpriteSheetBuilder.BuildBitmap(spriteIds, resource))
                        image.Save(response.OutputStream, ImageFormat.Png);
                }
                else if (spritePath.Contains(JsonExtension))
                {
                    response.ContentType = "application/json";
                    var json = SpriteSheetBuilder.BuildJson(spriteIds, resource);
                    response.Write(json.ToString(SortOrderKind.Descending));
                }
                else
                {
                    // Exceptions other than SpriteException propagate to ProcessRequest and become
                    // a logged 500.
                    RespondBadRequest(response, string.Format("Resource type {0} is not supported", spritePath));
                }
            }
            catch(SpriteException e)
            {
                RespondError(response, e.StatusCode, e.Message);
            }
        }

        private static bool GetSpritePath([NotNull]string rawUrl, out string path)
        {
            path = string.Empty;
            // For "/s.ashx/x.json?sprites=1" the token starts at 2, the path at 8 and '?' is at
            // 14, giving length 6 and the path "x.json".
            var tokenIndex = rawUrl.IndexOf(ResourceSectionToken);
            if (tokenIndex < 0)
                return false;

            var startOfPath = tokenIndex + ResourceSectionToken.Length;
            // With no '?' after the token, IndexOf returns -1 and the length goes negative, so a
            // URL without a query string yields no path, and neither does ".ashx/?" with an empty
            // path.
            var length = rawUrl.IndexOf('?', startOfPath) - startOfPath;
            if (length <= 0)
                return false;

            path = rawUrl.Substring(startOfPath, length);
            return true;
        }

        #endregion
    }
}
