/*
 * Implements a one-shot signal with continuations. Set marks it done, signals a shared
 * ManualResetEvent and runs the queued callbacks outside the lock. BeginWait and EndWait expose
 * the signal as IAsyncResult, Defer queues a callback or runs it at once if already set, and
 * DeferAlways queues one for the next Set. The flag never resets.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zennetia.SyraLor.Concurrency
{
    public class Deferred
    {
        public delegate void DeferredAction();

        public delegate void ExceptionHandler(Exception ex);

        private bool isSet;
        private List<DeferredAsyncResult> continuations;
        /// <summary>
        /// Every IAsyncResult handed out shares this one event, so EndWait and Wait block until the
        /// first Set and return at once afterwards.
        /// </summary>
        private ManualResetEvent waitHandle;
        public Deferred()
        {
            waitHandle = new ManualResetEvent(false);
            continuations = new List<DeferredAsyncResult>();
        }

        public IAsyncResult BeginWait(AsyncCallback callback, object state)
        {
            var result = new DeferredAsyncResult {
                Callback = callback,
                AsyncState = state,
                AsyncWaitHandle = waitHandle
            };

            lock (this) {
                // If already set, the result completes synchronously and its callback runs right
                // here, on the caller's thread and still inside the lock.
                if (isSet) {
                    result.IsCompleted = true;
                    result.CompletedSynchronously = true;
                    if (result.Callback != null) {
                        result.Callback(result);
                    }
                }
                else if (result.Callback != null) {
                    continuations.Add(result);
                }
            }

            return result;
        }

        public void EndWait(IAsyncResult res)
        {
            res.AsyncWaitHandle.WaitOne();
        }

        public void Wait()
        {
            waitHandle.WaitOne();
        }

        public void Defer(DeferredAction action)
        {
            BeginWait(
                asyncResult =>
                    {
                        // EndWait returns at once here, since this callback only runs after the
                        // event is set.
                        EndWait(asyncResult);
                        action();
                    }, null);
        }

        public void Defer(ExceptionHandler onException, DeferredAction action)
        {
            Defer(
                () => {
                    try {
                        action();
                    }
                    catch (Exception ex) {
                        onException(ex);
                    }
                });
        }

        /// <summary>
        /// Unlike Defer, this never checks isSet: the callback always waits for the next Set call,
        /// so after the first Set it runs only if Set is called again.
        /// </summary>
        public void DeferAlways(DeferredAction action)
        {
            lock (this) {
                continuations.Add(
                    new DeferredAsyncResult { Callback = asyncResult => action() });
            }
        }

        public void DeferAlways(ExceptionHandler onException, DeferredAction action)
        {
            DeferAlways(
                () => {
                    try {
                        action();
                    }
                    catch (Exception ex) {
                        onException(ex);
                    }
                });
        }

        public void Set()
        {
            List<DeferredAsyncResult> continuationsToBeInvoked = null;

            lock (this) {
                foreach (var continuation in continuations) {
                    continuation.IsCompleted = true;
                }

                // Repeated Set calls leave the event signalled but still run callbacks added since
                // the last call.
                if (!isSet) {
                    isSet = true;
                    waitHandle.Set();
                }

                // The list is swapped out under the lock and walked outside it. A callback that
                // registers more work therefore cannot alter the list being walked, and other
                // threads are not held by the lock while callbacks run.
                continuationsToBeInvoked = continuations;
                continuations = new List<DeferredAsyncResult>();
            }

            foreach (var continuation in continuationsToBeInvoked) {
                continuation.Callback(continuation);
            }
        }

        private class DeferredAsyncResult : IAsyncResult
        {
            private AsyncCallback callback;
            private object asyncState;
            private WaitHandle asyncWaitHandle;
            private bool completedSynchronously;
            private bool isCompleted;
            public DeferredAsyncResult()
            {
            }

            public AsyncCallback Callback {
                get {
                    return callback;
                }

                set {
                    callback = value;
                }
            }

            public object AsyncState {
                get {
                    return asyncState;
                }

                set {
                    asyncState = value;
                }
            }

            public WaitHandle AsyncWaitHandle {
                get {
                    return asyncWaitHandle;
                }

                set {
                    asyncWaitHandle = value;
                }
            }

            public bool CompletedSynchronously {
                get {
                    return completedSynchronously;
                }

                set {
                    completedSynchronously = value;
                }
            }

            public bool IsCompleted {
                get {
                    return isCompleted;
                }

                set {
                    isCompleted = value;
                }
            }
        }
    }
}
