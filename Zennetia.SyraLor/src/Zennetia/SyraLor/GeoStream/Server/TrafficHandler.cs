/*
 * Handles the GetLatestTraffic JSON-RPC call: looks up the source, asks it to refresh, and returns
 * the UTC time rounded down to its refresh period, plus that period in seconds.
 */
using System;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class TrafficHandler : JSONHandler
    {
        private const int CACHE_PERIOD = 10000;

        [MaximumExpectedProcessingTime(CACHE_PERIOD)]
        [JsonRpcMethod("GetLatestTraffic",false)]
        public object[] GetLatestTraffic(string sourceId)
        {
            Response.ExpiresAbsolute=new DateTime(1990,1,1);
            Response.CacheControl = "private";
            var source =
                                TrafficRegistry.GetSource(sourceId);
            var roundedTime=source.RoundToPeriod(DateTime.UtcNow);
            //Make sure the traffic is up to date.  
            source.RefreshTraffic();
            
            var refreshPeriod=source.RefreshPeriod.TotalSeconds;
            // E.g. a 300-second period at 12:07:30 UTC yields [12:05:00, 300].
            return new object[] {roundedTime,refreshPeriod};
        }

    }
}
