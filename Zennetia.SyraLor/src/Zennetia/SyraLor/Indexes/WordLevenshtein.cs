/*
 * Wraps a native word-level Levenshtein automaton built from a query string, a maximum edit
 * distance and per-word costs for missing and extra words, and scores other strings against it.
 * The native handle lives in c_automaton from construction until Dispose or the finalizer frees
 * it. Each string passed to native code is first copied into a temporary native buffer, and that
 * buffer is freed right after the call.
 */
using System;
using NativeInterop;

namespace Zennetia.SyraLor.Indexes
{
    public class WordLevenshtein : IDisposable
    {
        private IntPtr c_automaton = IntPtr.Zero;

        public WordLevenshtein(string query, int maxEditDistance, int missingWordCost, int extraWordCost)
        {
            // maxEditDistance must be at least 1, while both word costs may be 0; the checks run
            // before any native memory is taken.
            if(maxEditDistance <= 0)
            {
                throw new ArgumentOutOfRangeException("maxEditDistance", "maxEditDistance should be greater than zero");
            }

            if(missingWordCost < 0)
            {
                throw new ArgumentOutOfRangeException("missingWordCost", "missingWordCost shouldn't be negative");
            }

            if(extraWordCost < 0)
            {
                throw new ArgumentOutOfRangeException("extraWordCost", "extraWordCost shouldn't be negative");
            }

            IntPtr raw_query = IntPtr.Zero;

            // The query buffer is needed only for the create call, and finally frees it whether
            // creation succeeds or throws.
            try
            {
                raw_query = NativeMemory.AllocString(query);
                c_automaton = NativeMethods2.CreateWordLevenshtein(raw_query, maxEditDistance,
                                                                                                missingWordCost,
                                                                                                extraWordCost);
            }
            finally
            {
                NativeMemory.Free(raw_query);
            }
        }

        /// <summary>
        /// Raw pointer for other internal callers; it reads IntPtr.Zero after Dispose.
        /// </summary>
        internal IntPtr Handle
        {
            get { return c_automaton; }
        }

        /// <summary>
        /// Each call allocates and frees its own native copy of test and scores it with this
        /// instance's automaton handle.
        /// </summary>
        public int GetDistance(string test)
        {
            IntPtr raw_test = IntPtr.Zero;

            try
            {
                raw_test = NativeMemory.AllocString(test);
                return NativeMethods2.WordLevenshteinGetDistance(c_automaton, raw_test);
            }
            finally
            {
                NativeMemory.Free(raw_test);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Destroys the levenshtein automaton
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once the automaton has been freed explicitly, the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Zeroing the handle after freeing makes repeat Dispose calls and the finalizer do
            // nothing, so the native automaton is freed once.
            if (c_automaton != IntPtr.Zero)
            {
                NativeMethods2.FreeWordLevenshtein(c_automaton);
                c_automaton = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Frees the native automaton if the object is collected without Dispose having been
        /// called.
        /// </summary>
        ~WordLevenshtein()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
