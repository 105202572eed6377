/*
 * Keeps the Navteq-named traffic sources as thin subclasses of the matching HERE sources, each
 * passing its XmlReader unchanged to the base constructor. The attributes are marked with false,
 * so using these names raises a compiler warning rather than an error.
 */
using System;
using System.Xml;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;


namespace Zennetia.SyraLor.Traffic
{
    [Obsolete("NavteqIncidentTrafficSource is not used, please use Zennetia.SyraLor.Traffic.HEREIncidentTrafficSource", false)]
    public class NavteqIncidentTrafficSource : HEREIncidentTrafficSource
    {
        public NavteqIncidentTrafficSource(System.Xml.XmlReader reader) : base(reader) { }
    }

    [Obsolete("NavteqRealTimeTrafficSource is not used, please use Zennetia.SyraLor.Traffic.HERERealTimeTrafficSource", false)]
    public class NavteqRealTimeTrafficSource : HERERealTimeTrafficSource
    {
        public NavteqRealTimeTrafficSource(XmlReader reader) : base(reader) { }
    }

    [Obsolete("NavteqPredictiveRealTimeTrafficSource is not used, please use Zennetia.SyraLor.Traffic.HEREPredictiveRealTimeTrafficSource", false)]
    public class NavteqPredictiveRealTimeTrafficSource : HEREPredictiveRealTimeTrafficSource
    {
        public NavteqPredictiveRealTimeTrafficSource(XmlReader reader) : base(reader) { }
    }
}
