/*
 * Wraps a ReaderWriterLock that the caller already holds, so that disposing the scope, for example
 * at the end of a using block, releases it.
 */
using System;
using System.Threading;

namespace NativeInterop {
    class ReaderLockScope : IDisposable {
        ReaderWriterLock readerWriterLock;
        internal ReaderLockScope(ReaderWriterLock rwLock) {
            this.readerWriterLock = rwLock;
        }
        ~ReaderLockScope() {
        }
        public void Dispose() {
            // ReleaseLock drops all of the calling thread's holds on the lock at once, including
            // nested acquisitions.
            this.readerWriterLock.ReleaseLock();
            this.readerWriterLock = null;
        }
    }
}
