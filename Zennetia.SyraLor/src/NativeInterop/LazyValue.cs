namespace NativeInterop
{
    using System;
    using Zennetia.SyraLor.Util;

    /// <summary>
    /// Holds a value that is created on first access.
    /// </summary>
    internal class LazyValue<T> where T : class
    {
        private T value;
        private Function<T> factory;

        public LazyValue()
        {
            // Creation goes through Activator.CreateInstance, so T needs a public parameterless
            // constructor or the first read of Value throws.
            factory = () => (T)Activator.CreateInstance(typeof(T));
        }

        public LazyValue(Function<T> factory)
        {
            this.factory = factory;
        }

        public LazyValue(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get
            {
                // A non-null factory means the value is not yet created; clearing it means even a
                // null result is never recomputed.
                if (factory != null)
                {
                    value = factory();
                    factory = null;
                }
                return value;
            }
        }
    }
}
