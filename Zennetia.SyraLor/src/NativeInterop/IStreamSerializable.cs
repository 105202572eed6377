using System.IO;

namespace NativeInterop
{
    /// <summary>
    /// Version is a settable property so Load can pick the matching format before reading.
    /// </summary>
    internal interface IStreamSerializable
    {
        void Save(Stream stream);
        void Load(Stream stream);
        int Version { get; set; }
    }
}
