/*
 * Attribute for a field that records a single native type name as a string.
 */
namespace Zennetia.SyraLor.Internal
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    [Unobfuscated]
    class CustomNativeType : System.Attribute
    {
        public string type;
        public CustomNativeType(string type)
        {
            this.type = type;
        }
    }
}
