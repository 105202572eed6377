using System.IO;
using Zalnetec.Library;
using Zalnetec.Library.Logging;
using Zennetia.SyraLor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Zennetia.SyraLor.Repositories;
using Zalnetec.Library.Net;
using zalnetec.awm.Configuration;

namespace zalnetec.awm.Syralor
{
    public static class SyralorRepositoryHelper
    {
        public static readonly string ZalnetecGeostreamServer = "http://tiles.geostream.example/Geostream";
        /// <summary>
        /// The default offline map folder under the roaming AppData folder. UseLocalRepository
        /// falls back to it, and the dialog's "Standard" button fills it in.
        /// </summary>
        public static readonly string DefaultMapDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrisatraMaps");

        /// <summary>
        /// Detail levels in meters by scale for an x/y scale factor of 96/96.
        /// </summary>
        public static readonly int[] navteqZooms = new int[] {
            1, 2, 4, 8, 16, 32, 64, 128, 192, 256, 384, 512, 1024, 2048, 4096, 8192, 16384, 32768, 75536, 124688 };

        /// <summary>
        /// One entry per zoom level, indexed like navteqZooms, with 20 entries each.
        /// </summary>
        public static readonly int[] basemapZooms = new int[] {
            1,2,4,8,15,30,61,121,181,242,363,484,969,1938,3875,7750,15500,31000,62000,124000 };

        /// <summary>
        /// Returns all Syralor data files of the given directory
        /// </summary>
        /// <param name="directory"></param>
        /// <returns>Dictionary with the file names as keys and the directories as values</returns>
        public static Dictionary<string,string> GetInstalledSyralorDataFiles(string directory)
        {
            // Only the top directory is searched. Keys are bare file names, so they are unique
            // within one listing. A directory that does not exist makes GetFiles throw.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            var dirInfo = new DirectoryInfo(directory);
            foreach(var file in dirInfo.GetFiles("*.gbfs"))
            {
                dict.Add(file.Name, file.FullName);
            }

            return dict;
        }

        /// <summary>
        /// Uses the GEOSTREAM repository which requests the map data from a Terminal Server
        /// </summary>
        /// <param name="disableLocalCache">If set to true the repository will not cache map images on the disk</param>
        public static void UseGeostreamRepository(bool disableLocalCache = false)
        {
            // The server comes from the configuration, not from ZalnetecGeostreamServer. The disk
            // tile cache is on unless disableLocalCache is set.
            Repository.Default = new GeoStreamRepository(PrisatraConfiguration.Instance.RepositoryServer) {
                UseDiskTileCache = !disableLocalCache
            };
        }
        
        /// <summary>
        /// Uses Syralor data files which where packed as Repositories
        /// </summary>
        /// <param name="directory"></param>
        /// <exception cref="ArgumentException"/>
        public static void UseLocalRepository(string directory)
        {
            // Fallback order is the given directory, then DefaultMapDirectory, then the
            // application directory. No exception is thrown here; the fallback is only logged.
            if (String.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                typeof(SyralorRepositoryHelper).GetLogger().Error("Syralor repository source was empty or didn't exist, using default source directory");
                
                if (Directory.Exists(DefaultMapDirectory))
                {
                    directory = DefaultMapDirectory;
                }
                else
                {
                    directory = ApplicationHelper.GetApplicationDirectory();
                }
            }
            
            // This replaces the process-wide default repository used by every later map query.
            Repository.Default = new MultiRepository(directory);
        }
    }
}
