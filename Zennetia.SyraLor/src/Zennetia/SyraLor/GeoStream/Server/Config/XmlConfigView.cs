using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	/// <summary>
	/// Shows a config file as a table: one row per element, with its path, attributes and text.
	/// Password attributes are masked.
	/// </summary>
	internal class XmlConfigView : Table
	{
		public XmlConfigView(XmlDocument document)
		{
			CssClass = "config";
			var header = new TableHeaderRow();
			foreach (var title in new[] { "Element", "Attributes", "Value" })
				header.Cells.Add(new TableHeaderCell { Text = title });
			Rows.Add(header);
			if (document.DocumentElement != null) AddRows(document.DocumentElement, document.DocumentElement.Name);
		}

		void AddRows(XmlElement element, string path)
		{
			var attributes = new System.Text.StringBuilder();
			foreach (XmlAttribute attribute in element.Attributes)
			{
				bool secret = attribute.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0;
				attributes.AppendFormat("{0}=\"{1}\" ", attribute.Name, secret ? "****" : attribute.Value);
			}
			string text = element.HasChildNodes && element.FirstChild is XmlText ? element.InnerText : string.Empty;
			var row = new TableRow();
			row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(path) });
			row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(attributes.ToString().Trim()) });
			row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(text) });
			Rows.Add(row);
			foreach (XmlNode child in element.ChildNodes)
			{
				var childElement = child as XmlElement;
				if (childElement != null) AddRows(childElement, path + "/" + childElement.Name);
			}
		}

		/// <summary>
		/// Whether the appSetting key names a config file rather than a value: "GeoStreamConfig",
		/// or a key ending in "File" or "ConfigFile".
		/// </summary>
		internal static bool IsConfigFileLocator(string key)
		{
			return key == "GeoStreamConfig" || key.EndsWith("File", StringComparison.Ordinal);
		}
	}
}
