/*
 * Contract for a messaging protocol that has a settable client, an identifier and a property bag.
 * Its SendMessage overloads send a request and return a ResponseStream, bounded by a TimeSpan
 * timeout, a cancellation signal, or both.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    [Unobfuscated]
    internal interface IContractionHierarchiesProtocol
    {
        Client Client { get; set; }

        string Identifier { get; }

        Dictionary<string, object> ClientProperties { get; set; }

        ResponseStream SendMessage(TimeSpan timeout, Request request);

        ResponseStream SendMessage(TimeSpan timeout, Request request, NativeInterop.ICancellationSignal cancellationToken);

        /// <summary>
        /// Here the timeout is itself a cancellation signal rather than a TimeSpan.
        /// </summary>
        ResponseStream SendMessage(Request request, NativeInterop.ICancellationSignal timeoutToken, NativeInterop.ICancellationSignal cancellationToken);
    }
}
