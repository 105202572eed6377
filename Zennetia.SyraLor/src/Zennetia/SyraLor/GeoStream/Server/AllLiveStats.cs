using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Text;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Provides a list of links to live stats for other servers in this region.
    /// </summary>
    public class AllLiveStats : System.Web.UI.Page
    {
        /// <summary>
        /// Generates a list of links to live stats pages on other servers.
        /// A trailing '/' is removed from each entry.
        /// </summary>
        /// <returns>
        /// Formatted string listing the URLs of all other servers in this region.
        /// </returns>
        public string GetContent()
        {
            StringBuilder b = new StringBuilder("<pre>");

            // An empty list means either that no other servers are running or that the data source
            // is on disk; the message below covers both cases.
            List<string> servers = Statistics.GetAllLiveServerURLs();
            if (servers.Count > 0)
            {
                b.AppendLine("Live stats are available on the following servers running in this region:");
                b.AppendLine();
                foreach (string server in servers)
                {
                    string serverTrunc = server;
                    // Only one trailing slash is removed, so that joining with "/stats-live.aspx"
                    // does not produce a double slash.
                    if (server.EndsWith("/"))
                    {
                        serverTrunc = server.Substring(0, server.Length - 1);
                    }
                    string link = string.Format("{0}/stats-live.aspx", serverTrunc);
                    // The same URL is used both as the link target and as the visible text.
                    b.AppendFormat("<a href='{0}'>{0}</a>\n", link);
                }
            }
            else
            {
                b.AppendLine("No servers currently running in this region, or you are using a disk data source.");
            }
            b.AppendLine("</pre>");
            return b.ToString();
        }
    }
}
