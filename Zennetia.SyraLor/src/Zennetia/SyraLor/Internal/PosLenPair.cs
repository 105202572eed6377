/*
 * A byte position and byte length pair, each limited to 0 to 255.
 */
namespace Zennetia.SyraLor.Internal
{
    [MakeNativeStruct("posLenPair.h", "posLenPair")]
    [Unobfuscated]
    public struct PosLenPair
    {
        public byte pos;
        public byte len;
    }
}
