/*
 * Turns a wrapped image-part request's base folder into a concrete query address. It fills the
 * folder's {TimeStep} placeholder, and fills {ForecastTime} only when the longer constructor
 * supplied a time. It then appends the timestamp and signature as query parameters.
 */
using System;
using System.Text;

namespace NativeInterop
{
    internal class ForecastLayer : ForwardingImagePartRequest
    {
        public ForecastLayer(ImageryFetcherBase fetcher, string timeStep, int timestamp,
            string signature) : base(fetcher)
        {
            this.timeStep = timeStep;
            this.timestamp = timestamp;
            this.signature = signature;
        }

        public ForecastLayer(ImageryFetcherBase fetcher, string timeStep, int timestamp,
            string signature, DateTime forecastTime) : this(fetcher, timeStep, timestamp, signature)
        {
            this.forecastTime = forecastTime;
        }

        public override string BaseFolder
        {
            get
            {
                string folder = wrapped.BaseFolder;
                var builder = new StringBuilder(folder);
                builder.Replace("{TimeStep}", timeStep);
                // DateTime.MinValue means no forecast time was given; otherwise the sortable
                // pattern plus Z writes it in ISO 8601 UTC form, with no offset conversion done
                // here.
                if (forecastTime != DateTime.MinValue)
                {
                    builder.Replace("{ForecastTime}", forecastTime.ToString("s") + "Z");
                }
                // The separator depends on the wrapped folder as fetched: "tiles?x=1" gets
                // "&ts=…", while "tiles/a" gets "?ts=…".
                builder.AppendFormat("{0}ts={1}&sig={2}", folder.Contains("?") ? "&" : "?",
                    timestamp, signature);
                return builder.ToString();
            }
        }

        private readonly string timeStep;
        private readonly int timestamp;
        private readonly string signature;
        private readonly DateTime forecastTime = DateTime.MinValue;
    }
}
