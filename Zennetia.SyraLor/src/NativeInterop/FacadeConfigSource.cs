/*
 * Describes the facade settings file to the config-reloading base class, which is given
 * FacadeSettings.TryLoadSettings as its loader. The file has a primary copy in the reloader's
 * primary config directory and a backup copy under the data set root directory. The two overrides
 * only log which copy loaded and its path.
 */
namespace NativeInterop {
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.GeoStream.Server.Config;
    using Zennetia.SyraLor.GeoStream.Server.Facade;

    internal class FacadeConfigSource : ConfigSource {
        internal const string ConfigFileName = "facade.config";

        public FacadeConfigSource() : base(FacadeSettings.TryLoadSettings) {
            ConfigFile = new ConfigFile(
                name: ConfigFileName,
                primaryPath: System.IO.Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
                backupPath: System.IO.Path.Combine(DataSetRegistry.RootDirectory, ConfigFileName));
        }

        public override string Name {
            get {
                return "GeoStreamFacadeConfigSource";
            }
        }

        public override void DidReloadPrimary() {
            GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary facade config file {0}", ConfigFile.PrimaryPath);
        }

        public override void DidReloadBackup() {
            GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup facade supplement config file {0}", ConfigFile.BackupPath);
        }
    }
}
