using System;
using System.Threading;
namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Implement the asynchronous result design pattern for a function 
    /// that completes normally.
    /// This class cannot represent a function that behaves in other ways 
    /// (for example, that throws an exception).
    /// </summary>
    public class ThreadResult : IAsyncResult
    {
        bool m_completedSynchronously;
        ManualResetEvent m_waitHandle;
        AsyncCallback m_callback;
        Thread m_callingThread;
        object m_State;
        object _lock = new object();
        bool m_IsCompleted;

        /// <summary>
        /// Create the synchronization handle when you 
        /// create the ThreadResult object.
        /// </summary>
        public ThreadResult(AsyncCallback cb, object state)
        {
            m_completedSynchronously = false;
            AsyncState = state;
            m_waitHandle = new ManualResetEvent(false);
            m_callback = cb;
            m_callingThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Safe to call more than once; only the first call signals the wait handle and runs the
        /// callback. The unlocked check is a fast path, the check under the lock decides.
        /// </summary>
        public void Done()
        {
            if (IsCompleted)
            {
                return;
            }
            lock (_lock)
            {
                if (IsCompleted)
                {
                    return;
                }

                // Determine if the operation is completed synchronously,
                // and invoke the callback.
                m_completedSynchronously = Thread.CurrentThread == m_callingThread;
                // Set before the handle is signalled and the callback runs, so a waiter or a
                // callback that reads IsCompleted or CompletedSynchronously sees the finished state.
                this.IsCompleted = true;

                // Signal the waiting thread.
                m_waitHandle.Set();
                m_callback(this);
            }
        }

        // Implementation of the IAsyncResult interface
        public object AsyncState
        {
            get { return m_State; }
            private set
            {
                m_State = value;
            }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return m_waitHandle; }
        }

        public bool CompletedSynchronously
        {
            // Reports false until Done has run, even when Done will later run on the constructing
            // thread.
            get { return IsCompleted && m_completedSynchronously; }
        }

        public bool IsCompleted
        {
            get
            {
                return m_IsCompleted;
            }
            private set
            {
                m_IsCompleted = value;
            }
        }
    }
}
