using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using zalnetec.awm.Syralor;
using Zalnetec.Library.Xml;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Local settings of this machine: the saved accounts and the default one, the proxy, the map
    /// repository and the last started version. Read on first access from an XML file in the
    /// application data folder and written back by Save.
    /// </summary>
    public class PrisatraConfiguration
    {
        private static PrisatraConfiguration instance;

        /// <summary>
        /// The file the settings are kept in
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Prisatra", "awm.config.xml");

        public PrisatraConfiguration()
        {
            Accounts = new List<PrisatraCustomerAccount>();
            ProxyType = ProxyServerType.IEProxySettings;
            RepositoryType = SyralorRepositoryType.Local;
            RepositorySource = SyralorRepositoryHelper.DefaultMapDirectory;
            RepositoryServer = SyralorRepositoryHelper.ZalnetecGeostreamServer;
        }

        public static PrisatraConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = File.Exists(FilePath) ? (PrisatraConfiguration)XmlService.Read(FilePath, typeof(PrisatraConfiguration)) : new PrisatraConfiguration();
                }
                return instance;
            }
            set { instance = value; }
        }

        /// <summary>
        /// the saved accounts
        /// </summary>
        public List<PrisatraCustomerAccount> Accounts { get; set; }

        /// <summary>
        /// username of the account that is selected when the login opens
        /// </summary>
        public string DefaultAccountName { get; set; }

        [XmlIgnore]
        public PrisatraCustomerAccount DefaultAccount
        {
            get { return Accounts.FirstOrDefault(x => x.Username == DefaultAccountName); }
        }

        /// <summary>
        /// server of new accounts and of accounts whose server is no URL
        /// </summary>
        public string DefaultServer { get; set; } = "https://admin.example";

        /// <summary>
        /// page of the changelog that the what's new dialog reads
        /// </summary>
        public string ChangelogUrl { get; set; } = "https://wiki.example/rest.php/v1/page/%C3%84nderungshistorie_(awm_desktop)/html";

        public ProxyServerType ProxyType { get; set; }
        public string ProxyServerAddress { get; set; }
        public int ProxyServerPort { get; set; }
        public string ProxyServerUser { get; set; }
        public string ProxyServerPassword { get; set; }
        public string ProxyServerDomain { get; set; }

        public SyralorRepositoryType RepositoryType { get; set; }
        public string RepositorySource { get; set; }
        public string RepositoryServer { get; set; }
        public bool DisableTileCacheForGeostreamRepo { get; set; }

        /// <summary>
        /// the version of awm that was started last on this machine
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// writes the settings to <see cref="FilePath"/>
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            XmlService.Write(this, FilePath);
        }
    }
}
