/*
 * A serializable InvalidOperationException subtype that only this assembly can raise, because its
 * constructor is internal.
 */
using System;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
    [Serializable]
    public class RouteMatrixOperationNotSupportedException : InvalidOperationException
    {
        internal RouteMatrixOperationNotSupportedException(string message) : base(message)
        {
        }
    }
}
