using System;
using System.IO;
using System.Runtime.InteropServices;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Transactional;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Routing.LinkEdit
{
    /// <summary>
    /// The link edits of a database compiled by the router into its own lookup table
    /// (LinkEditDatabase*), which a routing strategy uses through <see cref="RoutingStrategy.LinkEdits"/>.
    /// </summary>
    public class CompiledLinkEdits : IDisposable
    {
        /// <summary>Called by the compiler for each edit it cannot apply.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void WarningCallback([MarshalAs(UnmanagedType.LPStr)] string message);

        /// <summary>
        /// Called by the compiler for a polygon selection: the number of links inside the polygon
        /// (given as text) that it should add to the edit.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int PolygonQueryCallback([MarshalAs(UnmanagedType.LPStr)] string polygon, IntPtr context);

        // kept referenced while the compiler may call them
        private static readonly WarningCallback s_warning = OnWarning;
        private static readonly PolygonQueryCallback s_polygonQuery = OnPolygonQuery;

        private IntPtr unmanaged;

        private CompiledLinkEdits(IntPtr unmanaged)
        {
            this.unmanaged = unmanaged;
        }

        ~CompiledLinkEdits()
        {
            Dispose(false);
        }

        /// <summary>The native LinkEditDatabase*.</summary>
        internal IntPtr UnmanagedLinkEdits
        {
            get { return unmanaged; }
        }

        /// <summary>Compiles the link edits of a link edit database.</summary>
        internal static CompiledLinkEdits Compile(TransactionalRepository repository)
        {
            IntPtr native = NativeRouting2.LinkEditCreate();
            try
            {
                NativeRouting2.LinkEditBuild(native, repository.Native, s_warning, s_polygonQuery);
            }
            catch
            {
                NativeRouting2.LinkEditDelete(native);
                throw;
            }
            return new CompiledLinkEdits(native);
        }

        /// <summary>Compiles the link edits of the link edit database file at <paramref name="path"/>.</summary>
        internal static CompiledLinkEdits Create(string path)
        {
            using (var repository = new TransactionalRepository(path, true, FileAccess.Read))
                return Compile(repository);
        }

        /// <summary>The speed (km/h) the edits give a link in a direction; null when none applies.</summary>
        public int? GetSpeed(ulong linkId, TrafficDirectionType direction)
        {
            int speed;
            return NativeRouting2.LinkEditLookup(unmanaged, linkId, direction, out speed) != 0 ? speed : (int?)null;
        }

        private static void OnWarning(string message)
        {
            Log.Warn("Link edit: {0}", message);
        }

        private static int OnPolygonQuery(string polygon, IntPtr context)
        {
            // the compiler finds the links itself; a polygon it cannot read gets none
            return 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (unmanaged != IntPtr.Zero && Settings.LoadError == null)
                NativeRouting2.LinkEditDelete(unmanaged);
            unmanaged = IntPtr.Zero;
        }
    }
}
