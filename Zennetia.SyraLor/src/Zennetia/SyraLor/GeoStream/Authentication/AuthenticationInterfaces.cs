using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
    /// <summary>
    /// Authentication failure kinds; members carry implicit values from 0 in declaration order.
    /// </summary>
    public enum Exceptions
    {
        AuthenticationRequiredException,
        AuthenticationTokenExpiredException,
        NoSuchUserException,
        NoSuchUserIdException,
        UnauthorizedException,
        UnauthorizedIpException,
        RequestedValidTimeTooLongException,
    }

    /// <summary>
    /// Supplies primary and backup paths for the auth, user info and friends files.
    /// </summary>
    public interface IAuthenticationSource
    {
        /// <summary>
        /// Path to the Auth.xml to be used
        /// </summary>
        string AuthFile { get; }
        /// <summary>
        /// Path to UserInfo.gbfs to be used
        /// </summary>
        string UserInfoFile { get; }
        /// <summary>
        /// Path to Friends.gbfs to be used
        /// </summary>
        string FriendsFile { get; }
        /// <summary>
        /// Path to the backup Auth.xml to be used
        /// </summary>
        string BackupAuthFile { get; }
        /// <summary>
        /// Path to the backup UserInfo.gbfs to be used
        /// </summary>
        string BackupUserInfoFile { get; }
        /// <summary>
        /// Path to the backup Friends.gbfs to be used
        /// </summary>
        string BackupFriendsFile { get; }
        /// <summary>
        /// Notifies the source which set of files was reloaded: the primary set or the backup set.
        /// </summary>
        void DidReloadPrimary();
        void DidReloadBackup();
    }

    /// <summary>
    /// Serialized through the JSON serializer; only members marked Serialize are written.
    /// </summary>
    [JSONSerializable]
    public struct NameHashPair
    {
        [Serialize]
        public string Name;
        [Serialize]
        public string Hash;
    }

    [JSONSerializable]
    public struct NameBoundingBoxPair
    {
        [Serialize]
        public string DataSetName;

        [Serialize]
        public RepositoryBoundingBoxData[] BoundingBoxData;
    }
}
