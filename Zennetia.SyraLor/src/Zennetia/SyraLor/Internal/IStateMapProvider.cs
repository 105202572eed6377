namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Maps between abbreviated and long state names.
    /// </summary>
    public interface IStateMapProvider
    {
        /// <summary>
        /// Converts between short and long state names, in both directions.
        /// </summary>
        string GetLongState(string abbrev);
        string GetAbbrevState(string longT);
    }
}
