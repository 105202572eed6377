namespace Zennetia.SyraLor
{
    /// <summary>
    /// The resources of the built-in message bundles (LocalizedStrings.resx), read through
    /// ComponentResourceManager; "en_US" is the default English bundle.
    /// </summary>
    internal class LocalizedStrings
    {
    }
}
