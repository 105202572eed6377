/*
 * Attribute for a field that records a native name and a keepPrefix flag; the one-argument
 * constructor leaves keepPrefix at its default of false.
 */
namespace Zennetia.SyraLor.Internal
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    [Unobfuscated]
    class CustomNativeName : System.Attribute
    {
        public string name;
        public bool keepPrefix;

        public CustomNativeName(string name)
        {
            this.name = name;
        }

        public CustomNativeName(string name, bool keepPrefix)
        {
            this.name = name;
            this.keepPrefix = keepPrefix;
        }
    }
}
