/*
 * Three protocol formats, Xml, Json and Binary, numbered 0 to 2.
 */
namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    [Unobfuscated]
    internal enum ProtocolFormat
    {
        Xml = 0,
        Json = 1,
        Binary = 2
    }
}
