using Serialize = Zennetia.SyraLor.Internal.SerializeAttribute;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Represents a SyraLor Culture.
    /// </summary>
    [Zennetia.SyraLor.Internal.JSONSerializable]
    public class GBCulture
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GBCulture"/> class.
        /// </summary>
				public GBCulture() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GBCulture"/> class.
        /// </summary>
        /// <param name="cultureIetfLanguageTag">The culture IETF language tag.</param>
        /// <param name="cultureName">Name of the culture.</param>
				public GBCulture(string CultureIetfLanguageTag, string CultureName)
				{
					// The parameters share the properties' names, so `this.` is required. Without
					// it the assignment would write each parameter to itself and leave the
					// properties null.
					this.CultureIetfLanguageTag = CultureIetfLanguageTag;
					this.CultureName = CultureName;
				}

        /// <summary>
        /// Gets the culture IETF language tag.
        /// </summary>
        /// <value>The culture IETF language tag.</value>
        [Serialize]
        public string CultureIetfLanguageTag { get; internal set; }

        /// <summary>
        /// Gets the name of the culture.
        /// </summary>
        /// <value>The name of the culture.</value>
        [Serialize]
        public string CultureName { get; internal set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
				public override string ToString()
				{
					// This returns null when the culture was made with the parameterless
					// constructor and CultureName was never set.
					return CultureName;
				}

    }
}
