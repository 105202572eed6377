/*
 * Sends batches of metric data and reports failures through the OnError event.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface IStatisticsReporter
    {
        event Action<Exception> OnError;
        void ReportStatistics(IEnumerable<MetricDatum> data);
    }
}
