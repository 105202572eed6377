/*
 * Turns a repository XML element into a dictionary from lower-cased name to DataSet. Read parses
 * the top-level DataSet and DataSource children, then each DataFolder with its own data sets and
 * DataSetReference entries. It checks names and references, flattens folder-to-folder references
 * in place, and wraps each folder's resulting members in a DataFolder. File data sets get paths
 * resolved against the local path stored by Read, while DataSource elements become plugins built
 * from a DLL chosen by their Type attribute. Most malformed input is reported as a
 * RepositoryLoadException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class RepositoryReader
    {
        private const int DefaultLocalCheckTimeSpan = 1;
        private const int DefaultServerCheckTimeSpan = 15;

        /// <summary>
        /// Base directory for file data set paths; CreateFileDataSet combines it with the XML Path
        /// chain, so it stays empty unless Read has set it first.
        /// </summary>
        private string datasetPath = string.Empty;

        public RepositoryReader()
        {
        }

        public Dictionary<string, DataSet> Read(XmlElement repositoryNode, string localPath)
        {
            datasetPath = localPath;
            // Top-level data sets get no folder prefix, so their keys are their bare names.
            var topLevel = ReadDataSets(repositoryNode.SelectNodes("DataSet|DataSource"), string.Empty);
            Dictionary<string, Set<FolderMember>> dataFolderMap;
            Dictionary<string, DataSet> dataFolderReferences;
            ReadDataFolders(repositoryNode.SelectNodes("DataFolder"), out dataFolderMap, out dataFolderReferences);
            // Validation must precede flattening: a reference to a name that is neither a
            // top-level data set nor a folder would otherwise reach BuildRepositoryDataFolders and
            // fail there with a dictionary lookup error instead of a load error.
            ValidateReferences(dataFolderMap, topLevel);
            ResolveFolderReferences(dataFolderMap);
            // The result holds every top-level data set plus one DataFolder per folder; data sets
            // declared inside a folder appear only inside that folder's DataFolder.
            return BuildRepositoryDataFolders(dataFolderMap, dataFolderReferences, topLevel);
        }

        /// <summary>
        /// Builds two maps: folder name to its members (locals and references), and combined
        /// "folder/dataset" key to the DataSet object for each folder-local data set.
        /// </summary>
        internal void ReadDataFolders(XmlNodeList nodeList,
            out Dictionary<string, Set<FolderMember>> destDataFolderMap,
            out Dictionary<string, DataSet> dataFolderReferences)
        {
            destDataFolderMap = new Dictionary<string, Set<FolderMember>>();
            dataFolderReferences = new Dictionary<string, DataSet>();

            foreach (XmlElement node in nodeList)
            {
                var name = GetName(node);
                if (destDataFolderMap.ContainsKey(name))
                    throw new RepositoryLoadException("Multiple DataFolders named " + name + " found.");
                var datasets = new Set<FolderMember>();
                foreach (var dataSet in ReadDataSets(node.SelectNodes("DataSet|DataSource"), name))
                {
                    // Local members are keyed by the combined name, e.g. "roads" in folder "eu"
                    // becomes "eu/roads", matching the key used in dataFolderReferences.
                    datasets.Add(new FolderMember(dataSet.Key, FolderMember.MemberKind.Local));
                    dataFolderReferences.Add(dataSet.Key, dataSet.Value);
                }
                foreach (XmlElement reference in node.SelectNodes("DataSetReference"))
                {
                    var refName = GetName(reference);
                    // References are only recorded here; whether they resolve is checked later by
                    // ValidateReferences.
                    datasets.Add(new FolderMember(refName, FolderMember.MemberKind.Reference));
                }
                destDataFolderMap.Add(name, datasets);
            }
        }

        internal Dictionary<string, DataSet> ReadDataSets(XmlNodeList nodes, string parentFolder)
        {
            var datasets = new Dictionary<string, DataSet>();
            foreach (XmlElement dataSourceNode in nodes)
            {
                // The element name selects the kind: DataSet elements are file-based, anything
                // else matched by the caller's XPath (DataSource) is loaded as a plugin.
                var dataSource = dataSourceNode.LocalName == "DataSet" ? CreateFileDataSet(dataSourceNode)
                                                                       : CreatePluginDataSet(dataSourceNode);
                var name = CombineName(parentFolder, dataSource.Name);
                // Uniqueness is checked on the combined name, so two data sets may share a name if
                // they sit in different folders.
                if (datasets.ContainsKey(name))
                    throw new RepositoryLoadException("More than one data set named " + dataSource.Name +
                                                      " exists at the same level.");
                datasets.Add(name, dataSource);
            }
            return datasets;
        }

        private string GetName(XmlElement element)
        {
            // Lower-casing makes folder and reference names case-insensitive; a missing attribute
            // yields an empty string and is rejected below.
            var name = element.GetAttribute("Name").ToLower();
            if (string.IsNullOrEmpty(name))
                throw new RepositoryLoadException("A " + element.LocalName + " node has missing or empty Name attribute.");
            return name;
        }

        private string CombineName(string parentDataFolder, string dataSetName)
        {
            return string.IsNullOrEmpty(parentDataFolder) ? dataSetName : string.Format("{0}/{1}", parentDataFolder, dataSetName);
        }

        internal void ValidateReferences(Dictionary<string, Set<FolderMember>> dataFolderMap, Dictionary<string, DataSet> topLevel)
        {
            foreach (var parentFolder in dataFolderMap.Keys)
            {
                // A folder may not share its name with a top-level data set, because both end up
                // as keys in the same result dictionary.
                if (topLevel.ContainsKey(parentFolder))
                    throw new RepositoryLoadException("More than one data set named " + parentFolder + " exists at the same level.");
                foreach (var loadable in dataFolderMap[parentFolder])
                {
                    // A reference is valid if it names either a top-level data set or another
                    // folder; local members are always accepted.
                    var isReferenceToExistingDataSet = loadable.Type == FolderMember.MemberKind.Reference && (topLevel.ContainsKey(loadable.Name) || dataFolderMap.ContainsKey(loadable.Name));
                    var isLocalMember = loadable.Type == FolderMember.MemberKind.Local;
                    if (!isReferenceToExistingDataSet && !isLocalMember)
                        throw new RepositoryLoadException("Invalid reference to data set " + loadable.Name + " in folder " + parentFolder);
                }
            }
        }

        internal void ResolveFolderReferences(Dictionary<string, Set<FolderMember>> dataFolderMap)
        {
            // Keys are copied first because CircularReferenceCheck changes the map's values while
            // the loop runs.
            var keys = new string[dataFolderMap.Keys.Count];
            dataFolderMap.Keys.CopyTo(keys, 0);
            foreach (var folderName in keys)
                CircularReferenceCheck(folderName, dataFolderMap);
        }

        private void CircularReferenceCheck(string folder, Dictionary<string, Set<FolderMember>> dataFolderMap)
        {
            CircularReferenceCheck(folder, dataFolderMap, new Set<string>());
        }

        /// <summary>
        /// Depth-first walk that flattens the folder in place. Each folder reference is replaced by
        /// the referenced folder's members, so after it runs only top-level references and locals
        /// remain. The seen set holds only the folders on the current path, so a folder reached by
        /// two paths, e.g. A→B, A→C, B→D, C→D, is accepted.
        /// </summary>
        private void CircularReferenceCheck(string folder, Dictionary<string, Set<FolderMember>> dataFolderMap, Set<string> seen)
        {
            if (seen.Contains(folder))
                throw new RepositoryLoadException("Recursive reference found in " + folder);
            seen.Add(folder);
            // Iterates over a copy because the loop removes and adds members of this folder's own
            // set.
            var dataSetReferences = new Set<FolderMember>(dataFolderMap[folder]);
            foreach (var reference in dataSetReferences)
            {
                // Locals and references to top-level data sets stay as they are; only references
                // to other folders are expanded.
                if (reference.Type != FolderMember.MemberKind.Reference || !dataFolderMap.ContainsKey(reference.Name))
                    continue;
                dataFolderMap[folder].Remove(reference);
                CircularReferenceCheck(reference.Name, dataFolderMap, seen);
                // The referenced folder has already been flattened by the recursive call, so its
                // members added here contain no folder references.
                dataFolderMap[folder].AddRange(dataFolderMap[reference.Name]);
            }
            // Removing the folder on the way back keeps the seen set limited to the current path.
            seen.Remove(folder);
        }

        private Dictionary<string, DataSet> BuildRepositoryDataFolders(Dictionary<string, Set<FolderMember>> dataFolderMap,
            Dictionary<string, DataSet> datafolderreferences,
            Dictionary<string, DataSet> topLevel)
        {
            // Starts from a copy of the top-level map so folders can be added without changing the
            // caller's dictionary.
            var builtDataFolders = new Dictionary<string, DataSet>(topLevel);

            foreach (var folderName in dataFolderMap.Keys)
            {
                var folderContents = new List<DataSet>();
                foreach (var reference in dataFolderMap[folderName])
                {
                    // After flattening, a reference can only name a top-level data set, and a
                    // local member is looked up by its combined "folder/dataset" key, even when it
                    // came from another folder.
                    if (reference.Type == FolderMember.MemberKind.Reference)
                        folderContents.Add(topLevel[reference.Name]);
                    else
                        folderContents.Add(datafolderreferences[reference.Name]);
                }

                builtDataFolders[folderName] = new DataFolder(folderName, folderContents);
            }
            return builtDataFolders;
        }

        /// <summary>
        /// Type, Path and S3Bucket must be present; any failure, including a missing attribute or a
        /// non-numeric time span, is logged and yields null.
        /// </summary>
        internal DataSet CreatePluginDataSet(XmlElement dataSetNode)
        {
            DataSet plugin = null;
            try
            {
                #region Dynamically load Dataset
                var classname = GetAttribute(dataSetNode, "Type");
                var path = GetAttribute(dataSetNode, "Path");
                var s3Bucket = GetAttribute(dataSetNode, "S3Bucket");
                var accessKey = dataSetNode.GetAttribute("AccessKey");
                var secretAccessKey = dataSetNode.GetAttribute("SecretAccessKey");
                var localCheckTimeSpanString = dataSetNode.GetAttribute("LocalCheckTimeSpan");
                var localCheckTimeSpan = string.IsNullOrEmpty(localCheckTimeSpanString) ? DefaultLocalCheckTimeSpan : int.Parse(localCheckTimeSpanString);
                var serverCheckTimeSpanString = dataSetNode.GetAttribute("ServerCheckTimeSpan");
                var serverCheckTimeSpan = string.IsNullOrEmpty(serverCheckTimeSpanString) ? DefaultServerCheckTimeSpan : int.Parse(serverCheckTimeSpanString);
                // The plugin DLL is named after the Type attribute, e.g. Type "Foo" gives
                // "<BinDirectory>/Foo.dll".
                var dllname = string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, classname);

                // Constructor arguments are positional, so this order must match the plugin's
                // constructor.
                var args = new List<object> { path, localCheckTimeSpan, serverCheckTimeSpan, s3Bucket, accessKey, secretAccessKey, GeoStreamSettings.GeoStreamLog };

                var additionalAttributes = ParseAdditionalAttributes(dataSetNode);

                // The extra attribute dictionary is appended only when non-empty, so the plugin
                // receives either seven or eight arguments.
                if (additionalAttributes.Count > 0) args.Add(additionalAttributes);

                // plugin stays null unless the callback is invoked with an instance.
                GeoStreamSettings.TryLoadPlugin<DataSet>(dllname, instance => plugin = instance, args.ToArray());

                #endregion Dynamically load Dataset

                return plugin;
            }
            catch (Exception ex)
            {
                GeoStreamSettings.GeoStreamLog.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Collects every attribute not consumed by CreatePluginDataSet, e.g. an extra Mode="x"
        /// attribute yields {Mode: x}; names are compared case-sensitively.
        /// </summary>
        private Dictionary<string, string> ParseAdditionalAttributes(XmlElement dataSetNode)
        {
            var result = new Dictionary<string, string>();
            Set<string> coreAttributes = new Set<string>
                                         {
                                             "Name",
                                             "Type",
                                             "Path",
                                             "S3Bucket",
                                             "AccessKey",
                                             "SecretAccessKey",
                                             "LocalCheckTimeSpan",
                                             "ServerCheckTimeSpan"
                                         };

            foreach (XmlAttribute attribute in dataSetNode.Attributes)
            {
                if (!coreAttributes.Contains(attribute.Name))
                {
                    result.Add(attribute.Name, attribute.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a single-file data set from FileName, or a DataServerDataSet from DataServerFiles
        /// child elements; exactly one of the two must be given.
        /// </summary>
        internal DataSet CreateFileDataSet(XmlElement dataSourceNode)
        {
            var fileName = dataSourceNode.GetAttribute("FileName");
            var dataServerList = dataSourceNode.SelectNodes("DataServerFiles");

            CheckValidFileSetup(fileName, dataServerList);

            var cleanDatasetName = GetCDKName(dataSourceNode, fileName);
            // The path starts at the element's parent, so folder and repository Path attributes
            // form the directory while the data set's own Path attribute is not used.
            var relativePath = Path.Combine(datasetPath, ResolveFullPath(dataSourceNode.ParentNode as XmlElement));

            if (dataServerList != null && dataServerList.Count > 0)
                return LoadDataServerNode(dataServerList, cleanDatasetName);

            return new SingleDataSet(cleanDatasetName, Path.Combine(relativePath, fileName));
        }

        private void CheckValidFileSetup(string filename, XmlNodeList serverFileList)
        {
            if (serverFileList != null && serverFileList.Count > 0 && !string.IsNullOrEmpty(filename))
                throw new RepositoryLoadException("Cannot set both FileName and DataServerFiles on a DataSet");
            if ((serverFileList == null || serverFileList.Count == 0) && String.IsNullOrEmpty(filename))
                throw new RepositoryLoadException("Must set either FileName or DataServerFiles on a DataSet");
        }

        /// <summary>
        /// Falls back to the file name without extension, e.g. FileName "Roads.gb" with no Name
        /// gives "roads".
        /// </summary>
        private static string GetCDKName(XmlElement node, string fileName)
        {
            var cdkName = node.GetAttribute("Name");
            if (string.IsNullOrEmpty(cdkName))
                cdkName = Path.GetFileNameWithoutExtension(fileName);
            cdkName = cdkName.ToLower();
            return cdkName;
        }

        internal string ResolveFullPath(XmlElement node)
        { // Recursively go through the parents to build a full path from relative paths in the DataSource nodes
          // As soon as an absolute path is read, it is considered root.
            var parentNode = node.ParentNode as XmlElement;
            // Recursion stops at the first rooted Path or when the parent is not an element, such
            // as the document node above the root element.
            if (parentNode != null && !Path.IsPathRooted(node.GetAttribute("Path")))
            {
                var parentPath = ResolveFullPath(node.ParentNode as XmlElement);
                // e.g. repository Path "data" and folder Path "eu" give "data/eu"; a folder Path
                // "/abs" would return "/abs" and ignore the ancestors.
                return Path.Combine(parentPath, node.GetAttribute("Path"));
            }
            return node.GetAttribute("Path");
        }

        private DataServerDataSet LoadDataServerNode(XmlNodeList nodeList, string name)
        {
            var dataset = new DataServerDataSet(name);
            foreach (XmlElement node in nodeList)
                LoadServer(dataset, node);
            return dataset;
        }

        private void LoadServer(DataServerDataSet set, XmlElement node)
        {
            // A null vendor is passed on when the Vendor attribute is absent.
            string vendor = node.HasAttribute("Vendor") ? node.GetAttribute("Vendor") : null;

            if (node.HasAttribute("Countries"))
                ParseCountries(set, node, vendor);
            // The Global flag is compared case-insensitively, so "True" and "TRUE" also count.
            if (node.HasAttribute("Global") && node.GetAttribute("Global").ToLower() == "true")
                set.SetGlobal(vendor);
        }

        private void ParseCountries(DataServerDataSet set, XmlElement node, string vendor)
        {
            string countriesList = node.GetAttribute("Countries");
            // No entries are dropped, so an empty item such as the middle of "A,,B" reaches
            // ParseCountry and fails there.
            var countries = countriesList.Split(',');
            foreach (var str in countries)
            {
                var country = ParseCountry(str);
                set.AddCountry(vendor, country);
            }
        }

        private Country ParseCountry(string countryname)
        {
            try
            {
                // The name must match a Country member; parse failures are rethrown as a load
                // error naming the bad value.
                return (Country)Enum.Parse(typeof(Country), countryname);
            }
            catch (System.ArgumentException)
            {
                throw new RepositoryLoadException("Could not parse country " + countryname);
            }
        }

        private string GetAttribute(XmlElement node, string attributeName)
        {
            // HasAttribute separates an absent attribute, which throws, from a present but empty
            // one, which returns an empty string.
            if (node.HasAttribute(attributeName)) return node.GetAttribute(attributeName);
            throw new ArgumentException(string.Format("Missing attribute {0}", attributeName));
        }
    }
}
