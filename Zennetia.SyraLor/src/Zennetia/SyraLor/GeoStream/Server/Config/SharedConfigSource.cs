using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	/// <summary>
	/// The config files all servers share through the data store and that no other source
	/// loads: aws.config and jsonlogger.config. They are only fetched and kept; a file counts as
	/// loaded when it exists.
	/// </summary>
	internal class SharedConfigSource : ConfigSource
	{
		readonly List<ConfigFile> files = new List<ConfigFile>();

		/// <summary>
		/// Made by the reloader while it is being built, so the paths are worked out here rather
		/// than read from the reloader.
		/// </summary>
		public SharedConfigSource()
			: base(File.Exists)
		{
			string baseDir = HostingEnvironment.MapPath("~") ?? Directory.GetCurrentDirectory();
			foreach (var name in new[] { "aws.config", "jsonlogger.config" })
			{
				files.Add(new ConfigFile(name,
					Path.Combine(Path.Combine(baseDir, ConfigFileReloader.PrimaryConfigDir), name),
					Path.Combine(baseDir, name)));
			}
			ConfigFile = files[0];
		}

		public override string Name
		{
			get { return "SharedConfigSource"; }
		}

		public override List<ConfigFile> Files
		{
			get { return files; }
		}

		public override void DidReloadPrimary()
		{
		}

		public override void DidReloadBackup()
		{
		}
	}
}
