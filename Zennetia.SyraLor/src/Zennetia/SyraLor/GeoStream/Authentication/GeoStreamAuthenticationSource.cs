using System.Collections.Generic;
using System.Configuration;
using System.IO;
using NativeInterop;
using Zennetia.SyraLor.GeoStream.Server.Config;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// The auth, user info and friends files of the server (names from the appSettings AuthFile,
	/// UserInfoFile and FriendsFile), primary copies in the shared config directory and backups in
	/// the data set root. Reloading them reloads the users.
	/// </summary>
	internal class GeoStreamAuthenticationSource : ConfigSource, IAuthenticationSource
	{
		readonly ConfigFile authFile;
		readonly ConfigFile userInfoFile;
		readonly ConfigFile friendsFile;
		readonly List<ConfigFile> files = new List<ConfigFile>();

		public GeoStreamAuthenticationSource()
			: base(path => File.Exists(path))
		{
			authFile = Create("AuthFile", "Auth.xml");
			userInfoFile = Create("UserInfoFile", "UserInfo.gbfs");
			friendsFile = Create("FriendsFile", "Friends.gbfs");
			ConfigFile = authFile;
		}

		ConfigFile Create(string key, string defaultName)
		{
			var name = ConfigurationManager.AppSettings[key] ?? defaultName;
			var file = new ConfigFile(name,
				Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, name),
				Path.Combine(DataSetRegistry.RootDirectory, name));
			files.Add(file);
			return file;
		}

		public override string Name
		{
			get { return "GeoStreamAuthenticationSource"; }
		}

		public override List<ConfigFile> Files
		{
			get { return files; }
		}

		public override ReloadResult TryReload()
		{
			base.TryReload();
			return ServerAuthenticator.ReloadUsers();
		}

		public string AuthFile { get { return authFile.PrimaryPath; } }
		public string UserInfoFile { get { return userInfoFile.PrimaryPath; } }
		public string FriendsFile { get { return friendsFile.PrimaryPath; } }
		public string BackupAuthFile { get { return authFile.BackupPath; } }
		public string BackupUserInfoFile { get { return userInfoFile.BackupPath; } }
		public string BackupFriendsFile { get { return friendsFile.BackupPath; } }

		public override void DidReloadPrimary()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary authentication files {0}", AuthFile);
		}

		public override void DidReloadBackup()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup authentication files {0}", BackupAuthFile);
		}
	}
}
