/*
 * Loads the repository settings from PrisatraConfiguration.Instance into the dialog's controls,
 * and writes them back and saves them when OK is pressed. The user can also reset the fields to
 * the defaults from SyralorRepositoryHelper, pick the offline map folder with a folder dialog, or
 * open that folder in Explorer. The controls are the only working copy, so nothing reaches the
 * configuration until the OK handler runs, and the defaults button changes only the controls.
 * Every handler catches its own exceptions and reports them through ExceptionXUI.Show with a
 * German caption.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Syralor;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Extensions;
using System.IO;
using zalnetec.awm.Maps;
using System.Diagnostics;
using System.Windows.Forms;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for RepositorySelectionXUI.xaml
    /// </summary>
    public partial class RepositorySelectionXUI : Window
    {
        #region Constructor

        public RepositorySelectionXUI()
        {
            InitializeComponent();

            // The combo box lists every SyralorRepositoryType value and preselects the configured
            // one; the OK handler relies on the selected item being one of these enum values for
            // its cast.
            cmbRepositoryType.ItemsSource = Enum.GetValues(typeof(SyralorRepositoryType));
            cmbRepositoryType.SelectedItem = PrisatraConfiguration.Instance.RepositoryType;

            cbDisableGeostreamCache.IsChecked = PrisatraConfiguration.Instance.DisableTileCacheForGeostreamRepo;

            txtOfflineSource.Text = PrisatraConfiguration.Instance.RepositorySource;
            txtOnlineSource.Text = PrisatraConfiguration.Instance.RepositoryServer;
        }

        #endregion

        #region Events

        private void buttonOk_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Without a selection the cast below would fail, so a user-facing error is thrown
                // instead and the configuration stays unchanged.
                if (cmbRepositoryType.SelectedItem == null)
                {
                    throw new Exception("Sie müssen einen Repositorytyp auswählen!");
                }
                var type = (SyralorRepositoryType)cmbRepositoryType.SelectedItem;

                PrisatraConfiguration.Instance.RepositoryType = type;
                PrisatraConfiguration.Instance.RepositorySource = txtOfflineSource.Text;
                PrisatraConfiguration.Instance.RepositoryServer = txtOnlineSource.Text;
                // An indeterminate (null) check box state is stored as false.
                PrisatraConfiguration.Instance.DisableTileCacheForGeostreamRepo = cbDisableGeostreamCache.IsChecked.GetValueOrDefault();
                // Save runs only after all four settings are assigned; if an assignment throws,
                // Save is skipped and the catch reports the error.
                PrisatraConfiguration.Instance.Save();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Repositories", ex);
            }
        }

        private void buttonDefaults_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the three controls are reset; the cache check box keeps its state, and
                // nothing is saved until OK is pressed.
                cmbRepositoryType.SelectedItem = SyralorRepositoryType.Local;
                txtOfflineSource.Text = SyralorRepositoryHelper.DefaultMapDirectory;
                txtOnlineSource.Text = SyralorRepositoryHelper.ZalnetecGeostreamServer;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zurücksetzen des Standard-Kartendienstes", ex);
            }
        }

        private void txtOfflineSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var folderDialog = new FolderBrowserDialog();
                folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A path containing an umlaut is rejected before it reaches the text box, so
                    // the field keeps its previous value.
                    if(folderDialog.SelectedPath.ContainsUmlaut())
                    {
                        throw new UserErrorException("Im Namen des Kartenverzeichnisses dürfen aus technischen Gründen keine Umlaute vorkommen!");
                    }

                    txtOfflineSource.Text = folderDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Offline-Kartenverzeichnisses", ex);
            }
        }

        private void buttonShowDirectory_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Directory.Exists(txtOfflineSource.Text))
                {
                    // The path is wrapped in quotes so that a folder name with spaces reaches
                    // Explorer as one argument.
                    Process.Start("explorer.exe", "\"" + txtOfflineSource.Text + "\"");
                }
                else
                {
                    throw new UserErrorException("Das Verzeichnis '" + txtOfflineSource.Text + "' existiert nicht!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Kartenverzeichnisses", ex);
            }
        }

        #endregion
    }
}
