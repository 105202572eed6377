namespace NativeInterop
{
    /// <summary>
    /// Cancels geocoding searches. Each call to Cancel() cancels every token handed out
    /// before it, and tokens handed out afterwards start uncancelled.
    /// </summary>
    internal class GeocodingCancellation
    {
        private readonly object syncRoot = new object();
        private CancelToken current = new CancelToken();

        /// <summary>
        /// Cancels all tokens created so far.
        /// </summary>
        public void Cancel()
        {
            lock (syncRoot)
            {
                current.Cancel();
                current = new CancelToken();
            }
        }

        /// <summary>
        /// Returns a token which is cancelled by the next call to Cancel().
        /// </summary>
        public CancelToken CreateToken()
        {
            lock (syncRoot)
            {
                return current;
            }
        }

        /// <summary>
        /// Same as CreateToken.
        /// </summary>
        public CancelToken GetToken()
        {
            return CreateToken();
        }

        /// <summary>
        /// The token passed to a search, polled by the search to see if it must stop.
        /// </summary>
        internal class CancelToken
        {
            private volatile bool cancelled;

            public bool IsCancelled
            {
                get { return cancelled; }
            }

            public void Cancel()
            {
                cancelled = true;
            }
        }
    }
}
