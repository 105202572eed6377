/*
 * Renders single map tiles through a native vector mapper and returns the produced bytes wrapped
 * in a VectorImage. Each tile method goes through CreateImage, which checks the license and
 * disposal state, replaces the native mapper with a new one sized to the view, creates the shared
 * render context on first use, and sets render parameters. It then passes a generator delegate to
 * ExtractImage; the delegate selects plain, speed-limit or traffic rendering. The whole-map
 * members inherited from the base throw, and the lifecycle overrides free, detach or release the
 * mapper handle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
    internal class TileMapRenderer : MapBase
    {

        /// <summary>
        /// Replaced on every tile request; InitializeHandle gives it an initial handle, which
        /// FreeMemory and Dispose test with IsReleased.
        /// </summary>
        NativeVectorMapperHandle mapper;
        bool disposed;

        public TileMapRenderer() : base() { }
        internal TileMapRenderer(MapViewState resources) : base(resources) { }

        public ITileImage GetTile(int x, int y, int z)
        {
            return CreateImage(x, y, z, RenderVectorMap);
        }

        public ITileImage GetRoutedTile(int x, int y, int z, VehicleSpec vehicleSpec)
        {
            // Renders with the given vehicle spec, the current UTC time and the default regional
            // speed-limit profile.
            return CreateImage(x, y, z, (e, q) => SyraLorNative.GenerateVectorMapSpeedLimit(e.Handle, ref q, renderContext.GetNativeHandle(), vehicleSpec, 
                                                            GBMarshalHelper.NativeTime(DateTime.UtcNow), Zennetia.SyraLor.RegionalSpeedLimits.RegionalSpeedLimitProfile.Default.NativeRegionalSpeedLimits));
        }

        public ITileImage GetTrafficTile(int x, int y, int z, Zennetia.SyraLor.Traffic.Traffic traffic)
        {
            // The traffic argument is only read when the delegate runs, after the new mapper has
            // been created.
            return CreateImage(x, y, z, (e, q) => SyraLorNative.GenerateVectorMapTraffic(e.Handle, ref q, renderContext.GetNativeHandle(), GBMarshalHelper.NativeTime(DateTime.UtcNow), traffic.@native));
        }

        /// <summary>
        /// The previous mapper is released before the new one is created, so at most one native
        /// mapper is held per instance. The finally block stores timing statistics even when
        /// rendering throws.
        /// </summary>
        private ITileImage CreateImage(int x, int y, int z, Func<NativeVectorMapperHandle, MapQuery, int> pngGetter)
        {
            SyraLorLicense.RequireMapping();
            if (disposed)
            {
                throw new ObjectDisposedException("Map");
            }

            if (mapper != null)
                ReleaseHandle(mapper, true);

            mapper = new NativeVectorMapperHandle(SyraLorNative.CreateVectorMapper(
                  ViewSettings.Size.Width, ViewSettings.Size.Height, x, y));

            UpdateVectorLabelEngineScreenPosition();

            if (renderContext == null)
            {
                renderContext = Style.CreateParameterReader();
            }

            try
            {
                // The callback ignores its four arguments.
                PixelBlendCallback callback = new PixelBlendCallback((p1, p2, p3, p4) => { });

                renderContext.SetRenderParameters(MapScale, z, ViewSettings.MapQuality, Center,
                                                                    true,
                                                                    MapQueryDefaults.Default, callback,
                                                                    ViewSettings.DisplayScale);

                return ExtractImage(mapper, pngGetter);
            }
            finally
            {
                lastRenderResult = renderContext.GetTimeStatistics();
            }
        }

        VectorImage ExtractImage(NativeVectorMapperHandle bitmap, Func<NativeVectorMapperHandle, MapQuery, int> pngGetter)
        {
            MapQuery idMapper = MapQueryDefaults.Create();
            // Generation must run before extraction because its return value sizes the buffer that
            // ExtractVectorImage fills; a return of 4096 gives a 4096-byte array, and a negative
            // value makes the array allocation throw OverflowException.
            Int32 byteCount = pngGetter(bitmap, idMapper);
            Byte[] buffer = new Byte[byteCount];
            SyraLorNative.ExtractVectorImage(bitmap.Handle, buffer);
            return new VectorImage(buffer);
        }

        #region Unsupported members
        /// <summary>
        /// These members throw NotSupportedException; only the tile methods above produce output.
        /// </summary>
        internal override bool IsAsyncEnabled
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override bool IsProgressEnabled
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override Image GetMap()
        {
            throw new NotSupportedException();
        }
        public override Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done)
        {
            throw new NotSupportedException();
        }
        #endregion

        protected override void InitializeHandle(MapViewState resources)
        {
            mapper = new NativeVectorMapperHandle();
        }

        /// <summary>
        /// Native memory is freed with CleanUpVM only while the handle is still live, and managed
        /// resources are released in every case.
        /// </summary>
        protected override void FreeMemory()
        {
            if (!mapper.IsReleased)
                NativeMethods2.FreeUpMapperMemory(mapper.Handle, MapperFreeUpMode.CleanUpVM);

            ReleaseResources();
        }

        /// <summary>
        /// Resources are released before the handle is detached without a full release.
        /// </summary>
        protected override void Suspend()
        {
            ReleaseResources();
            ReleaseHandle(mapper, false);
        }

        protected override void Detach()
        {
            ReleaseHandle(mapper, false);
        }

        protected override void OnRelease()
        {  /* Nothing */
        }

        /// <summary>
        /// The lock and the disposed flag make a repeat call return early, so it also skips
        /// base.Dispose. Native freeing here uses DontCleanUpVM, unlike FreeMemory.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            lock (syncLock)
            {
                if (disposed)
                    return;

                ReleaseResources();

                if (!mapper.IsReleased)
                {
                    //Mapper can truly dispose.
                    NativeMethods2.GBFreeUpVectorMapper(mapper.Handle, MapperFreeUpMode.DontCleanUpVM);
                    ReleaseHandle(mapper, true);
                }


                disposed = true;
            }
            base.Dispose(disposeManaged);
        }

        /// <summary>
        /// The finalizer calls Dispose(false), so the native mapper is still freed when Dispose is
        /// never called.
        /// </summary>
        ~TileMapRenderer()
        {
            Dispose(false);
        }


        /// <summary>
        /// Default generator for GetTile; it passes null as the final native argument.
        /// </summary>
        int RenderVectorMap(NativeVectorMapperHandle bitmap, MapQuery idMapper)
        {
            return SyraLorNative.GenerateVectorMap(bitmap.Handle, ref idMapper, renderContext.GetNativeHandle(), null);
        }      
    }
}
