/*
 * Adds return requests to the cancellation token. It writes the ReturnAfterCancel code into the
 * token's native flag, records the request in a managed field and raises the cancelled handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace NativeInterop
{
    internal class NativeCancellationToken : Zennetia.SyraLor.Concurrency.CancellationToken
    {
        private bool returnRequested;
        public NativeCancellationToken()
        {
        }

        internal override bool IsReturnRequested()
        {
            lock (SyncRoot) {
                return returnRequested;
            }
        }

        internal override void RequestReturn()
        {
            lock (SyncRoot) {
                // After Dispose the native flag is freed, so only the managed field is updated and
                // the handler still runs; all of this happens under SyncRoot.
                if (!disposed) {
                    WriteReturnFlag();
                }
                returnRequested = true;
                if (CancelledHandler != null) {
                    CancelledHandler(null, null);
                }
            }
        }

        private void WriteReturnFlag()
        {
            Marshal.WriteInt32(NativeFlagPointer, Convert.ToInt32(Zennetia.SyraLor.Concurrency.CancellationType.ReturnAfterCancel));
        }
    }
}
