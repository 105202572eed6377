using System;
using System.Threading;

namespace Zennetia.SyraLor.Concurrency
{
    /// <summary>
    /// The result of an asynchronous operation. The operation is started by Begin on the thread
    /// pool and completes when it calls SetResult or SetException, possibly later on another thread.
    /// </summary>
    public class AsyncResult<T> : IAsyncResult
    {
        private readonly AsyncCallback callback;
        private readonly object asyncState;
        private readonly object syncRoot = new object();
        private ManualResetEvent waitHandle;
        private volatile bool isCompleted;
        private bool completedSynchronously;
        private T result;
        private Exception exception;

        private AsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.asyncState = state;
        }

        /// <summary>
        /// Starts the work on the thread pool. The work completes the result by calling
        /// SetResult or SetException; an exception thrown by the work completes it too.
        /// </summary>
        public static AsyncResult<T> Begin(AsyncCallback callback, object state, Action<AsyncResult<T>> work)
        {
            var asyncResult = new AsyncResult<T>(callback, state);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    work(asyncResult);
                }
                catch (Exception e)
                {
                    asyncResult.SetException(e);
                }
            });
            return asyncResult;
        }

        public void SetResult(T value)
        {
            Complete(value, null);
        }

        public void SetException(Exception e)
        {
            Complete(default(T), e);
        }

        private void Complete(T value, Exception e)
        {
            lock (syncRoot)
            {
                // Only the first completion counts.
                if (isCompleted)
                    return;
                result = value;
                exception = e;
                isCompleted = true;
                if (waitHandle != null)
                    waitHandle.Set();
            }
            if (callback != null)
                callback(this);
        }

        /// <summary>
        /// Waits for the operation and returns its result, or throws its exception.
        /// </summary>
        public T Result
        {
            get
            {
                AsyncWaitHandle.WaitOne();
                if (exception != null)
                    throw exception;
                return result;
            }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (syncRoot)
                {
                    if (waitHandle == null)
                        waitHandle = new ManualResetEvent(isCompleted);
                    return waitHandle;
                }
            }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }
    }

    /// <summary>
    /// The result of an operation that completed at once.
    /// </summary>
    public class SyncResult<T> : IAsyncResult
    {
        private readonly object asyncState;
        private readonly T result;
        private ManualResetEvent waitHandle;

        public SyncResult(AsyncCallback callback, object state, T result)
        {
            this.asyncState = state;
            this.result = result;
            if (callback != null)
                callback(this);
        }

        public T Result
        {
            get { return result; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (waitHandle == null)
                    waitHandle = new ManualResetEvent(true);
                return waitHandle;
            }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }
    }
}
