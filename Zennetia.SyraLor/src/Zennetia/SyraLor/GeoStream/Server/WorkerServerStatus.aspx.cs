using System;
using System.Collections.Generic;
using System.Text;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// The current server status of the worker servers.
	/// </summary>
	public class WorkerServerStatus : System.Web.UI.Page
	{
		#region Page_Load

		protected void Page_Load(object sender, EventArgs e)
		{
		}

		#endregion

		/// <summary>
		/// Returns the html for meta tag, then refreshes the page every second.
		/// </summary>
		/// <returns>Html for the meta tag.</returns>
		public string GetMeta()
		{
			// content="1" makes the browser reload every second, so the values are re-read on each
			// load.
			return @"<meta http-equiv=""refresh"" content=""1"" >";
		}

		/// <summary>
		/// Returns the content of the server status page.
		/// </summary>
		/// <returns>Server status and worker server details.</returns>
		public string GetContent()
		{
			// Each entry is printed as its key and its unhealthiness value. With no entries, a
			// single placeholder line is shown instead.
			Dictionary<string, int> workerServers = JSONRedirects.GetNetworkUnhealthiness();
			StringBuilder content = new StringBuilder();
			content.Append("<p>The status of the worker servers, to which requests can be redirected to.</p><p>");
			if(workerServers.Count == 0)
				content.Append("<br> No worker servers registered.</br>");
			else
				foreach(KeyValuePair<string,int> kvp in workerServers)
					content.Append(string.Format("<br>Server: {0} --- Unhealthiness: {1}</br>", kvp.Key, kvp.Value));
			content.Append("</p>");
			return content.ToString();
		}
	}
}
