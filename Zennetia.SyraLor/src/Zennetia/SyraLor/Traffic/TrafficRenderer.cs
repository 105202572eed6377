/*
 * Draws road links coloured by live traffic speed over a map. A static constructor loads a default
 * traffic style from an embedded encrypted resource. Each instance reads category thresholds from
 * its style's "traffic" template variable, or uses built-in ones. Render draws an optional
 * pre-traffic pass, then asks the local map to draw links with WriteLinkInfo as a callback.
 * WriteLinkInfo stamps each link with the render time, queries Traffic for speeds, and turns each
 * speed-to-limit ratio into a category byte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Mapping;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using System.Drawing;
using System.Collections;

namespace Zennetia.SyraLor.Traffic
{
    public class TrafficRenderer : IMapRenderer, IDisposable
    {

        /// <summary>
        /// Shared by every instance and loaded once. A constructor falls back to it when no style
        /// is given.
        /// </summary>
        private static MapStyle defaultMapStyle;
        /// <summary>
        /// Ascending speed-ratio thresholds for roads whose limit is at or above limitSpeed.
        /// </summary>
        private List<double> limitCat;
        /// <summary>
        /// Ascending thresholds for roads whose limit is at or below lowLimitSpeed. Limits between
        /// the two speeds use interpolated thresholds.
        /// </summary>
        private List<double> lowLimitCat;
        /// <summary>
        /// Both speeds are in miles per hour, matching the converted limit in WriteLinkInfo.
        /// </summary>
        private int limitSpeed;
        private int lowLimitSpeed;
        private const int DefaultLimit = 65;
        private const int DefaultLow = 40;
        /// <summary>
        /// Source of traffic speeds. Dispose disposes it, so this renderer ends its use.
        /// </summary>
        private Traffic traffBase;
        private MapStyle mapStyle;
        private MapStyle preTrafficMapStyle;
        private DateTime currentTime;
        private double zoomLevel;

        /// <summary>
        /// Any exception thrown here surfaces as a TypeInitializationException on every later use
        /// of the class.
        /// </summary>
        static TrafficRenderer()
        {
            Stream styleMs = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "Zennetia.SyraLor.trafficTemplate.ecm");
            if (styleMs == null)
            {
                throw new TrafficException("Could not load traffic style file");
            }

            ArrayList errors;
            defaultMapStyle = MapStyle.CreateFromEncrypted(styleMs, out errors, false);

            // Any reported style error rejects the resource, even if a style object was returned.
            if (errors != null && errors.Count > 0)
            {
                throw new TrafficException("Could not create traffic style.");
            }
        }

        public TrafficRenderer(Traffic traff, DateTime time) : this(traff, time, null, null)
        {
        }

        public TrafficRenderer(Traffic traff, DateTime time, MapStyle mapStyle) : this(traff, time, mapStyle, null)
        {
        }
        public TrafficRenderer(Traffic traff, DateTime time, MapStyle mapStyle, MapStyle preTrafficMapStyle)
        {
            this.currentTime = time.ToUniversalTime();
            this.traffBase = traff;
            if (mapStyle == null)
            {
                this.mapStyle = defaultMapStyle;
            }
            else
            {
                this.mapStyle = mapStyle;
            }
            if (preTrafficMapStyle != null)
            {
                this.preTrafficMapStyle = preTrafficMapStyle;
                // Sets the flag on the caller's own style object, so the parameter stays set on
                // that instance outside this renderer.
                preTrafficMapStyle.SetParameter("Pre_Traffic", true);
            }
            if (this.mapStyle != null)
            {
                object ob = this.mapStyle.GetTemplateVariable("traffic");
                if (ob == null)
                {
                    limitCat = new List<double> { 0.31, 0.62, 0.92 };
                    lowLimitCat = new List<double> { 0.2, 0.38, 0.56 };
                    limitSpeed = DefaultLimit;
                    lowLimitSpeed = DefaultLow;
                }
                else
                {
                    // Each category entry must be a dictionary whose values are strings; other
                    // shapes fail the cast.
                    List<Dictionary<String, Object>> cats = ((List<Object>)ob).ConvertAll(delegate(Object o)
                    {
                        return (Dictionary<String, Object>)o;
                    });

                    limitCat = new List<Double>();
                    lowLimitCat = new List<Double>();
                    limitSpeed = Int32.Parse((String)cats[0]["limitSpeed"]);
                    lowLimitSpeed = Int32.Parse((String)cats[0]["lowLimitSpeed"]);
                    // The last entry supplies no thresholds. With four entries, three thresholds
                    // are read, and ratios above the third fall into category 4.
                    for (int i = 0; i + 1 < cats.Count; i++)
                    {
                        // Invariant culture makes "0.31" parse the same on any machine locale.
                        limitCat.Add(Double.Parse((String)cats[i]["limit"], CultureInfo.InvariantCulture));
                        lowLimitCat.Add(Double.Parse((String)cats[i]["lowLimit"], CultureInfo.InvariantCulture));
                        // Both speeds come from the first entry, and every entry that is read must
                        // repeat them.
                        if (limitSpeed != Int32.Parse((String)cats[i]["limitSpeed"])
                            || lowLimitSpeed != Int32.Parse((String)cats[i]["lowLimitSpeed"]))
                        {
                            throw new TrafficException(
                                "Traffic categories speed limits must be the same.");
                        }
                    }
                    // Equal neighbouring thresholds pass; only a decrease throws.
                    for (int i = 0; i + 1 < limitCat.Count; i++)
                    {
                        if (limitCat[i] > limitCat[i + 1]
                            || lowLimitCat[i] > lowLimitCat[i + 1])
                        {
                            throw new TrafficException(
                                "Traffic categories must be sorted by limit.");
                        }
                    }
                }
            }
        }

        public Traffic TrafficBase
        {
            get
            {
                return traffBase;
            }
            set
            {
                traffBase = value;
            }
        }

        public DateTime CurrentTime
        {
            get
            {
                return currentTime;
            }
            // A value of unspecified kind is treated as local time before conversion.
            set
            {
                currentTime = value.ToUniversalTime();
            }
        }

        public static MapStyle DefaultStyle
        {
            get
            {
                return defaultMapStyle;
            }
        }

        /// <summary>
        /// Orders by Rank first and then by Id. For example, (Id 5, Rank 1) sorts before (Id 2,
        /// Rank 3).
        /// </summary>
        private struct SortKey : IComparable<SortKey>
        {
            public SortKey(uint id, ushort rank)
            {
                this.Id = id;
                this.Rank = rank;
            }

            public uint Id;
            public ushort Rank;

            public int CompareTo(SortKey other)
            {
                if (Rank != other.Rank)
                {
                    return Comparer<ushort>.Default.Compare(Rank, other.Rank);
                }
                else
                {
                    return Comparer<uint>.Default.Compare(Id, other.Id);
                }

            }
        }

        /// <summary>
        /// linkInfos points to size LinkInfo structs owned by the caller. Times are written first,
        /// because GetSpeedInt receives the array after they are set, and the second loop reads
        /// trafficSpeedMph afterwards.
        /// </summary>
        unsafe internal void WriteLinkInfo(IntPtr linkInfos, int size)
        {
            LinkInfo* pLinkInfo = (LinkInfo*)linkInfos.ToPointer();

            for (var i = 0; i < size; i++)
            {
                var curLink = pLinkInfo + i;
                curLink->time = (ulong)NativeRouting.ConvertRoutingTime(this.CurrentTime);
            }

            this.traffBase.GetSpeedInt(pLinkInfo, size);
            for (var i = 0; i < size; i++)
            {
                var curLink = pLinkInfo + i;
                var rmFlag = new RouteFlag((int)curLink->offset.file, curLink->routeFlagsPtr,
                    curLink->routeFlags);
                // Uses the posted limit when its source is Posted; otherwise it uses the implied
                // limit.
                double limit = rmFlag.SpeedLimitSource == Routing.SpeedLimitSource.Posted
                    ? rmFlag.SPEED_LIM : rmFlag.ImpliedSpeedLimit;
                // Converted to mph because the thresholds' limitSpeed and lowLimitSpeed are in
                // mph.
                double limitMph = MathUtil.ConvertUnits(limit, rmFlag.SPEED_UNITS, SpeedUnit.MilesPerHour);

                curLink->category = ConvertSpeedToCategory(limitMph, curLink->trafficSpeedMph);
            }

        }

        /// <summary>
        /// Returns 0 for a negative ratio, otherwise 1 to ratios.Count+1. With the defaults and a
        /// 65 mph limit, a 30 mph speed gives a ratio of 0.46, which is below 0.62, so the result
        /// is category 2.
        /// </summary>
        private byte ConvertSpeedToCategory(double maxSpeedMph, int trafficSpeedMph)
        {
            double speedRatio = ((double)trafficSpeedMph / maxSpeedMph);
            List<double> ratios = new List<double>();

            for (int i = 0; i < limitCat.Count; i++)
            {
                double curLimit;
                if (maxSpeedMph >= limitSpeed)
                {
                    curLimit = limitCat[i];
                }
                else if (maxSpeedMph <= lowLimitSpeed)
                {
                    curLimit = lowLimitCat[i];
                }
                else
                {
                    // Linear blend. At 52.5 mph, halfway between 40 and 65, the default thresholds
                    // become 0.255, 0.5 and 0.74.
                    curLimit = lowLimitCat[i] + (limitCat[i] - lowLimitCat[i])
                        * (maxSpeedMph - lowLimitSpeed) / (limitSpeed - lowLimitSpeed);
                }
                ratios.Add(curLimit);
            }

            // A zero limit makes the ratio infinite or NaN; neither is below any threshold, so the
            // result is ratios.Count+1.
            if (speedRatio < 0)
            {
                return 0;
            }

            for (int i = 0; i < ratios.Count; i++)
            {
                if (speedRatio < ratios[i])
                {
                    return (byte)(i + 1);
                }
            }

            // The ratio is at or above every threshold, so the link gets the highest category.
            return (byte)(ratios.Count + 1);
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            // Traffic is not supported in GeoStream mode
            if (Repository.IsGeoStreammed)
            {
                throw new NotImplementedException("Traffic data is not available in GeoStream mode");
            }

            // Above 350 metres per pixel, the method returns without drawing anything.
            if (rc.Map.PixelSizeMeters > 350)  // 350 meters per pixel
            {
                return;
            }

            zoomLevel = rc.Map.Zoom; 
            var localMap = rc.GetLocalMap();
            if (localMap != null)
            {
                // The pre-traffic pass runs first, so the traffic-coloured pass is painted after
                // it.
                if (preTrafficMapStyle != null)
                {
                    localMap.DrawLinks(graphics, null, IntPtr.Zero, preTrafficMapStyle, true);
                }
                // Passing WriteLinkInfo lets the local map fill speeds and categories for the
                // links it draws with mapStyle.
                localMap.DrawLinks(graphics, WriteLinkInfo, IntPtr.Zero, mapStyle, false);
            }
        }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PreLabelling; }
        }

        /// <summary>
        /// Also disposes the Traffic object that was passed in or assigned through TrafficBase.
        /// </summary>
        public void Dispose()
        {
            traffBase.Dispose();
        }
    }
}
