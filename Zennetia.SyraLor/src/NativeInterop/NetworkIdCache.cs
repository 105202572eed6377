/*
 * Timed cache mapping network Guids to RoutingRequestOptions.
 */
using System;

namespace NativeInterop
{
internal class NetworkIdCache : TimedCache<Guid, RoutingRequestOptions>
	{
	}
}
