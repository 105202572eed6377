/*
 * Lists request stages; None sits mid-list, so New, not None, is the zero default.
 */
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public enum RequestStatus { New, Queued, Processing, QueryingSatellite,
        RetrievingAuthSatellite, RetrievingAuthDGSatellite, Rendering,
        FetchingExternalImagery, GettingFallbackTile, None, SlicingSuperTile,
        CachingSuperTile, FetchingTraffic, RenderingTraffic, RetrievingResource,
        QueryingMetadata
    }
}
