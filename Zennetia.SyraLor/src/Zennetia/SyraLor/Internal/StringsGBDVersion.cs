/*
 * A version pair, major and minor, each an unsigned 16-bit number.
 */
namespace Zennetia.SyraLor.Internal
{
    [MakeNativeStruct("stringGBDVersion.h", "StringGBDVersion")]
    [Unobfuscated]
    public struct StringsGBDVersion
    {
        public ushort major;
        public ushort minor;
    }
}
