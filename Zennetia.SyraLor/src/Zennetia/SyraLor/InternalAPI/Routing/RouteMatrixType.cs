namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// The kinds of route matrix.
    /// </summary>
    public enum RouteMatrixType
    {
        /// <summary>
        /// NoMatrix is 0, so it is the value of a RouteMatrixType that was never set.
        /// </summary>
        NoMatrix = 0,
        FileMatrix = 1,
        ContractionHierarchyMatrix = 2,
        MultiThreadMatrix = 3
    }
}
