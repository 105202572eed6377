// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Ogc): WMS and WMTS services. Loading reads the service's
// capabilities document and lists its layers; the layers made from them hold their settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Esri.ArcGISRuntime.Mapping;

namespace Esri.ArcGISRuntime.Ogc
{
    public abstract class OgcServiceBase : LoadableBase
    {
        protected OgcServiceBase(Uri uri)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
        }

        public Uri Uri { get; }

        /// <summary>Reads the capabilities document (the ServiceInfo comes from it).</summary>
        public new async Task LoadAsync()
        {
            if (LoadStatus == LoadStatus.Loaded)
                return;
            string xml;
            using (var client = new WebClient())
                xml = await client.DownloadStringTaskAsync(Uri).ConfigureAwait(false);
            ReadCapabilities(XDocument.Parse(xml));
            await base.LoadAsync().ConfigureAwait(false);
        }

        private protected abstract void ReadCapabilities(XDocument capabilities);
    }

    public sealed class WmsService : OgcServiceBase
    {
        public WmsService(Uri uri) : base(uri)
        {
        }

        public WmsServiceInfo ServiceInfo { get; private set; }

        /// <summary>The Layer elements of the Capability element, nested as in the document.</summary>
        private protected override void ReadCapabilities(XDocument capabilities)
        {
            var capability = capabilities.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Capability");
            ServiceInfo = new WmsServiceInfo(WmsLayerInfo.Read(capability));
        }
    }

    public sealed class WmsServiceInfo
    {
        internal WmsServiceInfo(IReadOnlyList<WmsLayerInfo> layerInfos)
        {
            LayerInfos = layerInfos;
        }

        public IReadOnlyList<WmsLayerInfo> LayerInfos { get; }
    }

    public sealed class WmsLayerInfo
    {
        private WmsLayerInfo(string name, string title, IReadOnlyList<WmsLayerInfo> layerInfos)
        {
            Name = name;
            Title = title;
            LayerInfos = layerInfos;
        }

        public string Name { get; }

        public string Title { get; }

        public IReadOnlyList<WmsLayerInfo> LayerInfos { get; }

        internal static IReadOnlyList<WmsLayerInfo> Read(XElement parent) =>
            parent == null ? new WmsLayerInfo[0] :
            parent.Elements().Where(e => e.Name.LocalName == "Layer")
                .Select(e => new WmsLayerInfo(Child(e, "Name"), Child(e, "Title"), Read(e))).ToList();

        private static string Child(XElement element, string localName) => element.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value;
    }

    public class WmsLayer : Layer
    {
        public WmsLayer(IEnumerable<WmsLayerInfo> layerInfos)
        {
            LayerInfos = layerInfos.ToList();
            Name = string.Join(", ", LayerInfos.Where(l => l != null).Select(l => l.Title ?? l.Name));
        }

        public IReadOnlyList<WmsLayerInfo> LayerInfos { get; }

        public IDictionary<string, string> CustomParameters { get; } = new Dictionary<string, string>();
    }

    public sealed class WmtsService : OgcServiceBase
    {
        public WmtsService(Uri uri) : base(uri)
        {
        }

        public WmtsServiceInfo ServiceInfo { get; private set; }

        /// <summary>The Layer elements of the Contents element, known by their ows:Identifier.</summary>
        private protected override void ReadCapabilities(XDocument capabilities)
        {
            var contents = capabilities.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Contents");
            var layers = contents?.Elements().Where(e => e.Name.LocalName == "Layer")
                .Select(e => new WmtsLayerInfo(
                    e.Elements().FirstOrDefault(c => c.Name.LocalName == "Identifier")?.Value,
                    e.Elements().FirstOrDefault(c => c.Name.LocalName == "Title")?.Value)).ToList();
            ServiceInfo = new WmtsServiceInfo(layers ?? new List<WmtsLayerInfo>());
        }
    }

    public sealed class WmtsServiceInfo
    {
        internal WmtsServiceInfo(IReadOnlyList<WmtsLayerInfo> layerInfos)
        {
            LayerInfos = layerInfos;
        }

        public IReadOnlyList<WmtsLayerInfo> LayerInfos { get; }
    }

    public sealed class WmtsLayerInfo
    {
        internal WmtsLayerInfo(string id, string title)
        {
            Id = id;
            Title = title;
        }

        public string Id { get; }

        public string Title { get; }
    }

    public class WmtsLayer : Layer
    {
        public WmtsLayer(WmtsLayerInfo layerInfo)
        {
            LayerInfo = layerInfo;
            Name = layerInfo?.Title ?? layerInfo?.Id ?? string.Empty;
        }

        public WmtsLayerInfo LayerInfo { get; }
    }
}
