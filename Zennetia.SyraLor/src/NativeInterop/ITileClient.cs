/*
 * Declares the contract for an internal client that controls a connection's lifecycle, takes its
 * timing settings as TimeSpan values, issues tile requests and waits, and records metrics on tile
 * serving, caching, rendering and failures. The interface holds no state and fixes no order of
 * calls.
 */
namespace NativeInterop
{
    using System;
    
    
    /// <summary>
    /// Timing settings take TimeSpan values rather than raw milliseconds.
    /// </summary>
    internal interface ITileClient
    {
        void Start();
        
        void Stop();
        
        void Pause();
        
        void SetTimeout(System.TimeSpan value);
        
        void SetDelay(System.TimeSpan value);
        
        void SetInterval(System.TimeSpan value);
        
        void SetExpiry(System.TimeSpan value);
        
        void Reset();
        
        void Flush();
        
        void Connect();
        
        void Disconnect();
        
        void SetQueueSize(int size);
        
        /// <summary>
        /// Shares the timeout-plus-blocking parameter pair with RequestTile and Wait.
        /// </summary>
        void SendRequest(System.TimeSpan timeout, bool blocking);
        
        void Refresh();
        
        /// <summary>
        /// Each blocking flag chooses whether the call waits for completion or returns at once.
        /// </summary>
        void RequestTile(System.TimeSpan timeout, Zennetia.SyraLor.GeoStream.Server.TileRequestType requestType, bool blocking);
        
        void Wait(System.TimeSpan timeout, bool blocking);
        
        void Sleep(System.TimeSpan value);
        
        void Close();
        
        void Open();
        
        void SetIdleTimeout(System.TimeSpan value);
        
        void SetTimeoutLimit(System.TimeSpan value);
        
        void Restart();
        
        void Shutdown();
            /// <summary>
            /// Unlike the queued variant below, the cached serve-time record carries no request
            /// type, only the isSecondary flag.
            /// </summary>
            void RecordCachedTileServeTime(System.TimeSpan elapsed, bool isSecondary);

        void RecordQueuedTileServeTime(System.TimeSpan elapsed, Zennetia.SyraLor.GeoStream.Server.TileRequestType requestType, bool isSecondary);

        void RecordTileCacheTime(System.TimeSpan elapsed, bool isSeedRequest);

        /// <summary>
        /// The single argument is an image size in bytes, not a count.
        /// </summary>
        void RecordTileCount(int imageSizeBytes);

        void TileCacheHit();

        void RecordTileFailure();

        void RecordAuthenticationFailure();

        void RecordFacadeReverseGeocode();

        void RecordRenderTime(System.TimeSpan duration);

        void RecordTileCompose(System.TimeSpan duration);

        void RecordTileDraw(System.TimeSpan duration);

        /// <summary>
        /// This method and the next take no arguments, unlike RecordTileCompose, so each call can
        /// record only an occurrence, not a duration.
        /// </summary>
        void RecordTileComposePlus();

        void RecordTileComposePlusAfter();

        void RecordSatelliteGenerate(System.TimeSpan duration);

        void RecordOverlayGenerate();

        void RecordBaseMapGenerate();
    }
}
