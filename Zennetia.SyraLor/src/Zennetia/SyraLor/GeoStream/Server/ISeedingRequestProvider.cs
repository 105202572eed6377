using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Hands out seeding work one tile path at a time.
    /// </summary>
    public interface ISeedingRequestProvider
    {
        /// <summary>
        /// Getting the next tile request to process with the seeding client
        /// </summary>
        /// <returns>Relative tile request path</returns>
        /// <exception cref="ArgumentNullException">If no request to return because the provider is done</exception>
        string GetNextRequest();
    }
}
