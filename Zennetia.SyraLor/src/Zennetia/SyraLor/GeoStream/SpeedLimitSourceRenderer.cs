/*
 * Renders road links coloured by where their speed limit comes from. Each link's category byte is
 * overwritten with its SpeedLimitSource before the links are drawn with a MapStyle. The style is
 * either loaded from a StyleFile parameter or built from an embedded resource, prefixed with a
 * generated colour table whose alpha comes from the layer opacity. CacheId ties cached output to
 * the style file's timestamp or, for the default style, to the opacity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Traffic;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream
{
    /// <summary>
    /// This renderer allows traffic to be draw by speed limit source, i.e. in GeoStream mode
    /// you can use this layer to display which roads have legal speed limits and which are estimations
    /// 
    /// Pass Layer=SpeedLimitSource-1, in GeoStred mode to activate it.
    /// </summary>
    public class SpeedLimitSourceRenderer : GeoStreamRenderer
    {
        /// <summary>
        /// Always set by the end of either constructor, falling back to the default style.
        /// </summary>
        private readonly MapStyle mapStyle;
        /// <summary>
        /// Stays null or empty unless a StyleFile parameter loaded successfully; CacheId relies on
        /// this.
        /// </summary>
        private readonly string styleFile;
        /// <summary>
        /// Percent value; GetDefaultStyle rescales it to 0–255.
        /// </summary>
        private readonly int opacity;
        public SpeedLimitSourceRenderer(RendererLayer config)
        {
            opacity = config.Opacity;

            IDictionary<string, string> kvParams;
            if (TryParseParams(config.Params, out kvParams))
            {
                // TryGetValue sets styleFile to null when the key is missing; the fallback below
                // replaces it with an empty string.
                if (kvParams.TryGetValue("StyleFile", out styleFile))
                {
                    try
                    {
                        mapStyle = MapStyle.Create(styleFile);
                    }
                    catch (Exception ex)
                    {
                        // A style that fails to load is logged, and mapStyle stays null so the
                        // default style is used instead.
                        GeoStreamSettings.GeoStreamLog.LogException(ex);
                    }
                }
            }
            else
            {
                GeoStreamSettings.GeoStreamLog.Warn("SpeedLimitSourceRenderer failed to parse params: {0}. Should be in key=value;key=value form.", config.Params);
            }

            // Covers three cases: unparsable params, no StyleFile key, and a style file that threw
            // while loading.
            if (mapStyle == null)
            {
                styleFile = string.Empty;
                mapStyle  = GetDefaultStyle(config.Opacity);
            }

        }

        public SpeedLimitSourceRenderer(int opacity)
        {
            this.opacity = opacity;
            mapStyle = GetDefaultStyle(opacity);
        }
        
        private static IDictionary<SpeedLimitSource, Color> SpeedLimitSourceToColour = new Dictionary<SpeedLimitSource, Color>
        {
            { SpeedLimitSource.None,        Color.Red},
            { SpeedLimitSource.Estimated,   Color.CadetBlue },
            { SpeedLimitSource.Posted,      Color.Green }
        };

        private static MapStyle GetDefaultStyle(int opacity)
        {
            // Converts a percentage to a byte alpha; for example, 50 gives (int)(255 * 50 / 100.0)
            // = (int)127.5 = 127.
            opacity = (int)(255 * opacity / 100.0);
            
            var mapStyle = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennetia.SyraLor.MapStyle.MDL.SpeedLimitSource.cam");

            return MapStyle.Create(PrefixStyleWithProperties(GetPropertiesStyle(opacity), mapStyle));
        }

        private static string GetPropertiesStyle(int opacity)
        {
            // Emits one entry per dictionary pair between "#define $(speedLimitSource)" and
            // "#end". For Red at alpha 127, the entry is {source:N, color:(255, 0, 0, 127)}, where
            // N is the enum's integer value.
            return "#define $(speedLimitSource)\n[" + string.Join(",\n" , ArrayUtils.ConvertAll(SpeedLimitSourceToColour, (sc => string.Format("{{source:{0}, color:({1}, {2}, {3}, {4})}}", (int)sc.Key, sc.Value.R, sc.Value.G, sc.Value.B, opacity)))) + "]\n#end\n";
        }

        private static Stream PrefixStyleWithProperties(string properties, Stream mapStyle)
        {
            // The generated properties go first so the embedded style can refer to the
            // $(speedLimitSource) definition.
            var propertyBytes = System.Text.Encoding.UTF8.GetBytes(properties);
            var styleBytes    = new byte[mapStyle.Length];

            // The resource is read in a single call into a buffer sized to the stream's Length.
            mapStyle.Read(styleBytes, 0, styleBytes.Length);

            var stream = new MemoryStream(propertyBytes.Length + styleBytes.Length);

            stream.Write(propertyBytes, 0, propertyBytes.Length);
            stream.Write(styleBytes, 0, styleBytes.Length);

            // Rewinds the stream so MapStyle.Create reads from the start rather than from the end
            // of the written data.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Used as the per-link callback for DrawLinks. linksPtr is treated as an array of length
        /// LinkInfo structs that is updated in place.
        /// </summary>
        internal unsafe void ApplySpeedLimitSources(IntPtr linksPtr, int length)
        {
            LinkInfo* links = (LinkInfo*)linksPtr.ToPointer();
            for (var i = 0; i < length; ++i)
            {
                LinkInfo* link = links + i;
                // The link's file offset and route-flag fields are what RouteFlag uses to derive
                // the SpeedLimitSource.
                var category = new RouteFlag((int)link->offset.file, link->routeFlagsPtr, link->routeFlags).SpeedLimitSource;
                link->category = (byte)category;
            }
        }

        public override void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
            // In repository-collection mode this direct render path throws, so the renderer must
            // be requested as a layer.
            if (Repository.InRepositoryCollection)
            {
                throw new NotImplementedException("To use the SpeedLimitSourceRenderer in GeoStream mode request it as a layer");
            }

            var links = rc.GetLocalMap();
            if (links != null)
            {
                links.DrawLinks(graphics, ApplySpeedLimitSources, IntPtr.Zero, mapStyle, false);
            }
        }

        public override RenderMode RequiredRendermodes
        {
            get
            {
                return RenderMode.PreLabelling;
            }
        }

        public override TimeSpan ExpiresAfter
        {
            get
            {
                // Cached output does not expire by time; changes are picked up only when CacheId
                // changes.
                return TimeSpan.MaxValue;
            }
        }

        public override string CacheId
        {
            get
            {
                // Editing the style file changes its write time and therefore the id. When no file
                // exists, which includes the empty or null styleFile of the default style, the
                // opacity is used instead.
                string styleId = File.Exists(styleFile) ? styleFile + File.GetLastWriteTime(styleFile).Ticks : opacity.ToString();
                foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
                {
                    // Every character that is invalid in a file name becomes "_", so the id can be
                    // appended to base.CacheId without such characters.
                    styleId = styleId.Replace(invalidFileNameChar.ToString(), "_");
                }
                return base.CacheId + "_" + styleId;
            }
        }
    }

}
