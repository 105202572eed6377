/*
 * Converts an object to and from SerializationInfo for JSON; it exposes a minimum Version, and
 * Deserialize receives the expected type.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Internal
{
    public interface IJSONSerializationSurrogate
    {
        void Serialize(object obj, SerializationInfo info);

        object Deserialize(SerializationInfo info, Type expectedType);

        Version MinVersion { get; }
    }
}
