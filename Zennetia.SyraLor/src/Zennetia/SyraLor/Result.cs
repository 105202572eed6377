using Unobfuscated = Zennetia.SyraLor.Internal.UnobfuscatedAttribute;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A generic class containing the results of a search
    /// </summary>
    /// <typeparam name="ResultElementT">A <see cref="StreetData"/> or <see cref="RegionData"/> depending on type of search</typeparam>
    [Unobfuscated]
    public class Result<ResultElementT>
    {
        /// <summary>
        /// An array containing the results of the search
        /// </summary>
        [Unobfuscated]
        public ResultElementT[] Results { get; internal set; }
        /// <summary>
        /// The status of the search
        /// </summary>
        [Unobfuscated]
        public SearchResult Status { get; internal set; }
    }
}
