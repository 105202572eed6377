using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	/// <summary>
	/// Lists the users of the auth file (name and id) and whether the user info file has an entry
	/// for each; passwords are never shown.
	/// </summary>
	internal class UsersConfigView : Table
	{
		public UsersConfigView(string authFile, string userInfoFile)
		{
			CssClass = "config";
			var header = new TableHeaderRow();
			foreach (var title in new[] { "Id", "Name", "User info" })
				header.Cells.Add(new TableHeaderCell { Text = title });
			Rows.Add(header);

			XmlDocument userInfo = null;
			if (userInfoFile != null && File.Exists(userInfoFile))
			{
				userInfo = new XmlDocument { XmlResolver = null };
				userInfo.Load(userInfoFile);
			}
			var auth = new XmlDocument { XmlResolver = null };
			auth.Load(authFile);
			foreach (XmlElement user in auth.SelectNodes("users/user"))
			{
				string id = user.GetAttribute("id");
				var name = user.SelectSingleNode("name");
				bool hasInfo = userInfo != null && userInfo.SelectSingleNode("users/user[@id='" + id + "']") != null;
				var row = new TableRow();
				row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(id) });
				row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(name == null ? string.Empty : name.InnerText) });
				row.Cells.Add(new TableCell { Text = hasInfo ? "&#x2714;" : string.Empty });
				Rows.Add(row);
			}
		}
	}
}
