/*
 * Groups four PosLenPair fields, prefix, typBef, typAft and suffix. Each holds a byte position and
 * a byte length, so every offset and length stays within 0 to 255.
 */
namespace Zennetia.SyraLor.Internal
{
    [Unobfuscated]
    [MakeNativeStruct("moreNameInfo.h", "MoreNameInfo")]
    public struct MoreNameInformation
    {
        [CustomNativeType("posLenPair")]
        public PosLenPair prefix;
        [CustomNativeType("posLenPair")]
        public PosLenPair typBef;
        [CustomNativeType("posLenPair")]
        public PosLenPair typAft;
        [CustomNativeType("posLenPair")]
        public PosLenPair suffix;
    }
}
