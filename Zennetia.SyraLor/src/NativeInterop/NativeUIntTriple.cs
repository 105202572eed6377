/*
 * Three consecutive 32-bit unsigned fields, 12 bytes in sequential layout.
 */
namespace NativeInterop
{
    internal struct NativeUIntTriple
    {
        public uint Alpha;
        public uint Beta;
        public uint Gamma;
    }
}
