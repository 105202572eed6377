/*
 * Pairs a timestamp with an optional message; record equality compares both values.
 */
using System;

namespace zalnetec.awm.WebService.JsonObjects
{
    public sealed record OperationReportStep
    {
        public DateTime Timestamp { get; set; }
        public string? Message { get; set; }
    }
}
