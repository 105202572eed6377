/*
 * A WPF window that shows details of a street link picked on the map. It registers itself as a map
 * renderer and activates a query tool. When the tool reports a selection, the Link setter fills
 * street, postcode and city and stores the link as DataContext, and the map is refreshed so Render
 * highlights it. Closing the window removes the renderer and deactivates the tool.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Maps.Tools.Syralor;
using zalnetec.awm.Visuals;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public partial class StreetLinkXUI : Window, IMapRenderer
    {
        private IMapHost mapHost;
        private StreetLinkRenderer renderer = new StreetLinkRenderer();
        private StreetLink link;

        public StreetLinkXUI(IMapHost mapHost)
        {
            InitializeComponent();
            this.mapHost = mapHost;
            // Registration here is undone in Window_Closed, so a closed window no longer draws on
            // the map.
            this.mapHost.AddRenderer(this);

            this.ActivateMapTool();
        }

        private void ActivateMapTool()
        {
            QueryStreetLinkTool tool = new QueryStreetLinkTool();
            // The map is refreshed after Link is set so that Render sees the new DataContext.
            tool.Selected += (sender1, data) => { Link = data; mapHost.UpdateMap(); };

            mapHost.ActivateMapTool(tool, this, null);
        }

        public StreetLink Link
        {
            get { return link; }
            set
            {
                link = value;
                // The DataContext is set before the null check, so clearing the link also stops
                // Render from drawing.
                this.DataContext = value;

                if (link == null)
                {
                    txtStreet.Text = "";
                    txtCity.Text = "";
                    txtZipcode.Text = "";
                }
                else
                {
                    this.DataContext = link;
                    // Several street names are joined with ';'.
                    txtStreet.Text = link.Street.Name.ToStringList(';');
                    // Shown as left and right postcode, separated by " / ".
                    txtZipcode.Text = string.Format("{0} / {1}", link.LPostcode, link.RPostcode);

                    // The city comes from reverse-geocoding the link's first point and stays empty
                    // when no result is found.
                    GeoCodeFull res = GeoCoder.ReverseGeoCodeFull(link.FirstPoint);
                    if (res != null)
                    {
                        txtCity.Text = res.Address.City;
                    }
                    else
                    {
                        txtCity.Text = "";
                    }
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mapHost.RemoveRenderer(this);
            mapHost.DeactivateMapTool(this);
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            if (this.DataContext is StreetLink)
            {
                renderer.Render(this.DataContext as StreetLink, graphics, rc);
            }
        }

        public RenderMode RequiredRendermodes
        {
            get { return SyralorHelper.DefaultRenderMode; }
        }

        /// <summary>
        /// The search button activates the tool again. Failures are shown in an error dialog
        /// instead of propagating.
        /// </summary>
        private void buttonSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ActivateMapTool();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Streckenabschnitt aus Syralor anzeigen'", ex);
            }
        }
    }
}
