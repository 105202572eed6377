/*
 * Computes a value once from a factory and hands it to any number of callers, either by blocking
 * or through the begin/end pattern. A Deferred signals when the value, or the factory's failure,
 * is ready.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    internal class AsyncLazyValue<TValue>
    {
        private bool hasValue;
        private TValue value;
        private Function<TValue> valueFactory;
        private Deferred ready;
        private Exception error;
        internal AsyncLazyValue(Function<TValue> factory)
        {
            valueFactory = factory;
            ready = new Deferred();
        }

        internal TValue Get()
        {
            return EndGet(BeginGet(null, null));
        }

        internal System.IAsyncResult BeginGet(AsyncCallback callback, object state)
        {
            if (hasValue) {
                return ready.BeginWait(callback, state);
            }

            // Taking the factory and nulling it under the lock means only the first caller runs
            // it; later callers find null and just wait on ready.
            Function<TValue> pendingFactory;
            lock (this) {
                pendingFactory = valueFactory;
                valueFactory = null;
            }

            if (pendingFactory != null) {
                try {
                    value = pendingFactory();
                    hasValue = true;
                } catch (Exception e) {
                    error = e;
                    throw;
                } finally {
                    ready.Set();
                }
            }

            return ready.BeginWait(callback, state);
        }

        internal TValue EndGet(IAsyncResult asyncResult)
        {
            ready.EndWait(asyncResult);
            if (error != null) {
                throw new InvalidOperationException("The value factory failed.", error);
            }
            return value;
        }
    }
}
