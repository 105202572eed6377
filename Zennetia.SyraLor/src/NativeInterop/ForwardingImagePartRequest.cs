/*
 * Forwards every property it overrides to the wrapped request, reads and writes alike, so state
 * such as ResponseImage, Exception or EffectiveCacheStartTime set on the wrapper is stored on the
 * inner ImageryFetcherBase. The constructor is protected, so only subclasses create one around an
 * existing request.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class ForwardingImagePartRequest : ImageryFetcherBase
    {
        /// <summary>
        /// Holds all state this class exposes; the wrapper keeps no state of its own.
        /// </summary>
        protected readonly ImageryFetcherBase wrapped;

        protected ForwardingImagePartRequest(ImageryFetcherBase request)
        {
            wrapped = request;
        }

        public override ExternalLayer LayerInfo
        {
            get { return wrapped.LayerInfo; }
            set { wrapped.LayerInfo = value; }
        }

        public override Repository Repository
        {
            get { return wrapped.Repository; }
            set { wrapped.Repository = value; }
        }

        public override Exception Exception
        {
            get { return wrapped.Exception; }
            set { wrapped.Exception = value; }
        }

        public override StitchParams StitcherParams
        {
            get { return wrapped.StitcherParams; }
            set { wrapped.StitcherParams = value; }
        }

        public override Image ResponseImage
        {
            get { return wrapped.ResponseImage; }
            set { wrapped.ResponseImage = value; }
        }

        public override DateTime EffectiveCacheStartTime
        {
            get { return wrapped.EffectiveCacheStartTime; }
            set { wrapped.EffectiveCacheStartTime = value; }
        }

        public override ExternalImageryFetcher.FailureHandler FailureHandler
        {
            get { return wrapped.FailureHandler; }
            set { wrapped.FailureHandler = value; }
        }

        public override bool IsFallbackImage
        {
            get { return wrapped.IsFallbackImage; }
            set { wrapped.IsFallbackImage = value; }
        }

        /// <summary>
        /// Getter only: the inner request's value is returned unchanged unless a subclass overrides
        /// it again.
        /// </summary>
        public override string BaseFolder
        {
            get { return wrapped.BaseFolder; }
        }
    }
}
