namespace Zennetia.SyraLor.GeoStream.Server.Config
{
    /// <summary>
    /// Outcome of a configuration reload; Failure is 0 and so is the default value.
    /// </summary>
    public enum ReloadResult
    {
        /// <summary> The configuration file could not be loaded.
        /// </summary>
        Failure,

        /// <summary> The new configuration file was invalid (usually because there was
        /// a syntax error) and the server fell back to the previous working
        /// configuration.
        /// </summary>
        ReloadedBackup,

        /// <summary> The configuration file was changed and successfully loaded.
        /// </summary>
        ReloadedPrimary
    }
}
