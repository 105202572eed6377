/*
 * A Traffic object that stores the name of a registered traffic source and cannot answer local
 * traffic lookups. Built with the public constructor, it is initialized with a placeholder source
 * whose members all throw TrafficException. Setting the serialized TrafficSource property looks
 * the name up in TrafficRegistry and reinitializes with that source's latest traffics.
 */
using System;

using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Traffic
{
    [JSONSerializable]
    public class GeostreamTraffic : Traffic
    {
        private string m_trafficSource;

        /// <summary>
        /// Leaves the source name null and calls no Initialize; the object receives traffics only
        /// when TrafficSource is set.
        /// </summary>
        private GeostreamTraffic() { }
        public GeostreamTraffic(String trafficSource)
        {
            m_trafficSource = trafficSource;

            Initialize(new ITrafficSource[]{new UnsupportedTrafficSource()}, DateTime.MaxValue);
            
        }

        [Serialize]
        internal String TrafficSource
        {
            get { return m_trafficSource; }
            set
            {
                m_trafficSource = value;
                // The lookup happens as soon as the name is set. The latest-data object is
                // disposed once its traffics have been passed to Initialize.
                using (var tmp = TrafficRegistry.GetSource(m_trafficSource).GetLatestData())
                    Initialize(tmp.traffics, DateTime.MaxValue);
            }
        }

        protected override void OnDeserialize()
        {

        }

        protected override void OnSerialize()
        {

        }

        /// <summary>
        /// Every member throws TrafficException with the same message, so any local route
        /// calculation fails at its first traffic query.
        /// </summary>
        private class UnsupportedTrafficSource : ITrafficSource, IGenericTrafficSource {

            public TrafficInfo GetTrafficInfo(String tmc, DateTime time)
            {
                throw new TrafficException(
                    "Cannot use GeoStreamTraffic for locally calculated routes");
            }

            public TrafficInfo GetTrafficInfo(String tmc, DateTime time, TimeZone timezone)
            {
                throw new TrafficException(
                    "Cannot use GeoStreamTraffic for locally calculated routes");
            }

            public DateTime CreatedTime
            {
                get { throw new TrafficException("Cannot use GeoStreamTraffic for locally calculated routes"); }
            }
        }
    }
}
