/*
 * Accepts client log uploads over HTTP and, when LogClientInfo is on, stores each request body as
 * a new file in a per-user folder under the tile cache directory. The licence check,
 * authentication and cross-origin header run first, outside the try, so their exceptions are not
 * caught here. Storage failures are logged and answered with 500, and a disabled setting answers
 * 403.
 */
using System;
using System.IO;
using System.Web;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// HttpHandler for actions to the /clientlogs path
    /// </summary>
    public class LogCollector : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            SyraLorLicense.RequireGeoStreamServer();
            var user = ServerAuthenticator.ValidateRequest(context.Request);
            CrossOriginHandler.SetAllowCrossSiteRequestOrigin(context);
            if (GeoStreamSettings.LogClientInfo)
            {
                try
                {
                    var userDir = GetUserDirectory(NativeInterop.DataSetRegistry.TileCacheDirectory, user.Username);
                    if (!Directory.Exists(userDir))
                        Directory.CreateDirectory(userDir);
                    // The N format gives a 32-hex-digit name, so each upload gets its own file
                    // beside earlier logs.
                    userDir = Path.Combine(userDir, Guid.NewGuid().ToString("N") + ".log");
                    var text = string.Empty;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        text = reader.ReadToEnd();
                    }
                    File.WriteAllText(userDir, text);
                }
                catch (Exception ex)
                {
                    GeoStreamSettings.GeoStreamLog.LogException(ex);
                    context.Response.StatusCode = 500;
                }
            }
            else
                context.Response.StatusCode = 403;
        }

        public bool IsReusable
        {
            get { return false; }
        }

        private static string GetUserDirectory(string baseDir, string username)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling such as "/data/tiles2" from passing as inside
            // "/data/tiles".
            var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString())
                             ? root
                             : root + Path.DirectorySeparatorChar;
            var dir = Path.GetFullPath(Path.Combine(root, username));
            // Names that resolve outside root, e.g. "../etc", or to root itself, fail here;
            // ProcessRequest turns the exception into a 500.
            if (!dir.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Client log directory must be inside the tile cache directory.");
            return dir;
        }
    }
}
