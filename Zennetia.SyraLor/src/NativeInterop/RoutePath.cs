/*
 * Holds one decoded route: its points and its time and distance cost, plus optional link ids and
 * functional classes.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

namespace NativeInterop
{
    internal class RoutePath
    {
        public LatLon[] Points { get; internal set; }

        internal Cost Cost { get; set; }

        internal ulong[] LinkIds { get; set; }

        internal string[] FunctionalClasses { get; set; }
    }
}
