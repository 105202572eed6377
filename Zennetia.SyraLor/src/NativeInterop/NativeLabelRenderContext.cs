/*
 * Keeps track of where map labels have been placed using two native masks, a primary and an
 * overlay. Before a label area is marked as taken, native routines are asked whether a rotated
 * rectangle, with a buffer around it, still fits. The masks either come from a caller-supplied
 * handle set or are created here at the map's size. Testing and placing both throw once the mode
 * is PostLabelling. CanReuse and Reset let one context serve a later map of the same size.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop {
    internal class NativeLabelRenderContext : RenderContext {

        /// <summary>
        /// Primary mask handle. It is set to zero once the masks this instance created are
        /// destroyed.
        /// </summary>
        private IntPtr labelGraphics;
        private IntPtr overlayLabelGraphics;
        private RenderMode mode;
        internal RasterMap labelStore;
        private Size size;
        private IMap map;
        /// <summary>
        /// True only when this instance created its own masks. Masks borrowed from a handle set are
        /// never destroyed here.
        /// </summary>
        private bool disposeGraphics;
        private bool disposed;

        /// <summary>
        /// Borrows both masks from the handles, so disposeGraphics stays false and disposal leaves
        /// them alone.
        /// </summary>
        internal NativeLabelRenderContext(IMap map, NativeMapperHandle handles) {
            Debug.Assert(map != null);
            this.map = map;
            this.labelGraphics = handles.Mask;
            this.overlayLabelGraphics = handles.Overlay;
            mode = RenderMode.PreLabelling;
            size = map.Size;
        }

        internal NativeLabelRenderContext(IMap map) {
            this.map = map;
            // Both masks are created at the map's current size, which is also stored for the size
            // check in CanReuse.
            this.labelGraphics = NativeMethods2.GBCreateMask(map.Size.Width, map.Size.Height);
            this.overlayLabelGraphics = NativeMethods2.GBCreateMask(map.Size.Width, map.Size.Height);
            disposeGraphics = true;
            mode = RenderMode.PreLabelling;
            size = map.Size;
        }

        /// <summary>
        /// Frees masks this instance created if Dispose was never called.
        /// </summary>
        ~NativeLabelRenderContext() {
            if (!disposed) {
                Dispose(false);
            }
        }

        #region Graph properties
        public override IMap Map {
            get { return map; }
        }

        public override RenderMode Mode {
            get {
                return mode;
            }
            set {
                mode = value;
            }
        }
        #endregion

        void DisposeGraphicses() {
            // Both handles are set to zero after destruction, so a repeated call does nothing.
            if (labelGraphics != IntPtr.Zero && disposeGraphics) {
                NativeMethods2.GBDestroyMask(labelGraphics);
                labelGraphics = IntPtr.Zero;
                NativeMethods2.GBDestroyMask(overlayLabelGraphics);
                overlayLabelGraphics = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns false if the repository is unavailable or the new map's size differs from the
        /// stored one. Otherwise it adopts the new map but keeps the masks, so earlier placements
        /// remain until Reset is called.
        /// </summary>
        internal override bool CanReuse(IMap map) {
            if (!Repository.IsAvailable) {
                return false;
            }
            //If the map is not the same size (because of rotation) don't use it
            if (!size.Equals(map.Size)) {
                return false;
            }
            this.map = map;
            return true;
        }

        internal override void Reset() {
            // Skipped when the masks have already been destroyed and the handle is zero.
            if (labelGraphics != IntPtr.Zero) {
                NativeMethods2.GBResetMask(labelGraphics);
                NativeMethods2.GBResetMask(overlayLabelGraphics);
            }
        }

        #region Test for/Place labels
        public override bool Test(Rectangle rect, int buffer, double angle, RenderMask which) {
            return Test(rect.X, rect.Y, rect.Width, rect.Height, buffer, angle, which);
        }

        public override bool Test(Rectangle rect, int buffer, double angle) {
            return Test(rect, buffer, angle, RenderMask.Primary);
        }

        /// <summary>
        /// The RenderMask value acts as a set of flags. If both Primary and Overlay are set, the
        /// result is true when either mask accepts the area. For example, if the primary mask
        /// rejects and the overlay accepts, the result is true. If neither flag is set, the result
        /// is false.
        /// </summary>
        public override bool Test(int x, int y, int width, int height, int buffer, double angle, RenderMask which) {
            if (mode == RenderMode.PostLabelling) {
                throw new MapLabelException("Cannot test label positions after labelling");
            }
            bool labelFits = false;
            if ((which & RenderMask.Primary) != 0) {
                labelFits |= NativeMethods2.GBMaskTry(labelGraphics, x, y, width, height, buffer, angle) != 0;
            }
            if ((which & RenderMask.Overlay) != 0) {
                labelFits |= NativeMethods2.GBMaskTry(overlayLabelGraphics, x, y, width, height, buffer, angle) != 0;
            }
            return labelFits;
        }

        public override bool Test(int x, int y, int width, int height, int buffer, double angle) {
            return Test(x, y, width, height, buffer, angle, RenderMask.Primary);
        }

        public override void Place(Rectangle rect, int buffer, double angle, RenderMask which) {
            Place(rect.X, rect.Y, rect.Width, rect.Height, buffer, angle, which);
        }

        public override void Place(Rectangle rect, int buffer, double angle) {
            Place(rect, buffer, angle, RenderMask.Primary);
        }

        /// <summary>
        /// Marks the area as taken in each selected mask without checking whether it fits.
        /// </summary>
        public override void Place(int x, int y, int width, int height, int buffer, double angle, RenderMask which) {
            if (mode == RenderMode.PostLabelling) {
                throw new MapLabelException("Cannot place labels after labelling");
            }
            if ((which & RenderMask.Primary) != 0) {
                NativeMethods2.GBMaskPlace(labelGraphics, x, y, width, height, buffer, angle);
            }

            if ((which & RenderMask.Overlay) != 0) {
                NativeMethods2.GBMaskPlace(overlayLabelGraphics, x, y, width, height, buffer, angle);
            }
        }

        public override void Place(int x, int y, int width, int height, int buffer, double angle) {
            Place(x, y, width, height, buffer, angle, RenderMask.Primary);
        }
        #endregion

        #region Dispose Pattern
        /// <summary>
        /// The disposed flag makes repeated calls do nothing, and SuppressFinalize stops the
        /// finalizer from running afterwards.
        /// </summary>
        public override void Dispose() {
            if (!disposed) {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The disposing argument is ignored, so the finalizer and Dispose perform the same
        /// cleanup.
        /// </summary>
        private void Dispose(bool disposing) {
            DisposeGraphicses();
            disposed = true;
        }
        #endregion

    }
}
