/*
 * Turns any traffic source into one the native layer can use: native sources pass through
 * unchanged, the other kinds get an adapter, and unknown types raise TrafficException.
 */
using System;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
	internal class NativeTrafficSourceFactory
	{
		public static INativeTrafficSource ToNativeSource(IGenericTrafficSource source)
		{
			// The checks run in this order, so a source that implements several of these
			// interfaces gets the first match.
			if(source is INativeTrafficSource)
				return source as INativeTrafficSource;
			if(source is IBatchTrafficSource)
				return new BatchSourceAdapter(source as IBatchTrafficSource);
			if(source is ITrafficSource)
				return new TrafficSourceAdapter(source as ITrafficSource);
			if(source is ILinkTrafficSource)
				return new LinkSourceAdapter(source as ILinkTrafficSource);

			throw new Zennetia.SyraLor.Exceptions.TrafficException (String.Format("Unknown traffic source type {0}",source.GetType()));
		}
	}
}
