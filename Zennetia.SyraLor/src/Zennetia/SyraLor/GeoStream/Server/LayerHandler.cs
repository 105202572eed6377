/*
 * Serves legends for external tile layers and caches each one as a PNG file under the tile cache
 * directory. GetLegend reads the cached file. If the file is missing, it calls FetchLegend to
 * download the image, or to render it for Baron-authenticated layers. It then reads the file if
 * one now exists. SaveLegend and GetLayerLegendPath fix where that file lives.
 */
using System;
using Zennetia.SyraLor.Internal;
using System.Threading;
using Zennetia.SyraLor.Repositories;
using System.Drawing;
using Zennetia.SyraLor.ImageUtils;
using System.Net;
using System.IO;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [Unobfuscated]
    internal class LayerHandler : JSONHandler
    {
        /// <summary>
        /// Creates the layer handler.
        /// </summary>
        public LayerHandler()  
            : base()
        {
        }

        /// <summary>
        /// Throws LayerNotFoundException for an unknown layer and LegendNotAvailableException when
        /// the layer has no legend. It returns null when no file exists after a fetch attempt.
        /// </summary>
        internal static Image GetLegend(string layerName, string basePath)
        {
            Image legend = null;
            if (Tile.ExternalLayers.ContainsKey(layerName))
            {
                ExternalLayer layer = Tile.ExternalLayers[layerName];
                if (!layer.HasLegend)
                    throw new LegendNotAvailableException();
                string layerLegendPath = GetLayerLegendPath(layer.Name, basePath);

                // Fetch errors are only logged, so a failed download yields a null legend rather
                // than an exception.
                if (!File.Exists(layerLegendPath))
                {
                    try
                    {
                        FetchLegend(layer.Name, basePath);
                    }
                    catch (Exception e)
                    {
                        GeoStreamSettings.GeoStreamLog.LogException(e, "Error occurred while fetching legend for {0}", layer.Name);
                    }
                }
                if (File.Exists(layerLegendPath))
                {
                    legend = ASPGraphicsUtils.LoadImageFromFile(layerLegendPath);
                }
            }
            else
                throw new LayerNotFoundException();
            return legend;

        }
        /// <summary>
        /// Does nothing for an unknown layer, or for a layer with neither a legend URL nor Baron
        /// auth plus LegendDataUrl. In those cases no file is written.
        /// </summary>
        internal static void FetchLegend(string layerName, string basePath)
        {
            if (Tile.ExternalLayers.ContainsKey(layerName))
            {
                ExternalLayer layer = Tile.ExternalLayers[layerName];
                if (!string.IsNullOrEmpty(layer.LegendUrlString))
                {
                    WebRequest legendReq = WebRequest.Create(layer.LegendUrlString);
                    // The timeout is in milliseconds, so this waits up to 10 seconds.
                    legendReq.Timeout = 10000;
                    if (!string.IsNullOrEmpty(layer.UserAgent) && legendReq is HttpWebRequest)
                    {
                        (legendReq as HttpWebRequest).UserAgent = layer.UserAgent;
                    }
                    HttpWebResponse rsp = (HttpWebResponse)legendReq.GetResponse();
                    using (Stream data = rsp.GetResponseStream())
                    {
                        // A response whose content type does not contain "image" is not parsed.
                        // Its body becomes the message of the thrown exception, which GetLegend
                        // logs.
                        if (!rsp.ContentType.ToLower().Contains("image"))
                        {
                            StreamReader reader = new StreamReader(data);

                            // Received a malformed legend.
                            throw new Exception(reader.ReadToEnd());
                        }
                        using (Image legend = Image.FromStream(data))
                        {
                            // The image is saved as PNG whatever format the server sent.
                            SaveLegend(legend, layer.Name, basePath);
                        }
                    }
                }
                else if (layer.AuthType == AuthType.Baron && !string.IsNullOrEmpty(layer.LegendDataUrl))
                {
                    // A configured LegendUrlString takes priority, so this renderer is used only
                    // when that URL is empty.
                    var legendRenderer = new LegendRenderer(layer);
                    using (Image legend = legendRenderer.Render())
                        SaveLegend(legend, layer.Name, basePath);
                }
            }
        }

        private static void SaveLegend(Image legend, string layerName, string basePath)
        {
            string legendPath = GetLayerLegendPath(layerName, basePath);
            // The directory is created first, so the first legend saved for a layer does not fail.
            Directory.CreateDirectory(Path.GetDirectoryName(legendPath));
            // FileMode.Create overwrites any legend already cached for the layer.
            using (FileStream legendStream = new FileStream(legendPath, FileMode.Create,  FileAccess.Write, FileShare.None))
            {
                legend.Save(legendStream, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        internal static string GetLayerLegendPath(string layerName, string basePath)
        {
            // Example: basePath B, TileCacheDirectory C and layer "roads" give B combined with
            // "C/ImageOverlay/roads_leg.png".
            return Path.Combine(basePath, string.Format(@"{0}/{1}/{2}.png", DataSetRegistry.TileCacheDirectory, "ImageOverlay", layerName + "_leg"));
        }

        internal class LegendNotAvailableException : Exception
        {
            public LegendNotAvailableException() { }
        }

        internal class LayerNotFoundException : Exception
        {
            public LayerNotFoundException() { }
        }
    }
}
