/*
 * Keeps the process-wide table of data sets read from repository.config and hands them out by name
 * or as the default. The static constructor registers a config source with the shared reloader,
 * tries one load and then releases every thread blocked in WaitForLoad. Loading parses the file,
 * swaps in a new dictionary and then picks the default named by the root element. Callers turn a
 * list of names into a MultiRepository that becomes Repository.CurrentThreadRepository for the
 * current request thread.
 */
namespace NativeInterop {
    using System;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using System.Threading;
    using System.IO;
    using System.Xml;
    using System.Web;
    using System.Web.Hosting;
    using System.Xml.XPath;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Repositories;
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.Routing;
        
    using Zennetia.SyraLor.GeoStream.Server;

    internal class DataSetRegistry {

        /// <summary>
        /// Replaced as a whole on each load rather than changed in place; volatile so other threads
        /// see the newest dictionary and default.
        /// </summary>
        static volatile Dictionary<string, DataSet> s_dataSets;
        static volatile DataSet s_defaultDataSet;

        static internal string TileCacheDirectory {
            get { return GeoStreamSettings.TileCacheDirectory; }
        }

        /// <summary>
        /// Starts unsignalled and is set once at the end of the static constructor, so WaitForLoad
        /// blocks only until that first load attempt finishes, whether or not it succeeded.
        /// </summary>
        static readonly ManualResetEvent s_loaded = new ManualResetEvent(false);
        /// <summary>
        /// HostingEnvironment.MapPath returns null when not running under ASP.NET hosting, so the
        /// process working directory is used instead.
        /// </summary>
        static internal readonly string RootDirectory = (HostingEnvironment.MapPath("~")
            ?? Directory.GetCurrentDirectory());
        
        static internal void WaitForLoad() {
            s_loaded.WaitOne();
        }

        static readonly RepositoryConfigSource s_configSource;
        /// <summary>
        /// The source is registered before TryReload, so later reloads of the config go through the
        /// same object as the first one.
        /// </summary>
        static DataSetRegistry() {
            s_configSource = new RepositoryConfigSource();
            Zennetia.SyraLor.GeoStream.Server.Config.ConfigFileReloader.Instance.AddConfigSource(s_configSource);
            s_configSource.TryReload();
            s_loaded.Set();
        }

        public DataSetRegistry() {
        }

        static internal DataSet DefaultDataSet {
            get {
                // Separates two failures: no dictionary at all means no valid config was ever
                // loaded, while a dictionary without a default means the Default attribute matched
                // nothing.
                if (s_defaultDataSet == null) {
                    if (s_dataSets == null) {
                        throw new RepositoryLoadException("Valid repository.config could not be loaded.");
                    }

                    throw new RepositoryLoadException("No default data set specified.");
                } else {
                    return s_defaultDataSet;
                }
            }
        }

        /// <summary>
        /// Returns a list of all available data sets
        /// </summary>
        static internal List<DataSet> DataSets {
            get {
                return new List<DataSet>(s_dataSets.Values);
            }
        }

        /// <summary>
        /// Returns a list of all available data set names
        /// </summary>
        static internal List<string> DataSetNames {
            get {
                return new List<string>(s_dataSets.Keys);
            }
        }

        /// <summary>
        /// The name is lowercased before lookup, so it matches only keys stored in lower case; an
        /// unknown name throws rather than returning null.
        /// </summary>
        static internal DataSet GetDataSet(string name) {
            if (s_dataSets == null) {
                throw new RepositoryLoadException("No repository.config found on server");
            }



            DataSet datasetResult;
            if (s_dataSets.TryGetValue(name.ToLower(), out datasetResult)) {
                return datasetResult;
            }

            throw new RepositoryLoadException("No such data set: " + name);
            
        }

        static internal void LoadFromFile(string path) {
            if (!File.Exists(path)) {
                throw new Exception("repository.config not found");
            }

            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xmldoc.XmlResolver = null;
            xmldoc.Load(path);

            XmlElement rootElement = (XmlElement)xmldoc.SelectSingleNode("/DataSets");
            
            // Relative paths inside the config are resolved against the directory that holds the
            // file; if reading throws, the earlier dictionary and default stay in place.
            s_dataSets =
                new RepositoryReader().Read(rootElement, Path.GetDirectoryName(path));

            // The Default attribute is lowercased the same way GetDataSet lowercases names; if it
            // names no loaded data set, any previous default is cleared.
            if (s_dataSets.ContainsKey(rootElement.GetAttribute("Default").ToLower())) {
                s_defaultDataSet = s_dataSets[rootElement.GetAttribute("Default").ToLower()];
            } else {
                s_defaultDataSet = null;
            }
        } 

        /// <summary>
        /// Wraps LoadFromFile so a bad or missing file is logged with its path and reported as
        /// false instead of thrown.
        /// </summary>
        static internal bool TryLoad(string path) {
            try {
                LoadFromFile(path);
                return true;
            }
            catch (Exception e) {
                GeoStreamSettings.GeoStreamLog.LogException(e, "Failed to load data sets from {0}", path);
                return false;
            }
        }



        /// <summary>
        /// Empty and null entries are skipped, so {"a", "", "b"} yields two data sets; an unknown
        /// name still throws from GetDataSet.
        /// </summary>
        static internal DataSet[] GetDataSets(string[] names) {
            List<DataSet> result = new List<DataSet>();
            foreach(string s in names) {
                if (!string.IsNullOrEmpty(s)) {
                    DataSet t = GetDataSet(s);
                    if (t != null) {
                        result.Add(t);
                    }
                }
            }
            return result.ToArray();
        }

        static internal void SetCurrentRepository(string[] dataSets) {
            // Our multi repository just gets all the gbfs files for the datasets
            // and takes the info we've loaded here currently for each dataset.
            SetCurrentRepository(GetDataSets(dataSets));
        }
        static internal void SetCurrentRepository(Zennetia.SyraLor.GeoStream.Server.DataSet[] dataSets) {
            // Keeps the order of the given data sets; a repository that is not a LocalRepository
            // ends up as a null entry because of the as cast.
            LocalRepository[] subRepos = new LocalRepository[dataSets.Length];
            for (int i = 0; i < dataSets.Length; i++) {
                subRepos[i] = dataSets[i].Repository as LocalRepository;
            }
            MultiRepository datasetPicker = new MultiRepository(subRepos);
            Repository.CurrentThreadRepository = datasetPicker;
        }
    }
}
