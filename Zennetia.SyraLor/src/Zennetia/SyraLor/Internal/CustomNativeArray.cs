/*
 * Attribute for a field that records a native type name and an array size as text; the int
 * constructor stores the number's decimal string (16 becomes "16"), and the other stores the given
 * macro text as is.
 */
namespace Zennetia.SyraLor.Internal
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    [Unobfuscated]
    class CustomNativeArray : System.Attribute
    {
        public string type;
        public string size;

        public CustomNativeArray(string type, int size)
        {
            this.type = type;
            this.size = size.ToString();
        }

        public CustomNativeArray(string type, string macroSizeDefinition)
        {
            this.type = type;
            this.size = macroSizeDefinition;
        }
    }
}
