/*
 * Abstract disposable wrapper whose subclasses supply and release a native handle.
 */
using System;

	namespace NativeInterop {
		abstract class NativeResource : IDisposable {
			internal abstract IntPtr Handle { get; }

			public abstract void Dispose();
		}
	}
