/*
 * Two serializable access-path exceptions that add nothing to the base type, so each inherits its
 * parsing of the stop and path index prefix and can be caught by its own type.
 */
#region

using System;
using System.Runtime.Serialization;
using NativeInterop;

#endregion

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    [Serializable]
    internal class InvalidAccessPathException : AccessPathExceptionBase
    {
        internal InvalidAccessPathException(String message) : base(message)
        {
        }

        /// <summary>
        /// Deserialization goes straight to the base constructor, so no index prefix is parsed on
        /// this path.
        /// </summary>
        protected InvalidAccessPathException(SerializationInfo info,
                                             StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    internal class LinkWithIdNotFoundException : AccessPathExceptionBase
    {
        internal LinkWithIdNotFoundException(String message)
            : base(message)
        {
        }

        protected LinkWithIdNotFoundException(SerializationInfo info,
                                              StreamingContext context)
            : base(info, context)
        {
        }
    }
}
