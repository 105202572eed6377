/*
 * Renders a diagnostic web page that shows the current configuration inside the "form1" control.
 * Page_Load adds, in this order, a table of web.config app settings, a table of connection
 * management limits, a rule, and then one panel per registered reloader source. The shared source
 * is skipped, and the authentication source gets a users view. Each file panel pairs a
 * primary/backup table with a rendering of whichever copy the last reload used. At the end,
 * "aws.config" and "jsonlogger.config" from the application root are shown as XML views.
 */
using Zennetia.SyraLor.GeoStream.Authentication;
using NativeInterop;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	public class ConfigPage : System.Web.UI.Page
	{
		private const string AwsConfigFile = "aws.config";
		private const string JsonLoggerConfigFile = "jsonlogger.config";
		private const string TableCssClass = "config";
		private const string CheckMarkHtmlText = "&#x2714;";

		protected virtual void Page_Load(object sender, EventArgs e)
		{
			var formControl = FindControl("form1");

			AddWebConfigView(formControl);
			AddConnectionManagementView(formControl);
			AddPanel(formControl, L("<hr />"));
			AddXmlConfigFileViews(formControl);
		}

		protected void AddPanel(Control parent, params Control[] controls)
		{
			var panel = new Panel();
			foreach (var control in controls)
			{
				panel.Controls.Add(control);
			}

			parent.Controls.Add(panel);
		}

		#region Helpers

		private Literal L(string str)
		{
			// PassThrough emits Text without HTML encoding, so callers must pass markup, as H and
			// the "<hr />" separators do.
			return new Literal { Text = str, Mode = LiteralMode.PassThrough };
		}
		private Literal H(string tag, string text)
		{
			return L(string.Format("<{0}>{1}</{0}>", tag, text));
		}

		#endregion Helpers

		protected void AddWebConfigView(Control parent)
		{
			var webConfigValues = new Dictionary<string, string>();
			foreach (var key in ConfigurationManager.AppSettings)
			{
				// Keys that locate config files are left out, since those files appear in their
				// own panels.
				if (!XmlConfigView.IsConfigFileLocator((string)key))
				{
					webConfigValues[(string)key] = (string)ConfigurationManager.AppSettings[(string)key];
				}
			}
			var gridView = new GridView
				{ 
					ID = "WebConfig", 
					CssClass = TableCssClass, 
					DataSource = webConfigValues,
				};
			// The grid is bound after it is added to the page, and each dictionary entry renders
			// as a Key/Value row.
			AddPanel(parent, H("h2", "Web.config"), gridView);
			gridView.DataBind();
		}

		protected void AddConnectionManagementView(Control parent)
		{
			var section = ConfigurationManager.GetSection("system.net/connectionManagement") as ConnectionManagementSection;
			var values = new Dictionary<string, string>();
			foreach (ConnectionManagementElement element in section.ConnectionManagement)
			{
				// Maps each address to its maximum connection count, and a repeated address keeps
				// its last value.
				values[element.Address] = element.MaxConnection.ToString();
			}

			var gridView = new GridView
			{
				ID = "ConnectionManagement",
				CssClass = TableCssClass,
				DataSource = values,
			};
			AddPanel(parent, H("h2", "Connection management"), gridView);
			gridView.DataBind();
		}

		protected void AddXmlConfigFileViews(Control parent)
		{
			foreach (var source in ConfigFileReloader.Instance.Sources)
			{
				// The shared source has no per-file panel on this page.
				if (source is SharedConfigSource)
					continue;

				if (source is GeoStreamAuthenticationSource)
					AddAuthDisplayPanel(parent, source as GeoStreamAuthenticationSource);
				else
					AddDefaultDisplayPanel(parent, source);
			}

			var controls = new List<Control>();

			// Combines the application root with the file name. GenerateFileView shows "File
			// wasn't found." when the file does not exist.
			var awsConfigPath = GetLocalPath(AwsConfigFile);
			if (!String.IsNullOrEmpty(awsConfigPath))
			{
				controls.Add(H("h2", AwsConfigFile));
				controls.Add(GenerateFileView(awsConfigPath));
			}

			var jsonLoggerConfigPath = GetLocalPath(JsonLoggerConfigFile);
			if (!String.IsNullOrEmpty(jsonLoggerConfigPath))
			{
				controls.Add(H("h2", JsonLoggerConfigFile));
				controls.Add(GenerateFileView(jsonLoggerConfigPath));
			}

			// The closing panel is added only when at least one of the two files produced
			// controls.
			if (controls.Count > 0)
				AddPanel(parent, controls.ToArray());
		}

		private void AddDefaultDisplayPanel(Control parent, ConfigSource source)
		{
			var panel = new Panel();
			AddPanel(panel, H("h2", source.Name));

			if (source.Files.Count == 0)
				AddPanel(panel, new Literal { Text = "No files loaded for this source." });

			foreach (var configFile in source.Files)
			{
				// Files without a primary path get no panel.
				if (!String.IsNullOrEmpty(configFile.PrimaryPath))
				{
					AddPanel(panel, GenerateFilePanel(configFile, source.LastReloadStatus));

					// Shows the contents of the copy that LastReloadStatus says is in use, and a
					// notice when neither copy loaded.
					if (source.LastReloadStatus == ReloadResult.ReloadedPrimary)
						AddPanel(panel, GenerateFileView(configFile.PrimaryPath));
					else if (source.LastReloadStatus == ReloadResult.ReloadedBackup)
						AddPanel(panel, GenerateFileView(configFile.BackupPath));
					else
						AddPanel(panel, new Literal { Text = "Neither the primary config file nor the backup config file could be loaded." });
				}
			}

			AddPanel(parent, panel, L("<hr />"));
		}

		private Control GenerateFileView(string path)
		{
			Control control;
			if (File.Exists(path))
			{
				try
				{
					var xmlConfig = new XmlDocument();
					// A parse or read error is shown on the page as a message instead of failing
					// the whole page.
					xmlConfig.Load(path);

					control = new XmlConfigView(xmlConfig);
				}
				catch (Exception e)
				{
					control = new Literal { Text = string.Format("File could not be loaded successfully: {0}", e.Message) };
				}
			}
			else
				control = new Literal{Text = "File wasn't found."};

			return control;
		}

		private void AddAuthDisplayPanel(Control parent, GeoStreamAuthenticationSource source)
		{
			var fileInfo = new Panel();
			foreach (var configFile in source.Files)
			{
				fileInfo.Controls.Add(GenerateFilePanel(configFile, source.LastReloadStatus));
			}

			try
			{
				// If the users view throws while being built, the error message is shown in its
				// place, and the file info panel is still appended.
				AddPanel(parent, H("h2", "Users"), new UsersConfigView(source.AuthFile, source.UserInfoFile), fileInfo);
			}
			catch (Exception e)
			{
				AddPanel(parent, H("h2", "Users"), new Literal{ Text = String.Format("Users could not be shown: {0}", e.Message) }, fileInfo);
			}
			AddPanel(parent, L("<hr />"));
		}

		private Control GenerateFilePanel(ConfigFile file, ReloadResult reloadResult)
		{
			var panel = new Panel {CssClass = "file-info"};
			var table = new Table {CssClass = TableCssClass};
			var headerRow = new TableHeaderRow();
			// Builds a table with one column for the primary copy and one for the backup copy,
			// with rows for path, last update time and usage.
			headerRow.Cells.AddRange(new TableHeaderCell[]
					{
						new TableHeaderCell { Text = String.Empty },
						new TableHeaderCell { Text = "Primary" },
						new TableHeaderCell { Text = "Backup" },
					});
			var pathRow = new TableRow();
			pathRow.Cells.AddRange(new TableCell[]
					{
						new TableHeaderCell { Text = "Path", HorizontalAlign = HorizontalAlign.Left },
						new TableCell { Text = PrintPath(file.PrimaryPath) },
						new TableCell { Text = PrintPath(file.BackupPath) },
					});
			var updateRow = new TableRow();
			updateRow.Cells.AddRange(new TableCell[]
					{
						new TableHeaderCell { Text = "Last update time", HorizontalAlign = HorizontalAlign.Left, },
						new TableCell { Text = file.LastPrimaryUpdateTime.ToString("s") },
						new TableCell { Text = file.LastBackupUpdateTime.ToString("s") },
					});
			var usageRow = new TableRow();
			usageRow.Cells.AddRange(new TableCell[]
					{
						new TableHeaderCell { Text = "In use?", HorizontalAlign = HorizontalAlign.Left },
						new TableCell { Text = reloadResult == ReloadResult.ReloadedPrimary ? CheckMarkHtmlText : string.Empty, HorizontalAlign = HorizontalAlign.Center },
						new TableCell { Text = reloadResult == ReloadResult.ReloadedBackup ? CheckMarkHtmlText : string.Empty, HorizontalAlign = HorizontalAlign.Center },
					});

			table.Rows.AddRange(new[]
					{
						headerRow,
						pathRow,
						updateRow,
						usageRow,
					});

			AddPanel(panel, H("h3", file.Name));
			panel.Controls.Add(table);

			return panel;
		}

		private static string PrintPath(string path)
		{
			// Strips the site base directory and the leading separator. For example, with BaseDir
			// C:\site, the path C:\site\SharedConfig\a.config prints as SharedConfig\a.config.
			return Path.GetFullPath(path).Replace(ConfigFileReloader.Instance.BaseDir, "").TrimStart(Path.DirectorySeparatorChar);
		}

		private static string GetLocalPath(string connectionString)
		{
			return Path.Combine(HttpRuntime.AppDomainAppPath, connectionString);
		}
	}
}
