/*
 * Passes GBFS decompression straight to a native entry point, which writes into the caller's
 * destination buffer; the class holds no state.
 */
namespace NativeInterop
{
    using Zennetia.SyraLor.Internal;

    internal class GbfsCodec
    {
        #region Construction

        public GbfsCodec()
        {
        }

        #endregion

        #region Interface

        [Unobfuscated]
        internal static void GbfsDecompress(byte[] source, byte[] dest)
        {
            NativeMethods2.GBFSDecompress(source, dest);
        }

        #endregion
    }
}
