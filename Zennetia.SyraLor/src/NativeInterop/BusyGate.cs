/*
 * Gives one thread at a time a disposable lock without waiting. Another thread that tries to enter
 * gets a new TException thrown instead of blocking, and disposing the returned handle releases the
 * monitor.
 */
using System;
using System.Threading;
using Zennetia.SyraLor.Concurrency;

namespace NativeInterop
{
    internal class BusyGate<TException> where TException : Exception
    {
        private bool held;
        public BusyGate()
        {
        }

        public bool IsLocked {
            get {
                // The barrier lets other threads read a current IsLocked without taking the monitor.
                Thread.MemoryBarrier();
                return this.held;
            }
            private set {
                this.held = value;
            }
        }

        public IDisposable Lock()
        {
            // Monitor is reentrant, so the thread already holding the gate succeeds here again.
            // TException needs a public parameterless constructor for Activator.CreateInstance.
            if (Monitor.TryEnter(this)) {
                this.IsLocked = true;
                return new ActionDisposable(new Action(this.Release));
            }

            throw Activator.CreateInstance<TException>();
        }

        /// <summary>
        /// Monitor.Exit must run on the thread that called Lock, so the handle has to be disposed
        /// on that thread.
        /// </summary>
        private void Release()
        {
            this.IsLocked = false;
            Monitor.Exit(this);
        }

        private class ActionDisposable : IDisposable
        {
            private Action onDispose;
            public ActionDisposable(Action action)
            {
                this.onDispose = action;
            }

            public void Dispose()
            {
                this.onDispose();
            }
        }
    }
}
