using System;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for ProxySettings.xaml: edits the proxy of the local settings
    /// </summary>
    public partial class ProxySettings : Window
    {
        public ProxySettings()
        {
            InitializeComponent();

            cmbProxyType.ItemsSource = Enum.GetValues(typeof(ProxyServerType));
            cmbProxyType.SelectedItem = PrisatraConfiguration.Instance.ProxyType;
            txtAddress.Text = PrisatraConfiguration.Instance.ProxyServerAddress;
            txtPort.Text = PrisatraConfiguration.Instance.ProxyServerPort.ToString();
            txtUser.Text = PrisatraConfiguration.Instance.ProxyServerUser;
            txtPassword.Password = PrisatraConfiguration.Instance.ProxyServerPassword;
            txtDomain.Text = PrisatraConfiguration.Instance.ProxyServerDomain;
        }

        /// <summary>
        /// Saves the values and applies them to the web requests of this session.
        /// </summary>
        private void buttonOk_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PrisatraConfiguration.Instance.ProxyType = (ProxyServerType)cmbProxyType.SelectedItem;
                PrisatraConfiguration.Instance.ProxyServerAddress = txtAddress.Text;
                PrisatraConfiguration.Instance.ProxyServerPort = txtPort.Text.ToInt();
                PrisatraConfiguration.Instance.ProxyServerUser = txtUser.Text;
                PrisatraConfiguration.Instance.ProxyServerPassword = txtPassword.Password;
                PrisatraConfiguration.Instance.ProxyServerDomain = txtDomain.Text;
                PrisatraConfiguration.Instance.Save();

                App.ApplyProxySettings();
                Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Proxy-Einstellungen", ex);
            }
        }

        private void buttonCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
