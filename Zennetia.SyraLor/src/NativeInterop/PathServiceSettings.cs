/*
 * Holds connection and behaviour options for a path service as public fields; only IsEnabled has
 * an explicit initial value, false.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Serialization;

namespace NativeInterop
{
    class PathServiceSettings
    {
        public string HostName;
        public int Port;
        public bool IsEnabled = false;
        public TimeSpan Timeout;
        public bool AllowFallback;
        public bool AllowDetour;
        public Dictionary<string, object> Properties;
    }
}
