using System.IO;

namespace NativeInterop
{
    /// <summary>
    /// TimeoutMilliseconds is the time allowed for the answer to the serialized request.
    /// </summary>
    internal interface IStreamSerializable
    {
        void Save(Stream stream);
        void Load(Stream stream);
        int TimeoutMilliseconds { get; set; }
    }
}
