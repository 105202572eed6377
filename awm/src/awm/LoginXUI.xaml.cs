/*
 * Login window in which the user picks, edits, saves, deletes or sets as default a stored
 * connection, then logs in with it. The current account is held in selectedAccount, which is set
 * by the combo box selection and the New button; SaveUiValues writes the text boxes back into it
 * and encrypts the password. DoLogin can first save a new account, then disables the controls and
 * runs Impl.CreateWithWebService on a separate STA thread. On success the dialog closes with
 * DialogResult true; on failure the error is shown and the controls are enabled again. Account
 * changes are written through PrisatraConfiguration.Instance.Save.
 */
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Zalnetec.Library.Visuals;
using System.Net.Http;
using System.Reflection;
using RestSharp;

using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Protocols;
using zalnetec.awm.Protocols.ZalnetecAdmin;
using Zalnetec.Library.Logging;
using Newtonsoft.Json;

namespace zalnetec.awm
{
    /// <summary>
    /// login xui
    /// </summary>
    public partial class LoginXUI : Window
    {
        /// <summary>
        /// lock that allows to login once!
        /// </summary>
        private Object loginLock = new Object();
        /// <summary>
        /// May hold a new account that is not yet in the configuration's list; DoLogin and DoSave
        /// check list membership to decide whether to add it.
        /// </summary>
        private PrisatraCustomerAccount selectedAccount;
        /// <summary>
        /// selected account
        /// </summary>
        public PrisatraCustomerAccount SelectedAccount { get { return selectedAccount; } }


        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public LoginXUI()
        {
            InitializeComponent();

            // The stored list is sorted in place, while the combo box gets a separate copy ordered
            // by user name.
            PrisatraConfiguration.Instance.Accounts.Sort();

            cmbConnections.ItemsSource = PrisatraConfiguration.Instance.Accounts.OrderBy(x => x.Username).ToList();
            // Setting SelectedItem fires cmbConnections_SelectionChanged, which assigns
            // selectedAccount. With no default, the first account of the in-place sorted list is
            // chosen below, which is not necessarily the first entry shown.
            cmbConnections.SelectedItem = PrisatraConfiguration.Instance.DefaultAccount;
            
            // default is the first account
            if (this.cmbConnections.SelectedItem == null && PrisatraConfiguration.Instance.Accounts.Count > 0)
                this.cmbConnections.SelectedItem = PrisatraConfiguration.Instance.Accounts.First();

            // Called again so the fields and their enabled state match selectedAccount even when
            // no selection event fired; with no stored accounts, all three fields end up cleared
            // and disabled.
            DisplaySelectedAccount();

            this.Title = String.Format("Anmelden bei awm {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }
        #endregion

        #region methods

        /// <summary>
        /// shows the selected account in textboxes and comboboxes
        /// </summary>
        private void DisplaySelectedAccount()
        {
            if (selectedAccount!=null)
            {
                // Shown as user@customer, the same form SaveUiValues splits back apart.
                txtUsername.Text = String.Format("{0}@{1}", selectedAccount.Username, selectedAccount.Customer);
                txtPassword.Password = selectedAccount.Password;
                // A password flagged as encrypted is Base64-decoded and decrypted before display;
                // otherwise the stored text is shown as it is.
                if (selectedAccount.HasEncryptedPassword)
                {
                    txtPassword.Password = new SimpleAES().Decrypt(Convert.FromBase64String(selectedAccount.Password), SimpleAES.KEY);
                }
                txtServer.Text = selectedAccount.Server;
            }
            else
            {
                txtUsername.Text = "";
                txtPassword.Password = "";
                txtServer.Text = "";
            }

            // The fields can be edited only while an account is selected.
            txtUsername.IsEnabled = selectedAccount != null;
            txtPassword.IsEnabled = selectedAccount != null;
            txtServer.IsEnabled = selectedAccount != null;
        }

        private void SetEnabled(bool enabled)
        {
            // Marshals to the UI thread because the login thread also calls this; Invoke blocks
            // until the controls are updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.buttonNew.IsEnabled = enabled;
                this.buttonExecute.IsEnabled = enabled;
                this.buttonSave.IsEnabled = enabled;
                this.buttonDefault.IsEnabled = enabled;
                this.buttonDelete.IsEnabled = enabled;
                this.cmbConnections.IsEnabled = enabled;
                this.txtServer.IsEnabled = enabled;
                this.txtUsername.IsEnabled = enabled;
                this.txtPassword.IsEnabled = enabled;
            }));
        }
        /// <summary>
        /// executes the login-command
        /// </summary>
        private void DoLogin()
        {
            // The lock only covers the synchronous part up to starting the thread. After that, the
            // disabled controls keep further clicks and Return presses from starting another
            // login.
            lock (loginLock)
            {
                if (selectedAccount != null)
                {
                    // An account not yet in the stored list, made with New, must have a
                    // user@customer name. Its values are copied in, and the user may save it and
                    // make it the default, which is recorded by user name.
                    if (!PrisatraConfiguration.Instance.Accounts.Contains(selectedAccount))
                    {
                        if (!txtUsername.Text.Contains("@"))
                        {
                            MessageBox.Show("Bitte geben Sie den Benutzernamen im Format Benutzer@Kunde ein.", "Anmelden", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        SaveUiValues();

                        if (MessageBox.Show("Wollen Sie diese Verbindung in ihre gespeicherten Verbindungen aufnehmen?", "Verbindung speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            DoSave();
                            if (MessageBox.Show("Wollen Sie diese Verbindung als Standardverbindung festlegen?", "Standardverbindung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                PrisatraConfiguration.Instance.DefaultAccountName = selectedAccount.Username;
                                PrisatraConfiguration.Instance.Save();
                            }
                        }
                    }
                    // Disabled before the thread starts, so selectedAccount cannot change while
                    // the login runs; the controls are enabled again only on failure.
                    SetEnabled(false);


                    // Runs on its own thread so the blocking web-service login does not freeze the
                    // window.
                    var loginThread = new Thread(() =>
                    {
                        try
                        {
                            // accounts with a server value that is no URL are reset to the default server
                            if (!selectedAccount.Server.StartsWith("http"))
                            {
                                selectedAccount.Server = PrisatraConfiguration.Instance.DefaultServer;
                                PrisatraConfiguration.Instance.Save();
                            }

                            // accounts that still point to the old services host are reset to the default server
                            if (new Uri(selectedAccount.Server).Host == "services.example")
                            {
                                selectedAccount.Server = PrisatraConfiguration.Instance.DefaultServer;
                                PrisatraConfiguration.Instance.Save();
                            }

                            // login to zalnetecAdmin web-service
                            Impl.CreateWithWebService(selectedAccount);

                            // check if there is en awm-launcher update
                            var mainDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            // The launcher update check runs only when awm-launcher.exe sits next
                            // to the running assembly, and it sends that file's version.
                            var filePathToLauncher = System.IO.Path.Combine(mainDir, @"awm-launcher.exe");
                            if( System.IO.File.Exists(filePathToLauncher) )
                            {
                                var launcherFileVersion = FileVersionInfo.GetVersionInfo(filePathToLauncher);

                                Impl.Instance.ZalnetecAdmin.GetLauncherUpdate(launcherFileVersion.FileVersion);
                            }

                            // DialogResult and Close must run on the UI thread; DialogResult true
                            // tells the caller of ShowDialog that the login succeeded.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.DialogResult = true;
                                this.Close();
                            }));

                        }
                        catch (Exception ex)
                        {
                            // Any failure, including one in the launcher check, is shown and the
                            // controls are enabled again for a retry; if the failure came after
                            // CreateWithWebService, Impl.Instance has already been replaced.
                            ExceptionXUI.Show("Fehler beim Anmelden", ex);
                            SetEnabled(true);
                        }

                    });
                    // Set to STA before Start, because WPF only creates UI elements on
                    // single-threaded apartment threads.
                    loginThread.SetApartmentState(ApartmentState.STA);
                    loginThread.Start();
                }
            }
        }


        /// <summary>
        /// executes the login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DoLogin();
        }
        
        /// <summary>
        /// saves the account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DoSave();
        }
        /// <summary>
        /// saves the default account
        /// </summary>
        private void DoSave()
        {
            if (selectedAccount != null)
            {
                // Same user@customer check as in DoLogin; without "@", the split in SaveUiValues
                // would fail at index 1.
                if (!txtUsername.Text.Contains("@"))
                {
                    MessageBox.Show("Bitte geben Sie den Benutzernamen im Format Benutzer@Kunde ein.", "Verbindung speichern", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                SaveUiValues();

                // A new account is added once; an existing one is already in the list and was
                // updated in place.
                if (!PrisatraConfiguration.Instance.Accounts.Contains(selectedAccount))
                {
                    PrisatraConfiguration.Instance.Accounts.Add(selectedAccount);
                }

                PrisatraConfiguration.Instance.Save();

                // The account is held in a local because clearing ItemsSource raises
                // SelectionChanged, which sets selectedAccount to null; selecting it again
                // restores it and refreshes the fields.
                var account = this.selectedAccount;
                this.cmbConnections.ItemsSource = null;
                this.cmbConnections.ItemsSource = PrisatraConfiguration.Instance.Accounts.OrderBy(x => x.Username).ToList();
                this.cmbConnections.SelectedItem = account;
            }
        }

        /// <summary>
        /// saves the states of all textbox in the currently selected account, if there is any
        /// </summary>
        private void SaveUiValues()
        {
            if (selectedAccount != null)
            {
                selectedAccount.Server = txtServer.Text;
                // For "user1@cust1", Customer becomes "cust1" and Username "user1"; for "a@b@c",
                // only "b" becomes the customer and "c" is dropped.
                selectedAccount.Customer = txtUsername.Text.Split('@')[1];
                selectedAccount.Username = txtUsername.Text.Split('@')[0];
                var password = txtPassword.Password;
                // The password is always stored encrypted and Base64-encoded, and the flag is set
                // so DisplaySelectedAccount decrypts it.
                var encryptedPassword = Convert.ToBase64String(new SimpleAES().Encrypt(password, SimpleAES.KEY));
                selectedAccount.Password = encryptedPassword;
                selectedAccount.HasEncryptedPassword = true;
            }            
        }

        /// <summary>
        /// new awm-account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the selection first fires SelectionChanged with null; the new account set
            // afterwards is not in the list and starts with the default server.
            this.cmbConnections.SelectedItem = null;
            this.selectedAccount = new PrisatraCustomerAccount() { Server = PrisatraConfiguration.Instance.DefaultServer };
            DisplaySelectedAccount();
        }

        /// <summary>
        /// remvoe account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonDelete_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedAccount != null)
            {
                if (MessageBox.Show(String.Format("Sind Sie sicher, dass Sie die ausgewählte Verbindung '{0}@{1}' löschen möchten?", selectedAccount.Username, selectedAccount.Customer), "Verbindung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The removal is saved at once; resetting ItemsSource and selecting nothing
                    // clears selectedAccount through SelectionChanged and blanks the fields.
                    PrisatraConfiguration.Instance.Accounts.Remove(selectedAccount);
                    PrisatraConfiguration.Instance.Save();

                    this.cmbConnections.ItemsSource = null;
                    this.cmbConnections.ItemsSource = PrisatraConfiguration.Instance.Accounts.OrderBy(x => x.Username).ToList();
                    this.cmbConnections.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// make account default
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonDefault_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedAccount != null)
            {
                PrisatraConfiguration.Instance.DefaultAccountName = selectedAccount.Username;
                PrisatraConfiguration.Instance.Save();
            }
        }

        /// <summary>
        /// selection in connection list changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbConnections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null or non-account selection sets selectedAccount to null, which clears and
            // disables the fields.
            this.selectedAccount = cmbConnections.SelectedItem as PrisatraCustomerAccount;
            DisplaySelectedAccount();
        }

        /// <summary>
        /// key down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return starts a login only while the execute button is enabled, so it is ignored
            // while a login runs.
            if (e.Key == Key.Return && this.buttonExecute.IsEnabled)
            {
                DoLogin();
            }
        }

        /// <summary>
        /// select all
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasswordBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        /// <summary>
        /// select all
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// set focus on window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// launch live support
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLiveSupport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Errors starting live support are shown in the error window and not passed on.
                HelpService.LaunchInstantHelp();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Starten des Live-Supports", exc);
            }
        }

        private void buttonForgotPassword_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the request page of the default server, whatever server the selected
                // account uses.
                var url = PrisatraConfiguration.Instance.DefaultServer + "/request/awm";
                Process.Start(url);
            }
            catch( Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }
        #endregion
    }
}
