/*
 * Supplies a list of imagery fetcher requests, plus a flag that forces a blank response.
 */
using System.Collections.Generic;

namespace NativeInterop
{
    internal interface IImagePartSource
    {
        List<ImageryFetcherBase> GetImagePartRequests();
        bool ShouldForceBlankResponse { get; }
    }
}
