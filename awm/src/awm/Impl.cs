/*
 * Holds the single logged-in session of the client. CreateWithWebService logs in through the admin
 * web service and stores the returned token, database credentials, admin flag and access-right set
 * on a fresh Instance. It then loads or builds the shared library configuration, wires up the
 * resource manager, rendering service and a one-minute keep-alive timer, and reads the system
 * table last. The access-right checks look at UserIsAdmin first and fall back to the Uac set, so
 * they only mean something after a successful login. The keep-alive timer reports other logged-in
 * users through OtherLoggedInUsersChanged and counts failures in a row; Logout ends the session on
 * the server and stops that timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Protocols;
using zalnetec.awm.Protocols.ZalnetecAdmin;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Database;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Xml;
using System.Reflection;

namespace zalnetec.awm
{
    /// <summary>
    /// static implementation-class
    /// </summary>
    public class Impl
    {
        /// <summary>
        /// user agent that identifies the program as awm client
        /// </summary>
        public static readonly string UserAgent = String.Format("awm-desktop/{0}", Assembly.GetExecutingAssembly().GetName().Version);

        /// <summary>
        /// awm singleton
        /// </summary>
        public static Impl Instance { get; private set; }

        /// <summary>
        /// is the current user an administrator
        /// </summary>
        public bool UserIsAdmin { get; set; }

        /// <summary>
        /// a list of the user access rights
        /// </summary>
        private HashSet<String> Uac { get; set; }

        /// <summary>
        /// account
        /// </summary>
        public PrisatraCustomerAccount Account { get; set; }

        /// <summary>
        /// Connection details from the login response; CreateWithWebService copies them into the
        /// DatabaseAccessConfiguration that builds the database facade.
        /// </summary>
        public DatabaseAccess DatabaseAccess { get; set; }

        /// <summary>
        /// zalnetecAdminWebservice
        /// </summary>
        public ZalnetecAdminWebService ZalnetecAdmin { get; set; }

        private ResourceManager resources;

        /// <summary>
        /// resource manager
        /// </summary>
        public ResourceManager Resources {
            get { return resources; }
            set {
                // The previous manager is disposed before the new one is stored, so only the
                // current value stays in use after a reassignment.
                if (resources != null)
                {
                    resources.Dispose();
                }

                resources = value;
            }
        }

        /// <summary>
        /// database
        /// </summary>
        public PrisatraDatabaseFacade Database {
            // Null when no resource manager is set or when its database is not a
            // PrisatraDatabaseFacade; before CreateWithWebService has run, Resources is null, so
            // this is null too.
            get { return Resources?.Database as PrisatraDatabaseFacade; }
        }

        private EsriRenderingService renderingService;
        /// <summary>
        /// the rendering service
        /// </summary>
        public EsriRenderingService RenderingService
        {
            get { return this.renderingService; }
            private set
            {
                this.renderingService = value;
            }
        }
        /// <summary>
        /// waether or not a uac is allowed
        /// </summary>
        /// <param name="uacString"></param>
        /// <returns></returns>
        public bool IsUacAllowed(string uacString)
        {
            // Admins pass every check. Otherwise the right is lowercased before lookup, so
            // "Maps.Edit" matches a stored "maps.edit"; when the user is not an admin, a null
            // argument throws on ToLower.
            return (UserIsAdmin || Uac.Contains(uacString.ToLower()));
        }

        /// <summary>
        /// weather or not all specified uacs are allowed
        /// </summary>
        /// <param name="uacStrings"></param>
        /// <returns></returns>
        public bool AreUacsAllowed(params string[] uacStrings)
        {
            // Admins return before any right is looked at, so an empty argument list also yields
            // true for them.
            if (UserIsAdmin)
                return true;

            // Every listed right must be present. The names are looked up exactly as passed,
            // without the lowercasing that IsUacAllowed and AreAnyUacsAllowed apply. With no
            // arguments the loop is skipped and the result is true.
            foreach( string uac in uacStrings)
            {
                if (!Uac.Contains(uac))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// weather or not any of the specified uacs are allowed
        /// </summary>
        /// <param name="uacStrings"></param>
        /// <returns></returns>
        public bool AreAnyUacsAllowed(params string[] uacStrings)
        {
            if (UserIsAdmin)
                return true;

            // Returns true at the first listed right found after lowercasing; for non-admins an
            // empty argument list gives false.
            foreach (string uac in uacStrings)
            {
                if (Uac.Contains(uac.ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Substring search over every granted right: the term "report" is satisfied by a stored
        /// "reports.view". The term is not lowercased, and matching is case-sensitive.
        /// </summary>
        public bool AreAnyUacsAllowedLike(String searchTerm)
        {
            if (UserIsAdmin)
                return true;

            foreach (string uac in Uac)
            {
                if (uac.Contains(searchTerm))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// creates awm-implementation (awmService implemenation)
        /// </summary>
        /// <param name="account"></param>
        public static void CreateWithWebService(PrisatraCustomerAccount account)
        {
            // Machine name, Windows user and assembly version are logged and then sent along with
            // the credentials.
            var machineName = Environment.MachineName;
            var windowsUsername = Environment.UserName;
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            var logger = Zalnetec.Library.Logging.Log4NetExtensions.GetLogger(typeof(Impl));
            logger.InfoFormat("Preparing login for customer = {0}, username = {1}, machineName = {2}, windowsUsername = {3}, version = {4}", account.Customer, account.Username, machineName, windowsUsername, version);

            var client = new ZalnetecAdminWebService(account.Server);
            // Login runs before Instance is replaced, so if it throws, any earlier Instance stays
            // in place and nothing below runs.
            LoginResponse loginResponse = client.Login(account.Customer, account.Username, account.Password, machineName, windowsUsername, version);

            // A fresh Impl replaces any earlier singleton; its session token, database access,
            // admin flag and rights all come from the login response.
            Instance = new Impl();
            Instance.Account = account;
            Instance.SessionToken = loginResponse.SessionToken;
            Instance.DatabaseAccess = loginResponse.DatabaseAccess;
            Instance.UserIsAdmin = loginResponse.IsAdmin;
            // The returned rights are copied into a set as given, without lowercasing.
            Instance.Uac = new HashSet<string>(loginResponse.Uac);

            // Without server-side settings the shared configuration is initialized locally;
            // otherwise it is read from the returned XML.
            if( String.IsNullOrEmpty(loginResponse.Settings) )
            {
                PrisatraLibraryConfiguration.Instance.Initialize();
            }
            else
            {
                try
                {
                    PrisatraLibraryConfiguration.Instance = XmlService.Read(typeof(PrisatraLibraryConfiguration), loginResponse.Settings) as PrisatraLibraryConfiguration;
                    // A read configuration that has no point base type configurations is treated
                    // as empty and initialized.
                    if (PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations.Count == 0)
                    {
                        PrisatraLibraryConfiguration.Instance.Initialize();
                    }
                }
                catch (Exception)
                {
                    // A failure while reading the settings is logged as a warning, and the
                    // configuration is rebuilt on the client instead of aborting the login.
                    Log4NetExtensions.GetLogger<Impl>(Instance).Warn("Creating RemoteSettings from remoteSettingsText failed, creating new RemoteSettings on the client");
                    PrisatraLibraryConfiguration.Instance = null;
                    PrisatraLibraryConfiguration.Instance.Initialize();
                }
            }

            // Migration runs on whichever configuration the branches above produced.
            PrisatraLibraryConfiguration.Instance.Migration();

            // The client is kept for keep-alive, settings upload and logout, which all use it
            // through ZalnetecAdmin.
            Instance.ZalnetecAdmin = client;
            Log4NetExtensions.GetLogger<Impl>(Instance).Info("Creating ResourceManager");
            // setup up database access
            DatabaseAccessConfiguration databaseAccessConfiguration = new DatabaseAccessConfiguration()
            {
                DatabaseHostname = Instance.DatabaseAccess.Server,
                DatabaseName = Instance.DatabaseAccess.Database,
                DatabaseUsername = Instance.DatabaseAccess.Username,
                DatabasePassword = Instance.DatabaseAccess.Password,
                DatabasePort = Instance.DatabaseAccess.Port,
                UseSsl = false
            };

            // Instance is new, so no earlier manager is disposed here; the facade is built from
            // the database credentials returned by the login.
            Instance.Resources = new ResourceManager(new PrisatraDatabaseFacade(databaseAccessConfiguration));
            // The rendering service is tied to the application's UI dispatcher, so
            // Application.Current must exist when this runs.
            Instance.RenderingService = new EsriRenderingService(Application.Current.Dispatcher);

            // Ticks every 60 * 1000 ms, one minute, with the first tick a minute after Start;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            Instance.keepAliveTimer = new System.Timers.Timer();
            Instance.keepAliveTimer.Interval = 60 * 1000;
            Instance.keepAliveTimer.Elapsed += Instance.keepAliveTimer_Elapsed;
            Instance.keepAliveTimer.Start();

            // Runs last, after Resources has been set, because LoadSystemTable reads through
            // Database.
            Instance.LoadSystemTable();
        }

        /// <summary>
        /// needs to be called after initialization is finished
        /// </summary>
        private void LoadSystemTable()
        {
            // Replaces the empty default dictionary; until this runs, every system-table lookup
            // misses.
            this.systemTableValues = this.Database.LoadSystemTable();
        }

        private Dictionary<string, string> systemTableValues = new Dictionary<string, string>();

        /// <summary>
        /// returns the specified attribute from system table
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public string GetSystemTableValue(String attribute)
        {
            string val;
            // A missing attribute returns null rather than throwing, so callers cannot tell a
            // missing key from a stored null value.
            if (this.systemTableValues.TryGetValue(attribute, out val))
            {
                return val;
            }
            return null;
        }

        /// <summary>
        ///prisatraDatabase::HasSystemTableValue(attribute)
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public bool HasSystemTableValue(string attribute)
        {
            return this.systemTableValues.ContainsKey(attribute);
        }

        /// <summary>
        ///prisatraDatabase::GetSystemTableValue(attribute, values)
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool CheckSystemTableValue(string attribute, string[] values)
        {
            // True only when the attribute exists and its value is one of values: a stored "1"
            // with values {"1","true"} gives true, and a missing attribute gives false.
            return this.systemTableValues.TryGetValue(attribute, out var val) && values.Contains(val);
        }

        public event DataEventHandler<List<String>> OtherLoggedInUsersChanged;
        protected void RaiseOtherLoggedInUsersChanged(List<String> otherUsers)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot invoke null; subscribers run on the caller's thread, here the keep-alive
            // timer's thread.
            var handler = this.OtherLoggedInUsersChanged;
            if (handler != null) { handler(this, otherUsers); }
        }

        private System.Timers.Timer keepAliveTimer;
        /// <summary>
        /// Number of keep-alive failures in a row; any non-null reply resets it to zero.
        /// </summary>
        private int KeepAliveFailedCount;
        /// <summary>
        /// sends a keep-alive request and warns the user after the third failed request in a row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void keepAliveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A null reply counts as a failure. Any non-null list, even an empty one, resets the
            // counter and is passed to subscribers.
            var otherUsers = ZalnetecAdmin.SendKeepAlive(Account.Customer, Account.Username, this.SessionToken);
            if( otherUsers!=null )
            {
                KeepAliveFailedCount = 0;
                RaiseOtherLoggedInUsersChanged(otherUsers);
            }
            else
            {
                KeepAliveFailedCount++;
                // The warning appears once, when the count reaches exactly 3, about three minutes
                // of failures. Later failures keep counting without another box until a success
                // resets the counter.
                if(KeepAliveFailedCount==3)
                {
                    MessageBox.Show("Ihre Sitzung ist abgelaufen. Sie sollten Ihre Änderungen speichern und sich neu anmelden!", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Token from the login response, sent with each keep-alive and with logout.
        /// </summary>
        private string SessionToken { get; set; }

        /// <summary>
        /// Serializes the shared configuration to XML, the same form CreateWithWebService reads
        /// from loginResponse.Settings, and uploads it for this customer and user.
        /// </summary>
        public void SaveRemoteSettings()
        {
            // save remote settings
            String remoteSettingsString = XmlService.Write(PrisatraLibraryConfiguration.Instance);
            
            ZalnetecAdmin.SaveRemoteSettings(Account.Customer, Account.Username, remoteSettingsString);
        }

        public void Logout()
        {
            Log4NetExtensions.GetLogger<Impl>(this).Info(this + " tries to logout");

            // The server logout runs before the timer stops, so if it throws, the keep-alive timer
            // keeps running.
            ZalnetecAdmin.Logout(SessionToken);
            keepAliveTimer.Stop();
        }
    }
}
