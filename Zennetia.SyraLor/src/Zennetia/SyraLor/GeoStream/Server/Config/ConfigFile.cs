/*
 * Describes one config file by its data store name and its primary and backup paths on disk. It
 * also reports the UTC last-write time of each copy.
 */
using System;
using System.IO;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	[Unobfuscated]
	internal class ConfigFile
	{
		[Unobfuscated]
		public ConfigFile(string name, string primaryPath, string backupPath)
		{
			Name = name;
			PrimaryPath = primaryPath;
			BackupPath = backupPath;
		}

		[Unobfuscated]
		public string Name { get; private set; }

		[Unobfuscated]
		public string PrimaryPath { get; private set; }

		[Unobfuscated]
		public string BackupPath { get; private set; }

		[Unobfuscated]
		public DateTime LastPrimaryUpdateTime
		{
			get
			{
				// A missing file, including a null path, yields DateTime.MinValue, which the
				// config page prints as 0001-01-01T00:00:00.
				return File.Exists(PrimaryPath)
					? File.GetLastWriteTimeUtc(PrimaryPath)
					: DateTime.MinValue;
			}
		}

		[Unobfuscated]
		public DateTime LastBackupUpdateTime
		{
			get
			{
				return File.Exists(BackupPath)
					? File.GetLastWriteTimeUtc(BackupPath)
					: DateTime.MinValue;
			}
		}
	}
}
