using System.Data;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Refreshable dataset with helper extensions.
    /// For any component that uses a Refreshable dataset, it should inherit from this for compatibility sake.
    /// </summary>
    public abstract class DynamicDataSet : DataSet
    {
        /// <summary>
        /// Returns a bool indicating whether a refresh operation is possible.
        /// </summary>
        /// <returns></returns>
        protected internal abstract bool IsRefreshAvailable();
        /// <summary>
        /// Causes the refresh operation to run if IsRefreshAvailable() returns true.
        /// </summary>
        protected internal abstract void Refresh();
    }
}
