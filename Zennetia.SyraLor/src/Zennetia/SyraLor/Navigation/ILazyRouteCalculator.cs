namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// Describes a route calculator that can calculate a fixed size amount of work in a single call to DescribeNext.
    /// </summary>
    public interface ILazyRouteCalculator : IRouteCalculator
    {
        /// <summary>
        /// Progress the calculation of the route by a fixed amount of work.
        /// </summary>
        /// <returns>True if the if the calculation is complete.</returns>
        bool DescribeNext();
        
        /// <summary>
        /// Returns whether the calculation is complete.
        /// </summary>
        bool Completed { get; }

        /// <summary>
        /// Returns whether the route is considered to be legal.
        /// </summary>
        bool IsRouteLegal();
    }
}
