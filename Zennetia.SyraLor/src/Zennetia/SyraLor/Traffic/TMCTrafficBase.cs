/*
 * Owns a handle to a native real-time traffic source. The handle is created in the constructor and
 * deleted at most once, by Dispose or by the finalizer. Subclasses fill the source with entries.
 * GetTrafficInfo queries it for one TMC code through Traffic.GetTrafficSourceLinkSpeed, and
 * INativeTrafficSource exposes the raw handle.
 */
using System;

using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.Traffic
{
    public abstract class TMCTrafficBase : ITrafficSource, IGenericTrafficSource, INativeTrafficSource, IDisposable
    {
        protected DateTime m_CreatedTime;
        protected internal IntPtr native;
        private bool m_disposed = false;

        protected internal TMCTrafficBase()
        {
            native = NativeTrafficMethods.CreateRealTimeTrafficSource();
        }

        public DateTime CreatedTime
        {
            get { return m_CreatedTime; }
        }

        IntPtr INativeTrafficSource.UnmanagedSource
        {
            get { return native; }
        }

        void Dispose(bool disposing)
        {
            // The flag keeps the native delete from running twice when Dispose is called more than
            // once.
            if (!m_disposed)
            {
                NativeTrafficMethods.DeleteRealTimeTrafficSource(native);
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After explicit disposal the finalizer is suppressed, so it does not run
            // Dispose(false) as well.
            GC.SuppressFinalize(this);
        }

        ~TMCTrafficBase()
        {
            Dispose(false);
        }

        public TrafficInfo GetTrafficInfo(string tmc, DateTime date)
        {
            // This overload passes a null time zone, while the one below passes the caller's.
            return Traffic.GetTrafficSourceLinkSpeed(native,
                new string[] { tmc }, date, null);
        }
        public TrafficInfo GetTrafficInfo(string tmc, DateTime date, TimeZone timeZone)
        {
            return Traffic.GetTrafficSourceLinkSpeed(native,
                new string[] { tmc }, date, timeZone);
        }
    }
}
