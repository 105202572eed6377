using System;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// This is the interface that is implemented by route matrices
    /// that calculate their rows one at a time.
    /// </summary>
    public interface IRowCalculator
    {
        /// <summary>
        /// Raised once for each row as it is finished, so a caller can read results before the
        /// whole matrix is done.
        /// </summary>
        event EventHandler<RowCalculatedEventArgs> RowCalculated;
    }   
}
