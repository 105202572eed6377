/*
 * Wraps an ExternalImageryFetcher as an IMapRenderer. FetchImage blocks until the fetcher returns
 * its composited response and keeps it, and Render then paints that kept image onto the map
 * canvas. FetchImage must run before Render, because Render reads the stored response without
 * checking it for null.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;

namespace NativeInterop
{
    class ExternalImageryRenderer : IMapRenderer
    {
        private readonly ExternalImageryFetcher _externalFetcher;
        private ExternalImageryResponse _externalResponse;
        private MapType _mapType;

        public ExternalImageryRenderer() { }

        public ExternalImageryRenderer(MapType mapType, ExternalImageryFetcher externalFetcher)
        {
            _externalFetcher = externalFetcher;
            RendererMapType = mapType;
        }

        public MapType RendererMapType
        {
            get { return _mapType; }
            set { _mapType = value; }
        }

        public RenderMode RequiredRendermodes { get { return RenderMode.PreMap; } }

        /// <summary>
        /// Fetches at most once per instance: once a response is stored, later calls return the
        /// same image and metadata whatever ignoreCache says.
        /// </summary>
        public virtual System.Drawing.Image FetchImage(bool ignoreCache, out bool isFallbackImage, out DateTime effectiveCacheStartTime, out TimeSpan expiry)
        {
            if (_externalResponse == null)
            {
                var savedStatus = RequestStatus.None;

                try
                {
                    // While the thread blocks on the fetch, the current worker task is marked
                    // wait-intensive and shows the external-fetch status; its previous status is
                    // kept so it can be put back.
                    WorkerPool.DoForCurrentTask(
                        t =>
                        {
                            t.WorkerPoolType = WorkerPoolType.WaitIntensive;
                            savedStatus = t.Status;
                            t.Status = RequestStatus.FetchingExternalImagery;
                        });

                    _externalFetcher.BeginFetch(ignoreCache, null);
                    _externalResponse = _externalFetcher.EndFetch();

                }
                finally
                {
                    // Runs even when the fetch throws, so the task never stays flagged as waiting;
                    // the pool type is set to WorkIntensive rather than to whatever it was before.
                    WorkerPool.DoForCurrentTask(t =>
                    {
                        t.WorkerPoolType = WorkerPoolType.WorkIntensive;
                        t.Status = savedStatus;
                    });
                }
            }

            isFallbackImage = _externalResponse.IsFallbackImage;
            effectiveCacheStartTime = _externalResponse.EffectiveCacheStartTime;
            expiry = _externalResponse.ImageExpiry;
            return _externalResponse.Image;
        }

        public virtual void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
            // Clears the map area to white first, so any area the image leaves uncovered or
            // transparent shows white; the image is then drawn unscaled at the top-left corner.
            graphics.FillRectangle(Brushes.White, 0, 0, rc.Map.Size.Width, rc.Map.Size.Height);
            var image = _externalResponse.Image;

            if (image != null)
                graphics.DrawImage(image, new Point(0, 0));
        }
    }
}
