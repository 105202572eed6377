/*
 * Declares private delegate signatures for native calls, each reporting failure through an out
 * GBError plus an out pointer to an error message.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal partial class NativeMethods2
    {
        private delegate void AddressAction(ref GBMarshalHelper.gb_address address, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The raw byte pointer requires callers to keep the buffer fixed in memory during the
        /// call.
        /// </summary>
        private unsafe delegate int SyraLorFileContainsDelegate(byte* _file, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// TypeName attributes label the native types behind the long and ulong outputs.
        /// </summary>
        private delegate void FindLinkWithStreetNumberInvoker(FeatureInfo featureInfo, LatLon point, UInt32 streetNumber,
            [TypeName("int64")] out long distanceToLinkWithNumber,
            [TypeName("LINKID")] out ulong linkIdWithStreetNumber,
            out GBError delegateError, out IntPtr delegateErrorMessage);
    }
}
