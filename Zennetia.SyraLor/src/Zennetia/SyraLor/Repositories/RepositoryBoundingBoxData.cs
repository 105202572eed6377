using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Represents a repository and bounding boxes.
    /// </summary>
    [JSONSerializable]
    public struct RepositoryBoundingBoxData
    {
        /// <summary>
        /// Repository Name
        /// </summary>
        [Serialize] public string Name;
        /// <summary>
        /// Repository Hash
        /// </summary>
        [Serialize] public string Hash;

        /// <summary>
        /// Repository BoundingBoxes
        /// </summary>
        [Serialize] public BoundingBox[] BoundingBoxes;

        /// <summary>
        /// RepositoryType is internal and carries no Serialize attribute, unlike the fields above.
        /// </summary>
        internal RepositoryDataKind RepositoryType { get; set; }
    }
}
