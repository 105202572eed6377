/*
 * Starts the WPF application. It installs global exception handlers and a DatePicker watermark
 * hook, checks the framework, sets up the ArcGIS runtime and the proxy, then shows a login dialog.
 * After a successful login it configures log4net and starts a ResourceManagerInitializer on its
 * own thread behind a splash screen. In parallel, a second thread uploads and archives old log
 * files. The initializer's Finished event initializes and shows the main Desktop, and its Aborted
 * event shuts down. Every shutdown path goes through DoShutdown, which sets shutdownRequested so
 * that the Exit event does not run it a second time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Esri.ArcGISRuntime;
using zalnetec.awm.Configuration;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Geographic.Regions;
using log4net;
using Zalnetec.Library.IO;
using Zalnetec.Library.Logging;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using log4net.Core;
using Zalnetec.Library.Visuals;
using System.Net;
using Zalnetec.Library.Compression;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using zalnetec.awm.Waste.Fractions;
using zalnetec.awm.Planning.Tours;
using System.Windows.Media;
using Zalnetec.Library.BugReports;
using zalnetec.awm.BugReports;
using zalnetec.awm.Waste.Management;
using Zalnetec.Gip;
using System.Windows.Documents;


namespace zalnetec.awm
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region s
        /// <summary>
        /// Static so other code can reach the main window. It is created before login but only
        /// shown once resource loading has finished.
        /// </summary>
        public static Desktop MainDesktop;
        /// <summary>
        /// Set by DoShutdown just before Current.Shutdown; Application_Exit reads it to avoid
        /// running DoShutdown a second time.
        /// </summary>
        private bool shutdownRequested;
        #endregion
        #region events and EventHandler
        private void Application_Startup(object sender, StartupEventArgs startupEventArgs)
        {
            // The handlers are wired first so that failures in later startup steps reach them. Any
            // exception escaping this sequence, including the rethrow from ApplyProxySettings,
            // lands in the outer catch, where it is only shown and is not followed by a shutdown.
            try
            {
                //Handle Application-UI Exceptions
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);
                // A class handler fires for the Loaded event of every DatePicker in the
                // application, so DatePicker_Loaded can replace each one's watermark.
                EventManager.RegisterClassHandler(typeof(System.Windows.Controls.DatePicker),
                    DatePicker.LoadedEvent, new RoutedEventHandler(DatePicker_Loaded));

                //Check .Nte-Framework
                try
                {
                    DotNetFrameworkService.CheckInstalledFrameworkVersion();
                }
                catch (Exception ex)
                {
                    // A failed framework check is only a warning, and startup continues.
                    MessageBox.Show(ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                //Show desktop before login and startup
                MainDesktop = new Desktop();
                // Assigned before the login dialog and splash screen are shown, so neither of
                // those windows becomes the application's main window.
                Application.Current.MainWindow = MainDesktop;
                //For Unl abd ArcGisMap			
                Esri.ArcGISRuntime.ArcGISRuntimeEnvironment.ApiKey = "YOUR_ARCGIS_API_KEY";
                // The runtime key and license are set before MainDesktop is initialized, so any
                // map it creates sees them.
                Esri.ArcGISRuntime.ArcGISRuntimeEnvironment.SetLicense("YOUR_ARCGIS_LICENSE_KEY");
                //Apply proxy-settings (in non-gip-environmanet)
                ApplyProxySettings();

                //Perform Login
                var loginDialog = new LoginXUI() { Topmost = true };
                // ShowDialog returns true only for an accepted login; both false and null fall
                // through to DoShutdown in the else branch.
                if (loginDialog.ShowDialog() == true)
                {
                    // Stays null if logger setup fails before the path is read, and the upload
                    // thread then skips all of its work.
                    string logFilePath = null;
                    try
                    {
                        //Configure Logger
                        GlobalContext.Properties["customer"] = Impl.Instance.Account.GetCustomer();
                        GlobalContext.Properties["username"] = Impl.Instance.Account.GetUser();
                        GlobalContext.Properties["pcname"] = Environment.MachineName;
                        GlobalContext.Properties["winuser"] = Environment.UserName;
                        log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo("logger.xml"));

                        // The as cast yields null if the default appender is not a
                        // RollingFileAppender; reading File then throws, the catch below logs it,
                        // and logFilePath stays null.
                        log4net.Appender.RollingFileAppender oRollingAppender = new Log4NetHelper().GetDefaultAppender() as log4net.Appender.RollingFileAppender;
                        logFilePath = oRollingAppender.File;

                        this.GetLogger<App>().LogApplicationHeader();

                        //Log cleanup <<-blocking for some seconds !
                        DateTime cutOffDate = DateTime.Now.AddDays(PrisatraLibraryConfiguration.Instance.Developer.ArchiveTimeForLogs * -1);
                        // The cutoff is now minus ArchiveTimeForLogs days; for example, a value of
                        // 30 passes the moment exactly 30 days before now.
                        new Log4NetHelper().CleanUp(cutOffDate);
                    }
                    catch (Exception ex)
                    {
                        // Logger setup errors are only logged, and startup continues.
                        this.GetLogger<App>().Error(ex);
                    }

                    // Installed whether or not the logger setup above succeeded.
                    BugReportHandlerFacade.BugReportHandler = new PrisatraBugReportHandler();

                    //Flush the loggingBuffer, because we can utilize the freezing of loading data...
                    new Log4NetHelper().FlushBuffers();

                    //Do first stage of ResourceManagerInitialization
                    ResourceManagerInitializer resourceManagerInitializer = new ResourceManagerInitializer() { Manager = Impl.Instance.Resources };
                    // Raised from the initializer's thread, including when the database updates
                    // fail, so the error dialog and shutdown are marshalled onto the UI thread.
                    resourceManagerInitializer.Aborted += (sender1, exception) =>
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ExceptionXUI.Show("Fehler beim Initialisieren von awm", exception);
                            DoShutdown();
                        }));
                    };

                    //Run after initing resource manager - Init all desktops for the configured resource manager
                    resourceManagerInitializer.Finished += (sender2, data) =>
                    {
                        // Finished also comes from the worker thread, so setting the title,
                        // initializing and showing must run through the dispatcher.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                //Init Main Desktop
                                MainDesktop.Title = string.Format("awm {0} ({1}) ", Assembly.GetExecutingAssembly().GetName().Version.ToString(), Impl.Instance.Account.Username);

                                // Initialize runs before Show so the desktop appears fully set up;
                                // if either throws, the application shuts down.
                                MainDesktop.Initialize();

                                MainDesktop.Show();
                            }
                            catch (Exception ex)
                            {
                                ExceptionXUI.Show("Fehler beim Initialisieren von awm", ex);
                                DoShutdown();
                            }
                        }));
                    };

                    //Show a splashscreen while loading, but don't get blocked in the first function call
                    SplashXUI splashScreen = new SplashXUI(resourceManagerInitializer);
                    // Show does not block, so the loading thread starts immediately after.
                    splashScreen.Show();

                    // Loading runs on its own thread, which keeps the UI responsive;
                    // Application_Startup returns without waiting for it.
                    resourceManagerInitializer.ExecuteAsThread();

                    // Runs alongside resource loading; any error is logged and never shown to the
                    // user.
                    new Thread(() =>
                    {
                        //Upload logfiles
                        try
                        {

                            if (!string.IsNullOrEmpty(logFilePath))
                            {
                                string logFileFolder = Path.GetDirectoryName(logFilePath);
                                // Matches only *.log files directly in the log folder.
                                var files = Directory.GetFiles(logFileFolder, "*.log");
                                // All matched files, including the active one, are zipped and sent
                                // in one call; if the send throws, no file is moved.
                                Impl.Instance.ZalnetecAdmin.SendLogFile(Impl.Instance.Account.Customer, Impl.Instance.Account.Username, Zip.CompressFiles(files.ToList()));

                                foreach (var file in files)
                                {
                                    //Only move the logfiles that are not the current one that is use by log4net.
                                    if (!file.Equals(logFilePath))
                                    {
                                        try
                                        {
                                            // For example, app.2.log becomes app.2.uploaded_log;
                                            // if that name already exists, the current tick count
                                            // is appended before the extension.
                                            string movedFilePath = Path.Combine(logFileFolder, Path.GetFileNameWithoutExtension(file) + ".uploaded_log");
                                            if (File.Exists(movedFilePath))
                                            {
                                                movedFilePath = Path.Combine(logFileFolder, Path.GetFileNameWithoutExtension(file) + "_" + DateTime.Now.Ticks.ToString() + ".uploaded_log");
                                            }
                                            // Renaming away from .log keeps the file from being
                                            // matched and uploaded again at the next start. A
                                            // failed move affects only that file.
                                            File.Move(file, movedFilePath);
                                        }
                                        catch
                                        {
                                            //Nop, because logfile is in use maybe
                                        }
                                    }
                                }
                            }


                        }
                        catch (Exception ex)
                        {

                            this.GetLogger<App>().Error("Fehler beim Hochladen der Logfiles", ex);
                        }
                    }).Start();
                }
                else
                    DoShutdown(); //If no login was performed, then shutdown awm, because our desktop is not visible...

            //Handle Application-UI Exceptions
            }
            catch (Exception ex)
            {
                //Do it in app.xaml.cs because the datamodells has to be already loaded or created before...
                ExceptionXUI.Show("Fehler", ex);
            }
        }


        /// <summary>
        /// Only the two cases below set Handled; any other exception stays unhandled for WPF.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var comException = e.Exception as System.Runtime.InteropServices.COMException;
            // A COMException with this exact ErrorCode is logged and swallowed.
            if (comException != null && comException.ErrorCode == -2147221040)
            {
                this.GetLogger<App>().Error(comException);
                e.Handled = true;
            }

            // Checked independently of the COM case; a FormatException is shown as a message box
            // and swallowed.
            if (e.Exception is FormatException)
            {
                MessageBox.Show(e.Exception.Message, "Ungültiges Format", MessageBoxButton.OK);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Last-chance handler that logs, shows the details, warns the user and then runs
        /// DoShutdown. If ExceptionObject is not an Exception, the as cast passes null to
        /// ExceptionXUI.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            this.GetLogger<App>().Error(e.ExceptionObject);
            ExceptionXUI.Show("Fehler in der Anwendung", e.ExceptionObject as Exception);
            MessageBox.Show("Die Anwendung hat einen schweren Ausnahmefehler verursacht und muss heruntergefahren werden." +
                "\r\nSie haben noch die Möglichkeit ungespeicherte Objekte zu sichern..." +
                "\r\nWir bitten die Unannehmlichkeiten zu entschuldigen!",
                "Anwendung wird beendet", MessageBoxButton.OK, MessageBoxImage.Warning);
            DoShutdown();
        }
        #endregion
        #region public
        /// <summary>
        /// Only NoProxyServer and CustomProxySettings change the default proxy; any other ProxyType
        /// leaves WebRequest.DefaultWebProxy as it was.
        /// </summary>
        public static void ApplyProxySettings()
        {
            try
            {
                switch (PrisatraConfiguration.Instance.ProxyType)
                {
                    case ProxyServerType.NoProxyServer:
                        // Null makes WebRequest connect without any proxy.
                        System.Net.WebRequest.DefaultWebProxy = null;
                        break;
                    case ProxyServerType.CustomProxySettings:
                        // UriBuilder defaults to the http scheme, so the configured host and port
                        // become an http URI for the proxy.
                        WebProxy wp = new WebProxy(new UriBuilder()
                        {
                            Host = PrisatraConfiguration.Instance.ProxyServerAddress,
                            Port = PrisatraConfiguration.Instance.ProxyServerPort
                        }.Uri);
                        wp.UseDefaultCredentials = false;
                        // Explicit credentials from the configuration replace the Windows default
                        // credentials.
                        wp.Credentials = new NetworkCredential(PrisatraConfiguration.Instance.ProxyServerUser, PrisatraConfiguration.Instance.ProxyServerPassword, PrisatraConfiguration.Instance.ProxyServerDomain);
                        System.Net.WebRequest.DefaultWebProxy = wp;
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim übernehmen der Proxy Einstellungen!", ex);
                // Rethrown after the message is shown; in Application_Startup this ends startup
                // before the login dialog appears.
                throw;
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Runs in this order: offer to save changed objects, stop the vehicle watchdog, log out,
        /// shut down log4net, then end the application.
        /// </summary>
        private void DoShutdown()
        {
            try
            {
                if (Impl.Instance != null)
                {
                    //Find changed objects and let the user decide about saving them
                    if (Impl.Instance.Resources != null)
                    {
                        var dirtyObjects = Impl.Instance.Resources.GetDirtyLayerObjects();
                        if (dirtyObjects.Count > 0)
                        {
                            // Invoke blocks until the modal dialog closes, so logout only happens
                            // after the user has decided about every changed object.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                SaveDirtyObjectsXUI window = new SaveDirtyObjectsXUI(dirtyObjects);
                                window.IsCloseButtonVisible = false; // Otherwise the user can't close application...            
                                window.ShowDialog();
                            }));
                        }
                    }

                    //Stop Synchronization			
                    VehicleWatchdog.Instance.StopTimer();

                    //Logout
                    Impl.Instance.Logout();
                }
                LogManager.Shutdown();
                // Must be set before Current.Shutdown, which raises Exit; Application_Exit then
                // sees the flag and does not re-enter this method.
                shutdownRequested = true;
                Current.Shutdown();
            }
            catch (Exception ex)
            {
                this.GetLogger<App>().Error(ex);
            }
        }

        /// <summary>
        /// Das Exit-Event ruuft im Normalfall die DoShutdown-Methode auf. Jedoch bevor diese als ApplicationEnd angegeben wird wird
        /// anschließend dennoch das Exit-Ereignis gegriffen. Dieses MUSS zurückgehalten werden, um nicht eine Ausnahme zu verursachen
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // An exit that bypassed DoShutdown still gets the save prompt, logout and log
            // shutdown.
            if (!shutdownRequested)
                DoShutdown();
        }
        #endregion


        /// <summary>
        /// Replaces each DatePicker's watermark text with "Datum wählen". It returns silently if
        /// the control, its text box or the watermark part cannot be found.
        /// </summary>
        private void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            DatePicker dp = sender as DatePicker;
            if (dp == null)
            {
                return;
            }

            DatePickerTextBox dptb = GetChildOfType<DatePickerTextBox>(dp);
            if (dptb == null)
            {
                return;
            }

            // Looked up by name in the text box's own template; the result is null if that
            // template has no such part.
            ContentControl cc = dptb.Template.FindName("PART_Watermark", dptb) as ContentControl;
            if (cc == null)
            {
                return;
            }

            cc.Content = "Datum wählen";
        }

        /// <summary>
        /// Depth-first search in pre-order: each child is tested before its descendants, and then
        /// the next sibling is tried. For example, if the first child is a panel holding a T and
        /// the second child is itself a T, the one inside the panel is returned. Returns null for
        /// null input or when nothing matches.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }


    }
}
