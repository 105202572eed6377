/*
 * Window that reads the changelog from the configured URL once it has loaded, and shows the
 * entries for the running version as an HTML list in its browser control.
 */
using Zalnetec.Changelog.Reader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace zalnetec.awm
{
    /// <summary>
    /// Interaction logic for WhatsNewXUI.xaml
    /// </summary>
    public partial class WhatsNewXUI : Window
    {
        public WhatsNewXUI()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure while loading or matching is swallowed and leaves the browser blank; in
            // an async void handler, an exception that is not caught here would reach the
            // dispatcher.
            try
            {
                var reader = new MediaWikiChangelogReader(new HttpClient());
                var changelogEntries = await reader.ReadChangelogs(Configuration.PrisatraConfiguration.Instance.ChangelogUrl);

                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                var versionWithBuild = $"2.{version.Minor}.{version.Build}.{version.Revision}";
                
                List<string> changelogEntriesForCurrentVersion;
                if (changelogEntries.TryGetValue(versionWithBuild, out changelogEntriesForCurrentVersion))
                {
                    // The entries are joined into one list, so entries a and b become two list
                    // items inside a single unordered list.
                    browser.NavigateToString("<meta charset=\"UTF-8\"> <ul style=\"font: small sans-serif; color: #333;\"><li>" + string.Join("</li><li>", changelogEntriesForCurrentVersion) + "</li></ul>");
                    return;
                }

                // Falls back to the three-part key when no four-part entry exists; if neither key
                // exists, the browser stays blank.
                var versionWithoutBuild = $"2.{version.Minor}.{version.Build}";
                if (changelogEntries.TryGetValue(versionWithoutBuild, out changelogEntriesForCurrentVersion))
                {
                    browser.NavigateToString("<meta charset=\"UTF-8\"> <ul style=\"font: small sans-serif; color: #333;\"><li>" + string.Join("</li><li>", changelogEntriesForCurrentVersion) + "</li></ul>");
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
             Close();
        }
    }
}
