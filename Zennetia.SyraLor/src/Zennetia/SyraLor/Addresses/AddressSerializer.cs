using System.Linq;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// The format type of the address to split into different classes.
    /// </summary>
    [Unobfuscated]
    internal enum AddressFormatType
    {
        /// <summary>
        /// Member names are kept unrenamed, so they can be matched by name; renaming one changes
        /// the external form.
        /// </summary>
        ShortLine,
        ShortLineWithCity,
        LongLine,
        LongLineWithCountry,
        Lines,
        LinesWithCountry,
    }

    /// <summary>
    /// Serializes and Deserializes <see cref="IStructuredAddressData"/> objects.
    /// </summary>
    public interface IAddressSerializer
    {
        /// <summary>
        /// Will serialize any address to an xml string.
        /// </summary>
        /// <param name="address">The address to serialize.</param>
        /// <returns>An xml string containing the serialized form of the address.</returns>
        string ToDataBaseString(IStructuredAddressData address);

        /// <summary>
        /// Converts from the database form back to a StructuredAddress.
        /// </summary>
        /// <param name="address">The string from the database.</param>
        /// <returns>A StructuredAddress object.</returns>
        IStructuredAddressData FromDatabaseString(string address);
    }
}
