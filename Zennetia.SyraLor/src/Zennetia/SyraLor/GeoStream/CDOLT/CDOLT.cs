/*
 * Serves JSON-RPC methods that let the signed-in user upload, replace, rename, share, delete and
 * query custom map layers kept as files in one data folder. Each user has an XML config named
 * "<UserID>.config" that lists their layers. Each layer carries a config holding its owner and the
 * IDs of the users who share it. Every change to configs or caches runs under StackTile.SyncLock,
 * the lock that StackTile.RepositoryEntries is shared under, and that dictionary caches one open
 * repository per key of username plus layer name. Queries find the layer in the caller's config,
 * fetch or create its cached repository, make it the current thread's repository and then call
 * DataQuery. Uploads need a fixed order: UploadStart writes a session file, and UploadComplete or
 * UpdateComplete checks it, moves the uploaded files to user-prefixed names and deletes it.
 */
using Zennetia.SyraLor.Diagnostics;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Serialization;
using System.Web;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Exceptions;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.CDOLT
{
	/// <summary>
	/// JSON-RPC handler; public methods marked JsonRpcMethod act for this.user, while the internal
	/// static variants take explicit user IDs and do the work.
	/// </summary>
	public class CDOLT : Zennetia.SyraLor.GeoStream.Server.JSONHandler
	{
		#region Constants
        /// <summary>
        /// Paging in QueryLayerIndex is 1-based, so the first page starts at result 1.
        /// </summary>
        internal const int DefaultFirstResult = 1;
        /// <summary>
        /// Page size for QueryLayerIndex: a result set longer than this is returned in slices of at
        /// most 50 objects.
        /// </summary>
        public const int MAXQUERYRESULTS = 50;
        /// <summary>
        /// Value key and column name removed from every object QueryLayerIndex returns.
        /// </summary>
        private const string POLYROUTE_OBJECT_POI_KEY = "sublayermap";
		#endregion

		#region StaticConstructor
        /// <summary>
        /// Runs once before the class is first used and fixes CustomDataFolder for the life of the
        /// process.
        /// </summary>
        static CDOLT()
        {
            Log.Info("CDOLT Server started.");
            string customDataFolderSetting = ConfigurationManager.AppSettings["CustomDataFolder"];
            if (!string.IsNullOrEmpty(customDataFolderSetting))
            {
                // A relative setting is resolved against the web application's root; Path.Combine
                // returns the setting unchanged when it is already an absolute path.
                CustomDataFolder = Path.Combine(HttpRuntime.AppDomainAppPath, customDataFolderSetting);
            }
            else
            {
                CustomDataFolder = Path.Combine(HttpRuntime.AppDomainAppPath, "CustomData");
            }
        }
		#endregion

		#region Properties

        /// <summary>
        /// Root for user configs, layer data, style files and upload session files; set only by the
        /// static constructor.
        /// </summary>
        public static string CustomDataFolder { get; private set; }

		#endregion

		#region PrivateMethods  
        /// <summary>
        /// Resolves fileName inside CustomDataFolder and throws ArgumentException when the result
        /// lands outside it; several callers call it only for this check and discard the path.
        /// </summary>
        private static string GetCustomDataPath(string fileName)
        {
            string basePath = Path.GetFullPath(CustomDataFolder);
            // The trailing separator stops a sibling folder from passing the prefix test; for
            // example, "CustomData2\x" does not start with "CustomData\".
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // Both paths are fully normalised first, so with base "C:\app\CustomData" a name of
            // "..\web.config" becomes "C:\app\web.config", fails the test and throws. The
            // comparison ignores case.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid file name: " + fileName);
            }
            return fullPath;
        }

        /// <summary>
        /// Loads the XML config of one user from "&lt;UserID&gt;.config"; because the ID is
        /// numeric, the path cannot leave the folder.
        /// </summary>
        internal static UserConfig LoadUserConfig(ulong UserID)
        {
            string userConfigFileName = Path.Combine(CustomDataFolder, string.Format("{0}.config", UserID));
            UserConfig userConfig = null;
            
            try
            {
                userConfig = UserConfig.Load(userConfigFileName);
            }
            catch (Exception e)
            {
                // Any load failure, such as a missing or malformed file, reaches the RPC caller as
                // a GeoStreamRPCException with the user ID and inner message added.
                throw new GeoStreamRPCException("Unable to open users config file" + UserID + e.Message, e);
            }

            return userConfig;
        }
		#endregion
		#region PublicMethods

		[Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("RenameLayer", Collated = false)]
        public bool RenameLayer(string oldLayerName, string newLayerName)
        {
            // Renames the layer on behalf of the caller, who must own it.
            return RenameLayerForUser(this.user.Username, this.user.UserID, oldLayerName, newLayerName);
        }

        /// <summary>
        /// Points a user's config at another GeoStream server; loading and saving both run under
        /// the shared lock, so no other config edit can interleave.
        /// </summary>
        internal static void SetUserGeoStreamServer(ulong UserID, string geoStreamServerAddress)
        {
            lock (StackTile.SyncLock)
            {
                UserConfig userConfig = LoadUserConfig(UserID);
                if (userConfig == null)
                {
                    return;
                }
                userConfig.GeoStreamServer = geoStreamServerAddress;
                userConfig.Save();
            }
        }

        /// <summary>
        /// Renames a layer that UserID owns in the owner's config and in the config of every user
        /// who shares it, then moves its cached repository to the new key. It throws
        /// PermissionException when the caller is not the recorded owner.
        /// </summary>
        internal static bool RenameLayerForUser(string username, ulong UserID, string oldLayerName, string newLayerName)
        {
            UserConfig userConfig = LoadUserConfig(UserID);
            if (userConfig == null)
            {
                Log.Error("Renaming Layer: FAILED because userID {0} does not exist.", UserID);
                return false;
            }

            lock (StackTile.SyncLock)
            {
                CDOLTLayer l = userConfig.GetLayer(oldLayerName);
                if (l == null ||
                    l.Config == null ||
                    !l.Config.HasOwner ||
                    l.Config.Owner != UserID)
                {
                    Log.Error("Renaming Layer: FAILED because userID {0} does not have permission to modify layer {1}.", UserID, oldLayerName);
                    throw new PermissionException(string.Format("rename layer {0}", oldLayerName));
                }

                DateTime now = System.DateTime.Now;
                // Checked only so that a new name which would put the "<Owner>_<newName>.config"
                // layer config outside the data folder throws before anything changes.
                GetCustomDataPath(string.Format("{0}_{1}.config", l.Config.Owner, newLayerName));
                l.Rename(newLayerName);

                // Each sharing user has their own copy of the layer entry, so each copy is renamed
                // and saved on its own. Users whose config is null or who lack the layer are
                // skipped. Every copy gets the same timestamp from "now".
                foreach (ulong userid in l.Config.Users)
                {
                    UserConfig cfg = LoadUserConfig(userid);
                    if (cfg != null)
                    {
                        CDOLTLayer userLayer = cfg.GetLayer(oldLayerName);
                        if (userLayer != null)
                        {
                            userLayer.LayerName = newLayerName;
                            userLayer.LastUpdate = now.Ticks;
                            userLayer.LayerConfigName = l.LayerConfigName;
                            cfg.Save();
                        }
                    }
                }

                // Cache keys are plain concatenations ("alice" + "roads" gives "aliceroads"), so
                // the open repository is kept and only its key changes.
                if (StackTile.RepositoryEntries.ContainsKey(username + oldLayerName) == true)
                {
                    RepositoryEntry repository = StackTile.RepositoryEntries[username + oldLayerName];
                    StackTile.RepositoryEntries.Remove(username + oldLayerName);
                    StackTile.RepositoryEntries.Add(username + newLayerName, repository);
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the target username through ServerAuthenticator.Users and returns false without
        /// changes when it is unknown; the caller must own the layer.
        /// </summary>
        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("AddUserToLayer", Collated = false)]
        public bool AddUserToLayer(string layerName, string usernameToAdd)
        {
            if (ServerAuthenticator.Users.ContainsKey(usernameToAdd) == true)
            {
                ulong userIDToAdd = ServerAuthenticator.Users[usernameToAdd].UserID;
                return AddUserToLayerForOwner(layerName, this.user.UserID, userIDToAdd);
            }
            else
            {
                Log.Error("Adding user to layer: FAILED because userID {0} does not exist.", usernameToAdd);
                return false;
            }
        }

        /// <summary>
        /// Writes an empty UserData document with no layers for a new user. It returns true only
        /// when it created the file, and never overwrites an existing config.
        /// </summary>
        internal static bool CreateUserConfigFile(string Username, ulong UserID)
        {
            string userConfigFileName = Path.Combine(CustomDataFolder, UserID.ToString() + ".config");
            if (File.Exists(userConfigFileName) == false)
            {
                using (TextWriter w = new StreamWriter(File.Create(userConfigFileName)))
                {
                    w.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    w.WriteLine("<UserData xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"3.7.0.1\">");
                    w.WriteLine("<Layers>");
                    w.WriteLine("</Layers>");
                    w.WriteLine("</UserData>");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Shares an owned layer. The target's ID is added to the layer config, which is saved, and
        /// the layer is then added to the target's own config.
        /// </summary>
        internal static bool AddUserToLayerForOwner(string layerName, ulong UserID, ulong UserIDToAdd)
        {
            UserConfig userConfig = LoadUserConfig(UserID);

            if (userConfig == null)
            {
                return false;
            }

            lock (StackTile.SyncLock)
            {
                CDOLTLayer l = userConfig.GetLayer(layerName);

                if (l == null)
                {
                    return false;
                }

                // A layer with no config or no owner counts as not owned, so the call throws
                // instead of returning false.
                if (l.Config != null &&
                    l.Config.HasOwner &&
                    l.Config.Owner == UserID)
                {
                    l.Config.AddUser(UserIDToAdd);
                    l.Config.Save();
                    UserConfig userConfigToAdd = LoadUserConfig(UserIDToAdd);
                    // If the target's config loads as null, the layer config has already been
                    // saved with the new user while the method still returns false.
                    if (userConfigToAdd != null)
                    {
                        userConfigToAdd.AddLayer(l);
                        userConfigToAdd.Save();
                        return true;
                    }
                }
                else
                {
                    Log.Error("Adding user to layer: FAILED because userID {0} does not have permission to modify layer {1}.", UserID, layerName);
                    throw new PermissionException(string.Format("add users to {0}", layerName));
                }
            }

            return false;
        }

        /// <summary>
        /// Username lookup mirrors AddUserToLayer; an unknown name returns false without changes.
        /// </summary>
        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("RemoveUserFromLayer", Collated = false)]
        public bool RemoveUserFromLayer(string layerName, string usernameToRemove)
        {
            if (ServerAuthenticator.Users.ContainsKey(usernameToRemove) == true)
            {
                ulong userIDToRemove = ServerAuthenticator.Users[usernameToRemove].UserID;
                return RemoveUserFromLayerForOwner(layerName, this.user.UserID, userIDToRemove);
            }
            else
            {
                Log.Error("Removing user from layer: FAILED because userID {0} does not exist.", usernameToRemove);
                return false;
            }
        }

        /// <summary>
        /// Works from the config of the user being removed. The layer is found there, its config
        /// must name UserID as owner, and then the user is dropped from the layer config and the
        /// layer from their own config.
        /// </summary>
        internal static bool RemoveUserFromLayerForOwner(string layerName, ulong UserID, ulong UserIDToRemove)
        {
            UserConfig userConfig = LoadUserConfig(UserIDToRemove);
            if (userConfig == null)
            {
                Log.Error("Removing user from layer: FAILED because user {0} does not exist.", UserID);
                return false;
            }

            lock (StackTile.SyncLock)
            {
                CDOLTLayer l = userConfig.GetLayer(layerName);
                if (l == null)
                {
                    Log.Error("Removing user from layer: FAILED because layer {0} does not exist.", layerName);
                    return false;
                }
                if (l.Config != null
                    && l.Config.HasOwner == true
                    && l.Config.Owner == UserID)
                {
                    l.Config.RemoveUser(UserIDToRemove);
                    l.Config.Save();
                    userConfig.RemoveLayer(layerName);
                    userConfig.Save();
                    return true;
                }
                else
                {
                    Log.Error("Removing user from layer: FAILED because userID {0} does not have permission to modify layer {1}.", UserID, layerName);
                    throw new PermissionException(string.Format("remove users from {0}", layerName));
                }
            }
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("DeleteLayer", Collated = false)]
        public bool DeleteLayer(string layername)
        {
            return DeleteLayerForUser(this.user.Username, this.user.UserID, layername);
        }

        /// <summary>
        /// Removes the layer from the config of every listed user and deletes the data, style and
        /// layer-config files found on each entry. It returns true only when every user's config
        /// loaded and held the layer.
        /// </summary>
        private static bool DeleteLayerForAllUsers(List<ulong> UsersWithLayer, ulong OwnerUserID, string layerName)
        {
            bool allUsersDeleted = true;
            string file = null;
            string styleFile = null;
            
            foreach (ulong userid in UsersWithLayer)
            {
                UserConfig userConfig = LoadUserConfig(userid);
                if (userConfig == null)
                {
                    allUsersDeleted = false;
                    continue;
                }

                // The entry is read before RemoveLayer so its file names stay available after it
                // has left the config.
                CDOLTLayer l = userConfig.GetLayer(layerName);
                string layerConfigName;
                
                if (layerName != null)
                {
                    bool deletedLayer = userConfig.RemoveLayer(layerName);
                    if (deletedLayer)
                    {
                        file = l.FileName;
                        styleFile = l.StyleName;
                        layerConfigName = l.LayerConfigName;
                        userConfig.Save();
                        // All users' entries point at the same files, so the first pass deletes
                        // them and later passes find no file to delete.
                        InternalRemoveFromStackTileMap(OwnerUserID + layerName, file, styleFile, layerConfigName);
                    }
                    else
                    {
                        allUsersDeleted = false;
                    }
                }
                else
                {
                    allUsersDeleted = false;
                }
            }
            if (allUsersDeleted)
            {
                Log.Info("Deleted layer {0}.", layerName);
            }
            else
            {
                Log.Warn("Deleted layer {0}. Could not be deleted for all users.", layerName);
            }
           
            return allUsersDeleted;
        }

        /// <summary>
        /// Deletes a layer the caller owns from every sharing user. A missing layer or config
        /// returns false; a layer owned by someone else throws PermissionException.
        /// </summary>
        internal static bool DeleteLayerForUser(string username, ulong UserID, string layername)
        {
            UserConfig userConfig = LoadUserConfig(UserID);
            if (userConfig == null)
            {
                return false;
            }

            // Lock the users config so that no other user can change it until we finish with it
            bool result = false;
            lock (StackTile.SyncLock)
            {
                CDOLTLayer l = userConfig.GetLayer(layername);
                if (l != null)
                {
                    if (l.Config == null || l.Config.HasOwner == false || l.Config.Owner != UserID)
                    {
                        Log.Error("Delete layer: FAILED because userID {0} does not have permission to modify layer {1}.", UserID, layername);
                        throw new PermissionException(string.Format("delete layer {0}", layername));
                    }
                    // Drops and disposes the owner's cached repository before any file is deleted;
                    // the null names delete no files here.
                    InternalRemoveFromStackTileMap(username + layername, null, null, null);
                    // The user list comes from the layer config; UploadComplete adds the owner to
                    // it, so the owner's own entry is removed in this pass as well.
                    result = DeleteLayerForAllUsers(l.Config.Users, l.Config.Owner, layername);
                }
            }
            return result;
        }


        /// <summary>
        /// Returns null when the caller has no config, otherwise only the layers that pass IsValid;
        /// rejected layers are logged and left out.
        /// </summary>
        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("GetLayers", Collated = false)]
        public CustomLayer[] GetLayers()
        {
            UserConfig userConfig = LoadUserConfig(this.user.UserID);
            if (userConfig == null)
            {
                return null;
            }

            List<CustomLayer> layers = new List<CustomLayer>();

            lock (StackTile.SyncLock)
            {
                foreach (CDOLTLayer layer in userConfig.Layers)
                {
                    if (layer.IsValid())
                    {
                        layers.Add(layer.ToCustomLayer());
                    }
                    else
                    {
                        Log.Error("GetLayers found an invalid layer. All layers must have indexed columns.");
                    }
                }
            }

            return layers.ToArray();
        }

        /// <summary>
        /// Makes the caller's named layer the current thread's repository and returns false when
        /// the layer is not in the caller's config. The query methods below call it first and
        /// return an empty array on false.
        /// </summary>
        private bool InternalSetLayerRepository(string layerName)
        {
            UserConfig config = LoadUserConfig(this.user.UserID);

            CDOLTLayer layer = null;

            lock (StackTile.SyncLock)
            {
                layer = config.GetLayer(layerName);
                if (layer == null)
                {
                    return false;
                }
                if (StackTile.RepositoryEntries.ContainsKey(this.user.Username + layerName) == true)
                {
                    // Set on the thread so that the following DataQuery call, which takes no
                    // repository argument, runs against this layer's data.
                    Repository.CurrentThreadRepository = StackTile.RepositoryEntries[this.user.Username + layerName].Repository;
                }
                else
                {
                    // Kept in the tile map like the tiles' repositories, so later queries reuse it and removing the layer disposes it.
                    RepositoryEntry entry = new RepositoryEntry(new SimpleRepository(Path.Combine(CustomDataFolder, layer.FileName)), Path.Combine(CustomDataFolder, layer.StyleName));
                    StackTile.RepositoryEntries.Add(this.user.Username + layerName, entry);
                    Repository.CurrentThreadRepository = entry.Repository;
                }
            }

            return true;
        }



        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerStreets", Collated = false)]
        public Street[] QueryLayerStreets(string layerName, LatLon[] points, StreetType type)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Street[0] { };
            }
            return DataQuery.QueryStreets(points, type);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerStreets", Collated = false)]
        public Street[] QueryLayerStreets(string layerName, BoundingBox bbox, StreetType type)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Street[0] { };
            }
            return DataQuery.QueryStreets(bbox, type);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("FindLayerNearestPolygons", Collated = false)]
        public Polygon[] FindLayerNearestPolygon(string layerName, LatLon location, string tableName)
        {
            // Without a simplification level the call is forwarded with 0.
            return FindLayerNearestPolygon(layerName, location, tableName, 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("FindLayerNearestPolygons", Collated = false)]
        public Polygon[] FindLayerNearestPolygon(string layerName, LatLon location, string tableName, double simplificationLevel)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Polygon[0] { };
            }

            return DataQuery.FindNearestPolygons(location, tableName, simplificationLevel);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("FindLayerNearestLines", Collated = false)]
        public Line[] FindLayerNearestLines(string layerName, LatLon location, string tableName)
        {
            // Forwards with a simplification level of 0.
            return FindLayerNearestLines(layerName, location, tableName, 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("FindLayerNearestLines", Collated = false)]
        public Line[] FindLayerNearestLines(string layerName, LatLon location, string tableName, double SimplificationLevel)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Line[0] { };
            }

            return DataQuery.FindNearestLines(location, tableName);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("FindLayerNearestPoints", Collated = false)]
        public PointFeature[] FindLayerNearestPoints(string layerName, LatLon location, string tableName)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new PointFeature[0] { };
            }

            return DataQuery.FindNearestPoints(location, tableName);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPolygons", Collated = false)]
        public Polygon[] QueryLayerPolygons(string layerName, BoundingBox bbox, string tableName)
        {
            // Forwards with a simplification level of 0.
            return QueryLayerPolygons(layerName, bbox, tableName, 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPolygons", Collated = false)]
        public Polygon[] QueryLayerPolygons(string layerName, BoundingBox bbox, string tableName, double simplificationLevel)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Polygon[0] { };
            }

            return DataQuery.QueryPolygons(bbox, tableName, simplificationLevel);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPolygonsAtPoint", Collated = false)]
        public Polygon[] QueryLayerPolygonsAtPoint(string layerName, LatLon location, string tableName)
        {
            return QueryLayerPolygonsAtPoint(layerName, location, tableName, 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPolygonsAtPoint", Collated = false)]
        public Polygon[] QueryLayerPolygonsAtPoint(string layerName, LatLon location, string tableName, double simplificationLevel)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Polygon[0] { };
            }

            return DataQuery.QueryPolygonsAtPoint(location, tableName);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPoints", Collated = false)]
        public PointFeature[] QueryLayerPoints(string layerName, BoundingBox bbox, string tableName)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new PointFeature[0] { };
            }

            return DataQuery.QueryPoints(bbox, tableName);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerLines", Collated = false)]
        public Line[] QueryLayerLines(string layerName, BoundingBox bbox, string tableName)
        {
            // Forwards with a simplification level of 0.
            return QueryLayerLines(layerName, bbox, tableName, 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerLines", Collated = false)]
        public Line[] QueryLayerLines(string layerName, BoundingBox bbox, string tableName, double simplificationLevel)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Line[0] { };
            }

            return DataQuery.QueryLines(bbox, tableName, simplificationLevel);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPOI", Collated = false)]
        public Poi[] QueryLayerPOI(string layerName, BoundingBox bbox)
        {
            // Null types and a null name substring are passed on to DataQuery.QueryPoi.
            return QueryLayerPOI(layerName, bbox, null, null);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerPOI", Collated = false)]
        public Poi[] QueryLayerPOI(string layerName, BoundingBox bbox, PoiType[] type, string nameSubstring)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new Poi[0] { };
            }

            return DataQuery.QueryPoi(bbox, type, nameSubstring);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerLinks", Collated = false)]
        public StreetLink[] QueryLayerLinks(string layerName, BoundingBox bbox)
        {
            if (this.InternalSetLayerRepository(layerName) == false)
            {
                return new StreetLink[0] { };
            }

            return DataQuery.QueryLinks(bbox);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerIndex", Collated = false)]
        public QueryResult QueryLayerIndex(string layerName, QueryType condition, object value)
        {
            // Starts at the first result with no simplification.
            return QueryLayerIndex(layerName, condition, value, DefaultFirstResult , 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerIndex", Collated = false)]
        public QueryResult QueryLayerIndex(string layerName, QueryType condition, object value, int FirstResult)
        {
            return QueryLayerIndex(layerName, condition, value, FirstResult, 0);
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("QueryLayerIndex", Collated = false)]
        public QueryResult QueryLayerIndex(string layerName, QueryType condition, object value, int FirstResult, double simplificationLevel)
        {
            UserConfig layerData = LoadUserConfig(this.user.UserID);
            if (layerData == null)
            {
                return null;
            }

            CDOLTLayer Layer = null;
            string indexName = string.Empty;

            // Layer and index name are read under the lock; the query itself runs outside it so
            // long queries do not block tile requests.
            lock (StackTile.SyncLock)
            {
                Layer = layerData.GetLayer(layerName);

                if (Layer == null)
                {
                    return null;
                }

                if (Layer.DefaultIndex == null)
                {
                    return null;
                }

                indexName = Layer.DefaultIndex.Name;
            }

            GISObject[] results = null;
            QueryResult r = new QueryResult();

            r.value = value;
            r.condition = condition;
            r.DisplayColumn = Layer.DefaultIndex.Column.Name;

            // Same fetch-or-create of the cached repository as InternalSetLayerRepository, keyed
            // by username plus layer name.
            lock (StackTile.SyncLock)
            {
                if (StackTile.RepositoryEntries.ContainsKey(this.user.Username + layerName))
                {
                    Repository.CurrentThreadRepository = StackTile.RepositoryEntries[this.user.Username + layerName].Repository;
                }
                else
                {
                    RepositoryEntry entry = new RepositoryEntry(new SimpleRepository(
                        Path.Combine(CustomDataFolder, Layer.FileName)), Path.Combine(CustomDataFolder, Layer.StyleName));
                    StackTile.RepositoryEntries.Add(this.user.Username + layerName, entry);
                    Repository.CurrentThreadRepository = entry.Repository;
                }
            }

            results = DataQuery.QueryIndex(indexName, condition, value, simplificationLevel);

            if (results == null || results.Length == 0)
            {
                return null;
            }

            // Paging applies only above 50 matches. With 50 or fewer, FirstResult is ignored and
            // the whole set comes back with FirstResult set to 1.
            if (results.Length > MAXQUERYRESULTS)
            {
                if ((FirstResult > results.Length) || (FirstResult < 1))
                {
                    return null;
                }

                // Example with 120 matches: FirstResult 51 gives 120 - 51 + 1 = 70, capped at 50,
                // copied from index 50; FirstResult 101 gives 20 objects.
                int numResultsToReturn = results.Length - FirstResult + 1;
                if (numResultsToReturn > MAXQUERYRESULTS)
                {
                    numResultsToReturn = MAXQUERYRESULTS;
                }
                GISObject[] tempResults = new GISObject[numResultsToReturn];
                Array.ConstrainedCopy(results, FirstResult - 1, tempResults, 0, numResultsToReturn);

                r.result = tempResults;
                r.Count = numResultsToReturn;
                r.FirstResult = FirstResult;
                r.TotalResults = results.Length;

            }
            else
            {
                r.result = results;
                r.Count = r.TotalResults = results.Length;
                r.FirstResult = 1;
            }

            // Strips the "sublayermap" value from each returned object. The new column array is
            // one shorter, so a matching object's column list must contain that name exactly once.
            foreach (GISObject ob in r.result)
            {
                if (ob.m_values.ContainsKey(POLYROUTE_OBJECT_POI_KEY))
                {
                    ob.m_values.Remove(POLYROUTE_OBJECT_POI_KEY);
                    string[] cols = new string[ob.m_columns.Length - 1];
                    int idx = 0;
                    foreach (string col in ob.m_columns)
                    {
                        if (!POLYROUTE_OBJECT_POI_KEY.Equals(col))
                        {
                            cols[idx] = col;
                            ++idx;
                        }
                    }
                    ob.m_columns = cols;
                }
            }
            // The layer's column definitions are copied into the result so the caller can read
            // every object's values.
            r.Columns = new CustomDataColumn[Layer.Columns.Length];
            Layer.Columns.CopyTo(r.Columns, 0);

            return r;
        }
                
        
        /// <summary>
        /// Opens an upload session and returns its 32-hex-digit ID in GUID "N" format. The session
        /// file "&lt;ID&gt;.UPLOAD" holds one line of "filename,hash", and later steps resolve the
        /// stored filename through GetCustomDataPath.
        /// </summary>
        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("UploadStart", Collated = false)]
        public string UploadStart(string GBFSFilename, int DataSetHash)
        {
            Log.Info("Starting layer upload: {0}", GBFSFilename);

            // Create directory if it doesn't exist
            System.IO.Directory.CreateDirectory(CustomDataFolder);
            
            // Create the upload session file
            string uploadSessionID = Guid.NewGuid().ToString("N");
            string uploadSessionFile = Path.Combine(CustomDataFolder, string.Format("{0}.UPLOAD", uploadSessionID));
            using (StreamWriter sw = File.CreateText(uploadSessionFile))
            {
                sw.WriteLine(string.Format("{0},{1}", GBFSFilename, DataSetHash));
            }

            return uploadSessionID;
        }

        /// <summary>
        /// Returns the filename from the session's first line; for "roads.gbfs,12345" it returns
        /// "roads.gbfs". The ID goes through GetCustomDataPath, so it cannot point outside the
        /// folder.
        /// </summary>
        internal static string ReadUploadLayerName(string uploadSessionID)
        {
            string uploadSessionFile = GetCustomDataPath(string.Format("{0}.UPLOAD", uploadSessionID));
            string line = string.Empty;

            using (StreamReader sr = File.OpenText(uploadSessionFile))
            {
                line = sr.ReadLine();
            }

            string[] strings = line.Split(new char[] { ',' });
            return strings[0].Trim();
        }

        /// <summary>
        /// Parses the hash from the second field of the session's first line; for
        /// "roads.gbfs,12345" it returns 12345, and int.Parse throws on a non-numeric field.
        /// </summary>
        private int InternalGetUploadHashCode(string uploadSessionID)
        {
            string uploadSessionFile = GetCustomDataPath(string.Format("{0}.UPLOAD", uploadSessionID));
            string line = string.Empty;

            using (StreamReader sr = File.OpenText(uploadSessionFile))
            {
                line = sr.ReadLine();
            }

            string[] strings = line.Split(new char[] { ',' });
            return int.Parse(strings[1].Trim());
        }

        /// <summary>
        /// Returns {-1} when the session file does not exist. Otherwise it returns one integer per
        /// line after the header, so any non-numeric line makes int.Parse throw.
        /// </summary>
        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("UploadStatus", Collated = false)]
        public int[] UploadStatus(string uploadSessionID)
        {
            string uploadSessionFile = GetCustomDataPath(string.Format("{0}.UPLOAD", uploadSessionID));
            if (File.Exists(uploadSessionFile) == false)
            {
                return new List<int> { -1 }.ToArray();
            }

            List<int> sections = new List<int>();
            using (StreamReader sr = new StreamReader(uploadSessionFile))
            {
                sr.ReadLine();
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    sections.Add(int.Parse(line.Trim()));
                }
            }

            return sections.ToArray();
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("UpdateComplete", Collated = false)]
        public bool UpdateComplete(string layerName, string uploadSessionID, string camFilename)
        {
            if (this.user == null)
            {
                throw new AuthenticationRequiredException();
            }

            UserConfig userConfig = LoadUserConfig(this.user.UserID);
            if (userConfig == null)
            {
                return false;
            }

            string oldStylePath = string.Empty;
            string camPathExisting = GetCustomDataPath(camFilename);
            // Example: user 42 uploading "roads.cam" produces "42_roads.cam"; both paths are
            // checked to stay inside the data folder.
            string CamPath = GetCustomDataPath(string.Format("{0}_{1}", this.user.UserID, camFilename));

            lock (StackTile.SyncLock)
            {
                CDOLTLayer existingLayer = userConfig.GetLayer(layerName);
                if (existingLayer == null ||
                    existingLayer.Config == null ||
                    !existingLayer.Config.HasOwner ||
                    existingLayer.Config.Owner != this.user.UserID)
                {
                    // On a permission failure the session file and the uploaded style file are
                    // removed before throwing, so nothing of the failed update stays on disk.
                    File.Delete(GetCustomDataPath(string.Format("{0}.UPLOAD", uploadSessionID)));
                    File.Delete(camPathExisting);
                    Log.Error("Layer update : FAILED because user {0} does not have permission to modify layer {1}.", this.user.UserID, layerName);
                    throw new PermissionException(string.Format("update layer {0}", layerName));
                }
                
                oldStylePath = existingLayer.StyleName;
                existingLayer.StyleName = System.IO.Path.GetFileName(CamPath);
                // The timestamp is stored as UTC ticks.
                existingLayer.LastUpdate = DateTime.Now.ToUniversalTime().Ticks;


            }

            lock (StackTile.SyncLock)
            {
                userConfig.Save();
                // The cached repository entry is dropped here without being disposed, so the next
                // query builds a fresh one with the new style.
                if (StackTile.RepositoryEntries.ContainsKey(this.user.Username + layerName) == true)
                {
                    StackTile.RepositoryEntries.Remove(this.user.Username + layerName);
                }
                // The old style file is deleted before the move; File.Move throws when the
                // destination exists, which happens when the old and new style names are equal.
                File.Delete(Path.Combine(CustomDataFolder, oldStylePath));
                File.Move(camPathExisting, CamPath);
            }

            File.Delete(GetCustomDataPath(string.Format("{0}.UPLOAD", uploadSessionID)));

            Log.Info("Layer update complete: {0}", layerName);
            
            return true;
        }

        [Zennetia.SyraLor.GeoStream.Server.JsonRpcMethod("UploadComplete", Collated = false)]
        public bool UploadComplete(CustomLayer newLayer, string uploadSessionID, string camfilename, bool replace)
        {
            if (this.user == null)
            {
                throw new AuthenticationRequiredException();
            }

            string GBFSUploadFileNameExisting = ReadUploadLayerName(uploadSessionID);
            string oldFileName = string.Empty;
            string oldStyleName = string.Empty;
            string oldLayerConfigName = string.Empty;
            int UploadHashCode = InternalGetUploadHashCode(uploadSessionID);
            // The uploaded file must report the dataset hash stored at UploadStart, otherwise the
            // upload fails and no config is changed.
            using (SimpleRepository repository = new SimpleRepository(GetCustomDataPath(GBFSUploadFileNameExisting)))
            {
                if (repository.DatasetHashCode != UploadHashCode)
                {
                    Log.Error("Layer upload : FAILED for layer {0} because of a datasethash mismatch.", newLayer.Name);
                    throw new Exception("GBFS upload error: Hash mismatch");
                }
            }

            string camPathExisting = GetCustomDataPath(camfilename);
            string camPath = GetCustomDataPath(string.Format("{0}_{1}", this.user.UserID, camfilename));
            string GBFSUploadFileNameExistingFullPath = GetCustomDataPath(GBFSUploadFileNameExisting);
            string GBFSFilePath = GetCustomDataPath(string.Format("{0}_{1}", this.user.UserID, GBFSUploadFileNameExisting));
            string layerConfigFile = string.Format("{0}_{1}.config", this.user.UserID, newLayer.Name);
            // Checked only so that a layer name which would put its config file outside the data
            // folder throws before any change.
            GetCustomDataPath(layerConfigFile);
            string userConfigFile = Path.Combine(CustomDataFolder, string.Format("{0}.config", this.user.UserID));                        

            CDOLTLayer layerToWrite;
            UserConfig userConfig;

            lock (StackTile.SyncLock)
            {
                // A user with no config yet gets one created with the new layer as its only entry,
                // and replace keeps the caller's value in this branch.
                if (File.Exists(userConfigFile) == false)
                {
                    userConfig = UserConfig.Create(userConfigFile);
                    layerToWrite = new CDOLTLayer(newLayer, GBFSFilePath, camPath);
                    userConfig.Layers.Add(layerToWrite);
                }
                else
                {
                    userConfig = UserConfig.Load(userConfigFile);
                    layerToWrite = userConfig.GetLayer(newLayer.Name);

                    if (layerToWrite != null)
                    {
                        replace = true;
                    }
                    else
                    {
                        replace = false;
                        layerToWrite = new CDOLTLayer(newLayer, GBFSFilePath, camPath);
                        userConfig.Layers.Add(layerToWrite);
                    }
                }

                if (replace)
                {
                    // Replacing needs ownership; a layer entry without a config or owner also
                    // throws.
                    if (layerToWrite.Config == null ||
                        !layerToWrite.Config.HasOwner ||
                        layerToWrite.Config.Owner != this.user.UserID)
                    {
                        Log.Error("Layer upload : FAILED because user {0} does not have permission to modify layer {1}.", this.user.UserID, layerToWrite.LayerName);
                        throw new PermissionException(string.Format("replace layer {0}", layerToWrite.LayerName));
                    }

                    // The old layer config is only removed when its name differs from the new one.
                    if (layerConfigFile != layerToWrite.LayerConfigName)
                    {
                        oldLayerConfigName = layerToWrite.LayerConfigName;
                    }
                    // The old file names are kept so InternalRemoveFromStackTileMap can delete
                    // them once the new entry is saved.
                    oldFileName = layerToWrite.FileName;
                    oldStyleName = layerToWrite.StyleName;
                    // The old entry is swapped for a fresh one, so any earlier state on that
                    // entry, including its user list, is not carried over.
                    userConfig.Layers.Remove(layerToWrite);
                    layerToWrite = new CDOLTLayer(newLayer, GBFSFilePath, camPath);
                    userConfig.Layers.Add(layerToWrite);
                }

                layerToWrite.LayerConfigName = layerConfigFile;
                layerToWrite.Config.HasOwner = true;
                layerToWrite.Config.Owner = this.user.UserID;
                // The owner is listed among the layer's users, which makes DeleteLayerForAllUsers
                // remove the owner's entry too.
                layerToWrite.Config.AddUser(this.user.UserID);
                layerToWrite.DatasetHash = UploadHashCode;
                layerToWrite.Config.Save();

                userConfig.Save();

                if (replace)
                {
                    // Disposes the cached repository and deletes the old files before the moves
                    // below, so an equal old and new name leaves no file in the way of File.Move.
                    InternalRemoveFromStackTileMap(this.user.Username + newLayer.Name, oldFileName, oldStyleName, oldLayerConfigName);
                }

                File.Move(camPathExisting, camPath);
                File.Move(GBFSUploadFileNameExistingFullPath, GBFSFilePath);
                // Reloads styles so the new style file takes effect.
                MapStyleCache.InitializeStyles();
            }

            File.Delete(GetCustomDataPath(string.Format("{0}.UPLOAD", uploadSessionID)));

            Log.Info("Layer upload complete: {0}", GBFSUploadFileNameExisting);

            return true;
        }

        /// <summary>
        /// Removes one cache entry, disposes its repository and deletes whichever of the three
        /// named files exist; null or empty names are skipped.
        /// </summary>
        private static void InternalRemoveFromStackTileMap(string UserNameLayerName, string oldFileName, string oldStyleName, string oldLayerConfigName)
        {
            //lock to prevent writing while a tile request is in progress
            lock (StackTile.SyncLock)
            {
                if (StackTile.RepositoryEntries.ContainsKey(UserNameLayerName) == true)
                {
                    RepositoryEntry repositoryEntry = StackTile.RepositoryEntries[UserNameLayerName];
                    StackTile.RepositoryEntries.Remove(UserNameLayerName);

                    // Clears the thread's current repository when it is the one being disposed, so
                    // this thread keeps no reference to it.
                    if ((Repository.CurrentThreadRepository == repositoryEntry.Repository))
                    {
                        Repository.CurrentThreadRepository = null;
                    }

                    repositoryEntry.Repository.Dispose();
                    repositoryEntry.Repository = null;
                    
                    // Disposal and the forced collection come before the deletes below, so handles
                    // held by the repository or by pending finalizers are released first.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                if (!string.IsNullOrEmpty(oldFileName) && File.Exists(Path.Combine(CustomDataFolder, oldFileName)))
                {
                    File.Delete(Path.Combine(CustomDataFolder, oldFileName));
                }

                if (!string.IsNullOrEmpty(oldStyleName) && File.Exists(Path.Combine(CustomDataFolder, oldStyleName)))
                {
                    File.Delete(Path.Combine(CustomDataFolder, oldStyleName));
                }

                if (!string.IsNullOrEmpty(oldLayerConfigName) && File.Exists(Path.Combine(CustomDataFolder, oldLayerConfigName)))
                {
                    File.Delete(Path.Combine(CustomDataFolder, oldLayerConfigName));
                }
            }
            
        }

		#endregion
	}
}
