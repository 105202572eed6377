namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Compares two tokens of a given category.
    /// </summary>
    public interface ITokenComparator
    {
        /// <summary>
        /// Compares two tokens using the rules of the given category.
        /// </summary>
        bool AreEqual(string category, string token1, string token2);
    }
}
