/*
 * Exposes the configured layers as six separate lists, one per layer kind, so each family is read
 * on its own.
 */
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface ILayersConfig
    {
        List<LegacyLayer> LegacyLayers { get; }
        List<WmsLayer> WmsLayers { get; }
        List<WmtsLayer> WmtsLayers { get; }
        List<XyzLayer> XyzLayers { get; }
        List<TmsLayer> TmsLayers { get; }
        List<RendererLayer> RendererLayers { get; }
    }
}
