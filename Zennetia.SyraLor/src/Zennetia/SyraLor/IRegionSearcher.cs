using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Used to search for a region's name or gid.
    /// </summary>
    [Unobfuscated]
    public interface IRegionSearcher
    {
        /// <summary>
        /// Returns a list of possible searches in a level, and the state of the search.
        /// If it returns there were too many results, NO states were returned, but the result
        /// will say there were too many. 
        /// </summary>
        /// <returns>A list of possible searches in a level, and the state of the search.</returns>
        [Unobfuscated]
        RegionSearchResult GetRegions(int level, string searchstring);

        /// <summary>
        /// Returns all regions in the specified level (level>1). Level 1 isn't going to work.
        /// </summary>
        /// <returns>A list of possible searches in a level, and the state of the search.</returns>
        RegionSearchResult GetRegions(int level);
    }
}
