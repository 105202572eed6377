/*
 * Builds this data set's repository from the files that match a glob given at construction.
 * CreateRepository lists the matching files, CreateRepositoryFromFileName turns each into a
 * SimpleRepository, and the result is either that single repository or a MultiRepository over all
 * of them.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    using System.Collections.Generic;
    using System.IO;
    using System.Web;
    using System.Web.Hosting;
    using System.Xml.XPath;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.Repositories;
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.Routing;
    
    [Zennetia.SyraLor.Internal.JSONSerializable]
    internal class SingleDataSet : CachedDataSet {

        string m_fileGlob;

        SingleDataSet()
        { }

        internal SingleDataSet(string name, string fileGlob) : base(name) {
            this.m_fileGlob = fileGlob;
        }

        /// <summary>
        /// Only ".gbfs" is accepted, compared case-sensitively.
        /// </summary>
        protected LocalRepository CreateRepositoryFromFileName(string fileName) {
            if (Path.GetExtension(fileName) == ".gbfs") {
                return new SimpleRepository(fileName);
            } else {
                throw new RepositoryLoadException("The filename " + fileName + " does not contain a valid syralor repository file extension.");
            }
        }

        protected internal override Repository CreateRepository() {
            // With no glob the data set is an empty MultiRepository, not an error.
            if (string.IsNullOrEmpty(m_fileGlob)) {
                return new MultiRepository(new LocalRepository[0]);
            } else {
                // The glob is split at its last path separator, so wildcards work only in the
                // file-name part: "D:\data\*.gbfs" lists the directory "D:\data" with the pattern
                // "*.gbfs".
                DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(m_fileGlob));
                FileInfo[] fis = di.GetFiles(Path.GetFileName(m_fileGlob));
                List<LocalRepository> repos = new List<LocalRepository>();

                foreach (FileInfo fi in fis) {
                    // Any matched file whose extension is not exactly ".gbfs" throws here, which
                    // aborts the whole load rather than skipping that file.
                    repos.Add(CreateRepositoryFromFileName(fi.FullName));
                }

                // A single match is used directly instead of being wrapped. Zero matches give an
                // empty MultiRepository.
                if (repos.Count == 1) {
                    return repos[0];
                } else {
                    return new MultiRepository(repos.ToArray());
                }
            }
        }
    }
}
