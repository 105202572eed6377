using Unobfuscated = Zennetia.SyraLor.Internal.UnobfuscatedAttribute;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A class used when street search is performed
    /// </summary>
    [Unobfuscated]
    public class StreetSearchResult : Result<StreetData>
    { }

    /// <summary>
    /// A class used when region search is performed.
    /// </summary>
    [Unobfuscated]
    public class RegionSearchResult : Result<RegionData>
    { }
}
