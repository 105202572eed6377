using System;

namespace Zennetia.SyraLor.Traffic
{
    /// <summary>
    /// Any source of traffic data. The kinds of source (by TMC, by link, by batch, native) are the
    /// interfaces that extend it; <see cref="Traffic"/> and <see cref="TrafficFetcher"/> take any.
    /// </summary>
    public interface IGenericTrafficSource
    {
    }
}
