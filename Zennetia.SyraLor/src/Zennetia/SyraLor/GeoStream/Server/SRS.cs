namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Supported spatial reference systems
    /// </summary>
    public enum SRS
    {
        /// <summary>
        /// None is 0, so an uninitialized SRS reads as None.
        /// </summary>
        None = 0,
        EPSG4326 = 1,
        EPSG3857 = 2,
        EPSG3395 = 3,
    }
}
