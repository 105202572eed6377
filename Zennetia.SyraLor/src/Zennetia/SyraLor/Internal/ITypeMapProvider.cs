namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Maps between abbreviated and long type names.
    /// </summary>
    public interface ITypeMapProvider
    {
        /// <summary>
        /// Converts between short and long type names, in both directions.
        /// </summary>
        string GetLong(string abbrev);
        string GetAbbrev(string longT);
    }
}
