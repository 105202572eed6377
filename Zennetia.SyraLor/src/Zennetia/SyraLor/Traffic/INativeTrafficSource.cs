using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// Interface implemented by TrafficSources that wrap native traffic sources.
   /// </summary>
   [Unobfuscated]
   internal interface INativeTrafficSource
      : IDisposable, IGenericTrafficSource
   {
      /// <summary>
      /// Native handle of the wrapped source. It is valid only until Dispose is called.
      /// </summary>
      IntPtr UnmanagedSource { get; }
   }
}
