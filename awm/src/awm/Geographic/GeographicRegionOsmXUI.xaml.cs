/*
 * Turns an OpenStreetMap relation into a GeographicRegion and adds it to Impl.Instance.Resources,
 * by three routes: a search term or typed relation id (search and download buttons), an OSM file
 * whose relations are each fetched again by id, or a list of place names imported in bulk. Search
 * and download share DoSearch, which writes the found relation id and a default name back into the
 * text fields, so callers read those fields again after it returns. Downloads and mass imports run
 * on new threads, and DisplayMessage sends their progress text to the UI through the Dispatcher.
 */
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.Geographic;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis.OpenStreetMaps;
using zalnetec.awm.Visuals;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using OpenStreetMaps.Model;
using OpenStreetMaps.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// Interaktionslogik für GeographicRegionOsmXUI.xaml
    /// </summary>
    public partial class GeographicRegionOsmXUI : Window
    {
        public GeographicRegionOsmXUI()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Trims the three inputs in place so that searches and the relation id parse see no
        /// surrounding blanks; an error here is only logged.
        /// </summary>
        void TrimFields()
        {
            try
            {
                txtPrisatraName.Text = txtPrisatraName.Text.Trim();
                txtRelationId.Text = txtRelationId.Text.Trim();
                txtSearch.Text = txtSearch.Text.Trim();
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Returns true only for a relation id above zero; on a failed lookup or an exception both
        /// the relation id and the name fields are cleared, so a stale id from an earlier search is
        /// never used.
        /// </summary>
        bool DoSearch()
        {
            TrimFields();

            try
            {
                OsmRequest req = new OsmRequest(Impl.UserAgent);
                long id = req.GetRelationId(txtSearch.Text);
                if (id > 0)
                {
                    txtRelationId.Text = id.ToString();

                    // A name the user typed is kept; only an empty name takes the search term.
                    if (string.IsNullOrEmpty(txtPrisatraName.Text))
                    {
                        txtPrisatraName.Text = txtSearch.Text;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
            txtRelationId.Text = "";
            txtPrisatraName.Text = "";
            return false;
        }

        /// <summary>
        /// Runs a lookup only and does not create a region.
        /// </summary>
        private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
        {

            try
            {
                if (!DoSearch())
                {
                    DisplayMessage("Zu diesem Suchbegriff konnte leider keine Region gefunden werden");
                }
                else
                {
                    // Unlike DoSearch, this overwrites any typed name with the search term.
                    txtPrisatraName.Text = txtSearch.Text;

                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen der Region", ex);
            }
        }

        #region Download, Suchen, Import

        private void buttonDownload_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TrimFields();

                // Text that is not a number counts as 0 here and so falls back to a search.
                long relationId = txtRelationId.Text.ToLong(0);
                // The name is read before DoSearch can change the field, so a typed name wins over
                // the search term.
                string prisatraName = txtPrisatraName.Text;

                // wenn keine relationId eingetragen ist, dann über den Suchbegriff suchen.
                if (relationId == 0)
                {
                    if (string.IsNullOrEmpty(txtSearch.Text)) throw new UserErrorException("Sie müssen einen Suchbegriff eingeben!");

                    // If the search fails, relationId stays 0 and the block below is skipped;
                    // DoSearch has already cleared the fields.
                    if (DoSearch())
                    {
                        relationId = txtRelationId.Text.ToLong(0);
                        if (string.IsNullOrEmpty(prisatraName))
                        {
                            prisatraName = txtSearch.Text;
                        }
                    }
                }
                // wenn eine relationId eingetragen ist dann.
                if (relationId != 0)
                {
                    // The async lambda is turned into an Action, so the thread runs only up to the
                    // first await and the rest continues without this thread; errors after that
                    // point are caught by the inner try, not the outer one.
                    new Thread(new Action(async () =>
                    {
                        try
                        {
                            var converter = new OsmRelationToGeographicRegionConverter();
                            var region = await converter.Convert(relationId);
                            region.Name = prisatraName;
                            Impl.Instance.Resources.Add(region);
                            DisplayMessage("Region erstellt");
                            

                        }
                        catch (Exception ex)
                        {
                            // The error dialog is shown through the Dispatcher because this code
                            // is not on the UI thread.
                            Dispatcher.Invoke(() =>
                            {
                                ExceptionXUI.Show("Fehler beim Herunterladen der OSM-Daten", ex);
                            });
                        }

                    }).Invoke).Start();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Herunterladen der Region", ex);
            }
        }

        private void request_Message(string message)
        {
            DisplayMessage(message);
        }
        /// <summary>
        /// Safe to call from any thread because the update of the output box is marshalled to the
        /// UI thread; each message ends with a carriage return.
        /// </summary>
        private void DisplayMessage(string message)
        {

            Dispatcher.Invoke(() =>
            {
                txtOutput.AppendText(message + "\r");
                txtOutput.ScrollToEnd();
            });
        }

        /// <summary>
        /// The file is parsed only to learn which relations it holds; each relation's outline is
        /// then downloaded by its id.
        /// </summary>
        private async void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog importFileDialog = new OpenFileDialog();
                if (importFileDialog.ShowDialog() == true)
                {
                    using (StreamReader sr = new StreamReader(importFileDialog.FileName, Encoding.Default))
                    {
                        
                        OsmParser parser = new OsmParser();
                        OsmRoot data = parser.Parse(sr.ReadToEnd(),new OsmRequest(Impl.UserAgent));
                        SimpleTextInputXUI ui = new SimpleTextInputXUI("Name der Region", false);
                        if (ui.ShowDialog() == true)
                        {
                            OsmRelationToGeographicRegionConverter converter = new OsmRelationToGeographicRegionConverter();

                            foreach (OpenStreetMaps.Model.Relation elem in data.Relations)
                            {
                                var region = await converter.Convert(elem.Id);
                                // With several relations each name gets a one-based position, e.g.
                                // "Nord" for two relations gives "Nord (1)" and "Nord (2)".
                                if (data.Relations.Count > 1)
                                {
                                    region.Name = $"{ui.Value} ({data.Relations.IndexOf(elem) + 1})";
                                }
                                else
                                {
                                    region.Name = ui.Value;
                                }
                                Impl.Instance.Resources.Add(region);
                                // Written once for each relation added.
                                DisplayMessage("Import abgeschlossen");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren einer Region aus einer Datei", ex);
            }
        }

        /// <summary>
        /// Asks for place names and a group, then creates one region for each name on a background
        /// thread and reports the names that failed at the end.
        /// </summary>
        private void buttonMassImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var ui = new SimpleTextInputXUI("Ortsnamen eingeben", false);
                if (ui.ShowDialog() == true)
                {
                    // Entries are not trimmed, so "Ulm, Bonn" yields " Bonn" with a leading blank
                    // as the search term and region name.
                    string[] names = ui.Value.Split(new char[]{ ';', ',', '\t'}, StringSplitOptions.RemoveEmptyEntries);
                    var groupDialog = new SimpleTextInputXUI("Wollen Sie eine Gruppe zuweisen?", false);
                    // Cancelling the group dialog leaves the group empty.
                    string groupName="";
                    if (groupDialog.ShowDialog() == true)
                    {
                        groupName = groupDialog.Value;
                    }
                    
                    new System.Threading.Thread(async () =>
                        {
                            var found = new List<string>();
                            var notFound = new List<string>();
                            foreach (var name in names)
                            {
                                var regionFound = false;
                                try
                                {
                                    OsmRequest osmRequest = new OsmRequest(Impl.UserAgent);
                                    var relationId = osmRequest.GetRelationId(name);
                                    // Here any non-zero id counts as found, whereas DoSearch
                                    // requires an id above zero.
                                    if (relationId!=0)
                                    {
                                        OsmRelationToGeographicRegionConverter converter = new OsmRelationToGeographicRegionConverter();
                                        var region = await converter.Convert(relationId);
                                        region.Name = name;
                                        region.Group = groupName;
                                        int suffix = 0;
                                        // Keeps names unique: if "Ulm" exists, "Ulm (1)" is tried,
                                        // then "Ulm (2)" and so on until a free name is found.
                                        while (Impl.Instance.Resources.ExistsAnywhere<GeographicRegion>(region.Name))
                                        {
                                            suffix++;
                                            region.Name = name + $" ({suffix})";
                                        }
                                        Impl.Instance.Resources.Add(region);
                                        regionFound = true;
                                    }

                                }
                                catch (Exception)
                                {
                                    //wird übersprungen
                                }
                                // Any exception above leaves regionFound false, so the name is
                                // reported as not found instead of stopping the loop.
                                if (regionFound)
                                {
                                    found.Add(name);
                                }
                                else
                                {
                                    notFound.Add(name);
                                }

                            }

                            // Only the failures are reported; the found list is collected but
                            // nothing is shown for it.
                            if (notFound.Count>0)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendLine("Folgende Regionen konnten nicht gefunden oder nicht erstellt werden:\r\n");
                                notFound.ForEach(x =>
                                {
                                    sb.AppendLine("* "+x);
                                });
                                MessageBox.Show(sb.ToString());
                            }
                        }).Start();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
        #endregion
    }


}
