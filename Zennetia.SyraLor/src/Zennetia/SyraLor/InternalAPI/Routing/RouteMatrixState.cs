namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// The state of a route matrix.
    /// </summary>
    public enum RouteMatrixState
    {
        /// <summary>
        /// The values start at 1, so a zeroed RouteMatrixState matches neither member.
        /// </summary>
        Ready = 1,
        Busy = 2
    }
}
