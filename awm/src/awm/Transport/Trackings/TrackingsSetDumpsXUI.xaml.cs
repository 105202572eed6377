/*
 * A WPF window for choosing recorded trackings and dump locations, setting search and timing
 * parameters, and starting a background job that places dumps along the selected trackings. The
 * constructor fills the form from resources and from library configuration. The execute handler
 * validates the form, builds the job from its values and runs it on its own thread, while the form
 * stays disabled until the job reports Finished or Aborted. The window is also a map renderer: the
 * host calls Render to draw the selected dumps and the search radius, and several handlers ask the
 * host to redraw when the selection or the radius changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings
{
	/// <summary>
	/// Interaction logic for TrackingsSetDumpsXUI.xaml
	/// </summary>
	public partial class TrackingsSetDumpsXUI : Window, IMapRenderer
	{
		/// <summary>
		/// One renderer instance is kept and reused for each region drawn in every Render call.
		/// </summary>
		RegionRenderer regionRenderer = new RegionRenderer();
        public TrackingsSetDumpsXUI(IMapHost mapHost)
        {
            InitializeComponent();
            MapHost = mapHost;
            // The region combo box is rebuilt through this subscription whenever the region
            // layer's items change.
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged += RegionLayer_ItemsChanged;
            cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();
            var trackings = new List<Tracking>(Impl.Instance.Resources.GetAll<Tracking>());
            var dumps = new List<DumpRegion>();
            foreach (DumpLocation dump in Impl.Instance.Resources.GetAll<DumpLocation>())
            {
                // Each dump is wrapped with no region, and its PropertyChanged triggers a map
                // redraw, so that selecting a dump updates the circles that Render draws.
                var dr = new DumpRegion(dump, null);
                dr.PropertyChanged += dr_PropertyChanged;
                dumps.Add(dr);
            }
            
            listDumps.ItemsSource = dumps.ToArray();
            listTrackings.ItemsSource = trackings.ToArray();
            // Index i lines up with the list box rows because ItemsSource was built from this same
            // list in the same order, so each tracking starts checked exactly when it is active.
            for (int i = 0; i < trackings.Count; i++)
            {
                listTrackings.SetItemChecked(i, trackings[i].IsActive);
            }
            // The text boxes start with the configured defaults, which are shown as text and
            // parsed back when the job is built.
            txtMaxDistanceDumpToTracking.Text = PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToLocation.ToString();
            txtMinDurationBetweenDumps.Text = PrisatraLibraryConfiguration.Instance.Analysis.MinDurationBetweenDumps.ToString();
            txtStartDuration.Text = PrisatraLibraryConfiguration.Instance.Analysis.MinDurationFromStartToFirstDump.ToString();
            txtMinConnectionLength.Text = PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength.ToString();
            txtDumpZone.Text = PrisatraLibraryConfiguration.Instance.Analysis.DumpArea.ToString();
        }
        private void RegionLayer_ItemsChanged(ILayer sender)
        {
            // The update is marshalled to the window's dispatcher, so it works whichever thread
            // raises the layer event.
            Dispatcher.Invoke(new Action(() =>
            {
                // Clearing ItemsSource first makes the combo box drop its old items before the
                // fresh list, with its empty entry, is attached.
                cmbRegion.ItemsSource = null;
                cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();
            }));
        }

        void dr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MapHost.UpdateMap();
        }
        public IMapHost MapHost { get; set; }
        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When validation fails, nothing is disabled or started, and the errors stay
                // attached to their controls.
                if (ValidateInput())
                {
                    SetEnabled(false);
                    var setDumps = new TrackingSetDumps();
                    // Validation has already run, so these conversions read text that passed the
                    // numeric checks.
                    setDumps.SearchRadius = txtMaxDistanceDumpToTracking.Text.ToInt();
                    setDumps.MinDurationBetweenDumps = txtMinDurationBetweenDumps.Text.ToInt();
                    setDumps.DeleteExistingDumps = cbDeleteExistingDumps.IsChecked.GetValueOrDefault();
                    setDumps.StartDuration = txtStartDuration.Text.ToInt();
                    setDumps.AutoCalculateMarkers = cbCalculateMarkers.IsChecked.GetValueOrDefault();
                    setDumps.MinConnectionLength = txtMinConnectionLength.Text.ToDouble();
                    setDumps.DumpZone = txtDumpZone.Text.ToDouble();
                    
                    foreach (DumpRegion dr in listDumps.Items)
                    {
                        if (dr.IsSelected)
                            setDumps.DumpRegions.Add(dr);
                    }
                    foreach (var tracking in listTrackings.GetCheckedItems<Tracking>())
                    {
                        setDumps.Trackings.Add(tracking);
                    }
                    setDumps.Aborted += new DataEventHandler<Exception>(usecase_Aborted);
                    setDumps.Finished += new DataEventHandler<string>(usecase_Finished);
                    // The job runs on its own thread, so the form stays disabled until
                    // usecase_Aborted or usecase_Finished re-enables it.
                    setDumps.ExecuteAsThread();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim automatischen Erfassen von Entladestellen", ex);
                // This re-enables the form only when building or starting the job throws; a
                // failure during the threaded run comes back through Aborted instead.
                SetEnabled(true);
            }
        }
        private void usecase_Aborted(object sender, Exception data)
        {
            // This is raised from the job's thread, so the error dialog is shown through the
            // dispatcher.
            Dispatcher.Invoke(new Action(() => ExceptionXUI.Show("Fehler", data)));
            this.SetEnabled(true);
        }
        private void usecase_Finished(object sender, string data)
        {
            // Dispatcher.Invoke waits for ShowDialog to return, so the form is re-enabled and the
            // map redrawn only after the user closes the result window.
            Dispatcher.Invoke(new Action(() => new TextOutputXUI("Entladestellen wurden erstellt", data).ShowDialog()));
            this.SetEnabled(true);
            this.MapHost.UpdateMap();
        }
        private void SetEnabled(bool enabled)
        {
            // Callers include the job's background thread, so the state of the controls is always
            // changed through the dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                buttonExecute.IsEnabled = enabled;
                listDumps.IsEnabled = enabled;
                listTrackings.IsEnabled = enabled;
                txtMinDurationBetweenDumps.IsEnabled = enabled;
                txtStartDuration.IsEnabled = enabled;
                txtMaxDistanceDumpToTracking.IsEnabled = enabled;
            }));
        }

        private bool ValidateInput()
        {
            // Errors from a previous run are cleared first, then every field is checked without
            // stopping early, so all problems are reported together.
            ErrorService.Clear(this);
            // The range check runs only after the text parses, so "0" passes the integer check but
            // is still rejected here, as is "-5".
            if (!txtMaxDistanceDumpToTracking.Text.IsInteger())
                ErrorService.Add(this, txtMaxDistanceDumpToTracking, "Sie müssen eine positive Ganzzahl angeben.");
            else if (txtMaxDistanceDumpToTracking.Text.ToInt() <= 0)
                ErrorService.Add(this, txtMaxDistanceDumpToTracking, "Sie müssen eine positive Ganzzahl angeben.");
            if (!txtMinDurationBetweenDumps.Text.IsInteger())
                ErrorService.Add(this, txtMinDurationBetweenDumps, "Sie müssen eine positive Ganzzahl angeben.");
            else if (txtMinDurationBetweenDumps.Text.ToDouble()<=0)
                ErrorService.Add(this, txtMinDurationBetweenDumps, "Sie müssen eine positive Ganzzahl angeben.");
            if (!txtStartDuration.Text.IsInteger())
                ErrorService.Add(this, txtStartDuration, "Sie müssen eine positive Ganzzahl oder 0 angeben.");
            else if (txtStartDuration.Text.ToDouble() < 0)
                ErrorService.Add(this, txtStartDuration, "Sie müssen eine positive Ganzzahl oder 0 angeben.");
            if (!txtMinConnectionLength.Text.IsDouble())
                ErrorService.Add(this, txtMinConnectionLength, "Sie müssen eine positive Zahl oder 0 angeben.");
            else if (txtMinConnectionLength.Text.ToDouble() < 0)
                ErrorService.Add(this, txtMinConnectionLength, "Sie müssen eine positive Zahl oder 0 angeben.");
            if (!txtDumpZone.Text.IsDouble())
                ErrorService.Add(this, txtDumpZone, "Sie müssen eine positive Zahl oder 0 angeben.");
            else if (txtDumpZone.Text.ToDouble() < 0)
                ErrorService.Add(this, txtDumpZone, "Sie müssen eine positive Zahl oder 0 angeben.");
            if (listTrackings.CheckedItems.Length == 0)
                ErrorService.Add(this, listTrackings, "Sie müssen mindestens eine Aufzeichnung auswählen.");
            // Selection lives in each DumpRegion rather than in the list box, so the selected
            // dumps are counted by hand.
            int count = 0;
            foreach (DumpRegion dr in listDumps.Items)
            {
                if (dr.IsSelected)
                    count++;
            }
            if (count == 0)
                ErrorService.Add(this, listDumps, "Sie müssen mindestens eine Entladestelle auswählen.");
            // Returns true only when none of the checks above added an error.
            return !(ErrorService.HasErrors(this));
        }

        private void buttonSelectAllTrackings_MouseUp(object sender, MouseButtonEventArgs e)
        {
            listTrackings.SetAllItems(true);
        }

        private void buttonSelectNoTrackings_MouseUp(object sender, MouseButtonEventArgs e)
        {
            listTrackings.SetAllItems(false);
        }
        /// <summary>
        /// Redraws so that the radius circle in Render follows the text as it is typed.
        /// </summary>
        private void txtMaxDistanceDumpToTracking_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            MapHost.UpdateMap();
        }

        #region IMapRenderer 

        public void Render(Graphics graphics, RenderContext rc)
        {
            // Only selected dumps are drawn, and their order follows the list that was built in
            // the constructor.
            foreach (DumpRegion dr in listDumps.ItemsSource)
            {
                if (dr.IsSelected)
                {
                    System.Drawing.Point p = SyralorHelper.Convert(rc.Map, dr.Dump.Position, 0, 0);
                    // Draws a 16-pixel dot centred on the dump: the bounding box starts 8 pixels
                    // left of and above the point.
                    graphics.FillEllipse(Brushes.Black, p.X - 8, p.Y - 8, 16, 16);
                    if (dr.Region != null)
                    {
                        regionRenderer.Render(dr.Region, graphics, rc);
                    }
                    // Text that cannot be parsed as an integer gives -1, and no radius circle is
                    // drawn; "0" still draws a circle of zero size.
                    int radius = txtMaxDistanceDumpToTracking.Text.ToInt(-1);
                    if (radius > -1)
                    {
                        // The radius is taken as metres and converted to pixels at the current map
                        // scale, so with r = 20 the circle's box starts at p.X - 20 and is 40
                        // pixels wide.
                        int r = SyralorHelper.ConvertToPixel(rc.Map, radius, DistanceUnit.METERS);
                        graphics.DrawEllipse(Pens.Black, p.X - r, p.Y - r, r * 2, r * 2);
                    }
                }
            }
        }
        public RenderMode RequiredRendermodes { get { return SyralorHelper.DefaultRenderMode; } }

        #endregion

        private void Window_Closed(object sender, EventArgs e)
        {
        }
    }
}
