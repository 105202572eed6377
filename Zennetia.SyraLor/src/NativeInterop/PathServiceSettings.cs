using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Serialization;

namespace NativeInterop
{
    /// <summary>
    /// Plain settings holder. IsEnabled starts false and Properties starts null.
    /// </summary>
    class PathServiceSettings
    {
        public string Variant;
        public int Limit;
        public bool IsEnabled = false;
        public TimeSpan Timeout;
        public bool IsCacheable;
        public bool IsOffline;
        public Dictionary<string, object> Properties;
    }
}
