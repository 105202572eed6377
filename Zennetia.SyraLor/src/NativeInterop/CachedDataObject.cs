namespace NativeInterop
{
    using System;

    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Concurrency;
    using Zennetia.SyraLor.Routing;

    /// <summary>
    /// A route matrix exposing the Contraction Hierarchy server settings.
    /// </summary>
    internal class CachedDataObject : RouteMatrix, IContractionHierarchySettings
    {
        /// <summary>
        /// Always uses the Default journal mode with no journal, cancel token or journal file. This passes the
        /// GeoStream constructor checks and gives the local backend a fresh token.
        /// </summary>
        internal CachedDataObject(RouteStop[] initialStops, RoutingStrategy strategy, string[] scripts)
            : base(initialStops, strategy, JournalMode.Default, string.Empty, null, scripts)
        {
        }

        /// <summary>
        /// String containing server hostname
        /// <para>Must point to the Contraction Hierarchy TCP server</para>
        /// </summary>
        /// <value> Contraction Hierarchy TCP server host name. </value>
        public string ContractionHierarchyServerHostName
        {
            // Forwards to whichever backend was chosen.
            get { return backend.ContractionHierarchyServerHostName; }
            set { backend.ContractionHierarchyServerHostName = value; }
        }

        /// <summary>
        /// Server port number
        /// </summary>
        /// <value> Contraction Hierarchy TCP server port number. </value>
        public int ContractionHierarchyServerPort
        {
            get { return backend.ContractionHierarchyServerPort; }
            set { backend.ContractionHierarchyServerPort = value; }
        }
    }
}
