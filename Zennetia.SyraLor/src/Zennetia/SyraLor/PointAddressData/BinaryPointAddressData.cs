using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.PointAddressData
{
    /// <summary>
    /// Checks against the point address data of a repository.
    /// </summary>
    internal static class BinaryPointAddressData
    {
        /// <summary>
        /// The longest house number the point address tries hold.
        /// </summary>
        private const int MaxStreetNumberLength = 10;

        /// <summary>
        /// Whether the text can be the house number of a point address: it starts with a digit
        /// and holds only letters, digits and the separators "/", "-" and ".", for example "12a",
        /// "12/3" or "4-6b".
        /// </summary>
        internal static bool IsPossibleStreetNumber(LocalRepository repository, string text)
        {
            if (repository == null || string.IsNullOrEmpty(text) || text.Length > MaxStreetNumberLength || !char.IsDigit(text[0]))
                return false;
            foreach (char c in text)
            {
                if (!char.IsLetterOrDigit(c) && c != '/' && c != '-' && c != '.')
                    return false;
            }
            return true;
        }
    }
}
