/*
 * Plain data holder describing one reported error: who hit it, when, under which application
 * version, and what.
 */
using System;

namespace zalnetec.awm.Protocols.ZalnetecAdmin
{
    public class ErrorReport
    {
        public string Customer { get; set; }
        public string Username { get; set; }
        public DateTime Time { get; set; }
        public string ApplicationVersion { get; set; }
        public string Error { get; set; }
    }
}
