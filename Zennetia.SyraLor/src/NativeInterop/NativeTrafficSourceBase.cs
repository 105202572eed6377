/*
 * Lets a managed subclass act as a native traffic source: native code calls back with a pointer
 * and a count of link records, which are wrapped and passed to ProcessRequest. The native wrapper
 * is deleted once, by Dispose or by the finalizer.
 */
using System;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
	internal abstract class NativeTrafficSourceBase : INativeTrafficSource, IDisposable, IGenericTrafficSource
	{
		IntPtr unmanaged_source;
		/// <summary>
		/// Kept in a field so the delegate handed to native code is not garbage collected while
		/// native code can still call it.
		/// </summary>
		NativeTrafficInfoCallback callbackKeepAlive;
		protected abstract void ProcessRequest (ITrafficRequest request);

		public NativeTrafficSourceBase()
		{
			callbackKeepAlive = new NativeTrafficInfoCallback(GetLinkTrafficInfo);
			unmanaged_source = NativeTrafficMethods.CreateManagedSourceWrapper(callbackKeepAlive);
		}

		~NativeTrafficSourceBase()
		{
			Dispose(false);
		}

		private unsafe void GetLinkTrafficInfo(IntPtr linkInfo,int count)
		{
			ProcessRequest(new LinkInfoSet((LinkInfo*)linkInfo.ToPointer(),count));
		}

		public IntPtr UnmanagedSource
		{
			get { return unmanaged_source; }
		}

		bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				NativeTrafficMethods.DeleteManagedSourceWrapper(unmanaged_source);
				disposed = true;
			}
		}
	}
}
