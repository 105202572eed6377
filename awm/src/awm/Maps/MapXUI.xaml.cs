/*
 * Hosts an ArcGIS Runtime MapView in a WPF user control and connects it to the application's
 * basemaps, map tools, search box, snapshots and stored home position. A basemap is built for each
 * MapStyle value, either from a built-in ArcGIS style or from WMS and WMTS capabilities, and the
 * list is rebuilt whenever an overlay checkbox changes, after which the last chosen style is
 * applied again. One map tool at a time is kept in a field: ActivateMapTool deactivates the
 * previous tool and wires the new tool's message, error and finished events to the status bar, and
 * DoDeactivate undoes that wiring. Taps on the map are projected to WGS84 and passed to the active
 * tool, while work started on worker threads returns to the UI thread through the Dispatcher.
 */
namespace zalnetec.awm.Maps
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using zalnetec.awm.Configuration;
  using zalnetec.awm.ArcGis.Objects;
  using zalnetec.awm.ArcGis.MapTools;
  using zalnetec.awm.ArcGis.MapTools.General;
  using zalnetec.awm.Syralor;
  using zalnetec.awm.Gis;
  using zalnetec.awm.RuleEngine.Helper;
  using zalnetec.awm.ArcGis;
  using Zalnetec.Library.Extensions;
  using Zalnetec.Library.Logging;
  using Zalnetec.Library.Visuals;
  using Esri.ArcGISRuntime;
  using Esri.ArcGISRuntime.Mapping;
  using Esri.ArcGISRuntime.UI.Controls;
  using MapPoint = ArcGis.Objects.MapPoint;
  using Envelope = ArcGis.Objects.Envelope;
  using Esri.ArcGISRuntime.Ogc;
  using Esri.ArcGISRuntime.UI;
  using zalnetec.awm.Geographic.Addresses;
  using System.Reflection;
  using zalnetec.awm.Gis.Geocoding;
  using Esri.ArcGISRuntime.Geometry;

  public partial class MapXUI : UserControl, IMapHost {
    #region ENUMS
    /// <summary>
    /// The numeric value of each style is used for routing in ConvertMapStyleToArcGisBasemap. A
    /// value that is also defined in BasemapStyle is cast to it directly. Any other value is sent
    /// to a branch by its range: 10000–19999 builds a WMTS basemap, 20000–39999 builds a Swisstopo
    /// WMS basemap, and 40000–79999 builds a GeoPortal WMS basemap. A new value therefore has to
    /// fall into one of these ranges, or it must be handled in that method.
    /// </summary>
    public enum MapStyle {
      //Standard map styles from Esri
      OsmStandard = 101,
      OsmLightGray = 106,
      OsmDarkGray = 109,
      OsmStreets = 104,

      ArcGisNavigation = 9,
      ArcGisLightGray = 3,
      ArcGisStreets = 11,
      ArcGisImageryStandard = 1,

      // AustrianMap WMTS ( https://www.data.gv.at/katalog/dataset/9a31011b-a4ff-4758-a415-d9a5bc21b9f3 )
      BasemapDotAtColored = 10001,
      /// <summary>
      /// The orthophoto style uses two WMTS layers: an image layer with an overlay layer stacked on
      /// top of it.
      /// </summary>
      BasemapDotAtOrthophoto = 10002,

      // Swisstopo WMS ( https://wms.geo.admin.ch/?REQUEST=GetCapabilities&SERVICE=WMS&VERSION=1.1.0 )
      SwisstopoColored = 20001,
      SwisstopoBlackWhite = 20002,
      /// <summary>
      /// The Swisstopo styles and the GeoPortal styles further down share their overlay layers.
      /// Those layers are switched on by the directory checkboxes, not by separate styles.
      /// </summary>
      SwisstopoOrthophoto = 20003,

      // Geoportal München WMS ( https://geoportal.muenchen.de/geoserver/gsm/wms?REQUEST=GetCapabilities&SERVICE=WMS&VERSION=1.1.0 )
      GeoPortalMünchen = 40001,
      GeoPortalMünchenLuftbild = 40002,
    }
    #endregion

    /// <summary>
    /// Holds the basemaps built by InitializeAvailableBasemaps, each named after its MapStyle.
    /// SelectMapStyle looks up entries by that name. Styles that the user may not use, or whose
    /// service failed to load, are left out of the list.
    /// </summary>
    List<Basemap> availableBasemaps;
    /// <summary>
    /// The single active ArcGIS map tool, or null. ActivateMapTool sets it, and DoDeactivate clears
    /// it.
    /// </summary>
    private AbstractMapToolArcGis currentMapToolArcGis = null;
    /// <summary>
    /// Written by the search worker thread after every attempt. It keeps the "not found" message
    /// from appearing twice in a row for the same term.
    /// </summary>
    private string lastSearchTerm = "";

    /// <summary>
    /// Shows or hides the basemap context-menu entries by the user's permissions. Only the menu
    /// items change here; which basemaps get built is decided separately in
    /// ConvertMapStyleToArcGisBasemap. First throws if a named separator is missing from the menu
    /// resource.
    /// </summary>
    public MapXUI() {
      InitializeComponent();

      var arcgisMapMenu = Resources["arcgisMapMenu"] as ContextMenu;
      var arcgisMapMenuSeparators = arcgisMapMenu.Items.OfType<Separator>().ToList();

      // The basemap heading and separator are shown when either the street map or the satellite
      // permission is granted. Each of the two entries then checks its own permission.
      var basemap = Impl.Instance.IsUacAllowed("Maps.basemapstreetmap") || Impl.Instance.IsUacAllowed("Maps.basemapsatellite");
      arcgisMapMenuSeparators.First(s => s.Name == "basemapSeparator").Visibility = basemap ? Visibility.Visible : Visibility.Collapsed;
      arcgisMapMenu.SetVisibility("basemapLabel", basemap);
      arcgisMapMenu.SetVisibility("basemapColored", Impl.Instance.IsUacAllowed("Maps.basemapstreetmap"));
      arcgisMapMenu.SetVisibility("basemapLuftbild", Impl.Instance.IsUacAllowed("Maps.basemapsatellite"));

      var swisstopo = Impl.Instance.IsUacAllowed("Maps.geoadmin");
      arcgisMapMenuSeparators.First(s => s.Name == "swisstopoSeparator").Visibility = swisstopo ? Visibility.Visible : Visibility.Collapsed;
      arcgisMapMenu.SetVisibility("swisstopoLabel", swisstopo);
      arcgisMapMenu.SetVisibility("swisstopoColored", swisstopo);
      arcgisMapMenu.SetVisibility("swisstopoBlackWhite", swisstopo);
      arcgisMapMenu.SetVisibility("swisstopoLuftbild", swisstopo);
      arcgisMapMenu.SetVisibility("swisstopoAdressen", swisstopo);
      arcgisMapMenu.SetVisibility("swisstopoStrassen", swisstopo);

      var geoPortalMünchen = Impl.Instance.IsUacAllowed("Maps.geoportalmünchen");
      arcgisMapMenuSeparators.First(s => s.Name == "geoportalSeparator").Visibility = geoPortalMünchen ? Visibility.Visible : Visibility.Collapsed;
      arcgisMapMenu.SetVisibility("geoportalLabel", geoPortalMünchen);
      arcgisMapMenu.SetVisibility("geoportalMünchenStandard", geoPortalMünchen);
      arcgisMapMenu.SetVisibility("geoportalMünchenLuftbild", geoPortalMünchen);
      arcgisMapMenu.SetVisibility("geoportalHausnummern", geoPortalMünchen);
      arcgisMapMenu.SetVisibility("geoportalToiletten", geoPortalMünchen);
      arcgisMapMenu.SetVisibility("geoportalBaustellen", geoPortalMünchen);

      // The overlay separator is shown when at least one of the two services that offer overlays
      // is allowed.
      arcgisMapMenuSeparators.First(s => s.Name == "overlaySeparator").Visibility = geoPortalMünchen || swisstopo ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Aktualisier die Karte
    /// </summary>
    [Obsolete]
    public void UpdateMap() { }





    /// <summary>
    /// Gets the native representation of the map.
    /// </summary>
    /// <value>The native.</value>
    public Esri.ArcGISRuntime.UI.Controls.MapView MapView {
      // Returns the MapView defined in the XAML, so it is usable once InitializeComponent has run
      // in the constructor.
      get {
        return mapView;
      }
    }

    /// <summary>
    /// Kommando zum wechseln der aktuelle Karte.
    /// </summary>
    /// <value>The select map style command.</value>
    public ICommand SelectMapStyleCommand { get; private set; }

    /// <summary>
    /// Letzter ausgewählter MapStyle. Wird beim aktualisieren der verfügbaren Basemaps verwendet.
    /// </summary>
    private MapStyle LastSelectedMapStyle { get; set; }

    /// <summary>
    /// Swisstopo Directory Checkbox
    /// </summary>
    private bool IsSwisstopoAddressesDirectoryChecked { get; set; }
    /// <summary>
    /// Toggled by the context menu. It is read only inside ConvertMapStyleToArcGisBasemap, so a
    /// change takes effect after the basemaps are rebuilt.
    /// </summary>
    private bool IsSwisstopoStreetDirectoryChecked { get; set; }

    /// <summary>
    /// GeoPortal Directory Checkboxes
    /// </summary>
    private bool IsGeoPortalHousenumberDirectoryChecked { get; set; }
    /// <summary>
    /// Like the housenumber flag, these flags add WMS layers when the GeoPortal basemaps are next
    /// rebuilt.
    /// </summary>
    private bool IsGeoPortalToiletDirectoryChecked { get; set; }
    /// <summary>
    /// When set, a layer from a second GeoPortal endpoint is appended to the GeoPortal basemaps.
    /// </summary>
    private bool IsGeoPortalConstructionDirectoryChecked { get; set; }



    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public void Initialize() {
      // Must run before SelectMapStyle below, because SelectMapStyle looks the style up in
      // availableBasemaps. Building the list loads the WMS and WMTS capabilities synchronously, so
      // this call blocks until every service has answered or failed.
      InitializeAvailableBasemaps();
      // create a new tile map and add it to the view
      MapView.Map = new Map();
      // The handlers are attached once per Initialize call. Calling Initialize a second time would
      // attach them again.
      MapView.GeoViewTapped += MapView_GeoViewTapped;
      MapView.GeoViewDoubleTapped += MapView_GeoViewDoubleTapped;

      // Set start map style
      SelectMapStyle(MapStyle.OsmStandard);

      // Initialize rendering service
      Impl.Instance.RenderingService.Initialize(Impl.Instance.Resources, MapView);

      // Set start viewport
      if( new PointObject(new Zennetia.SyraLor.LatLon(PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude, PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude)).Position.IsReallyValid()) {
        // need to do it async because otherwise it doesn't work
        new System.Threading.Thread(new ThreadStart(() => { Dispatcher.Invoke(() => MapView.SetViewpointAsync(new Viewpoint(new zalnetec.awm.ArcGis.Objects.MapPoint(PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude, PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude), PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale))); })).Start();
      }

      // The command parameter is cast straight to MapStyle, so bindings must pass a MapStyle
      // value; any other value throws InvalidCastException. The command is only assigned here, so
      // it is null until Initialize has run.
      SelectMapStyleCommand = new DelegateCommand(mapStyle => SelectMapStyle((MapStyle)mapStyle));
      buttonSetHomeLocation.SetVisibility(Impl.Instance.IsUacAllowed("Maps.Access"));
    }

    /// <summary>
    /// Taps are ignored while no tool is active. Otherwise the location is projected to WGS84,
    /// wrapped in the application's own MapPoint type, and passed to the tool together with the
    /// modifier keys held at the time of handling.
    /// </summary>
    private void MapView_GeoViewTapped(object sender, GeoViewInputEventArgs e) {
      try {
        if(currentMapToolArcGis == null) {
          return;
        }

        // e.Location can be null, and the projection result can fail the cast. In both cases the
        // tool receives a null location instead of an exception.
        var location = e.Location != null ? ArcGisHelper.Project(e.Location, SpatialReferences.Wgs84) as Esri.ArcGISRuntime.Geometry.MapPoint : null;
        var args = new GeoViewTappedEventArgs {
          Location = location != null ? new MapPoint(location) : null,
          Modifiers = Keyboard.Modifiers,
        };

        // Any exception thrown by the tool is caught below and shown together with the tool's
        // name.
        currentMapToolArcGis.MapClick(args);
      } catch(Exception ex) {
        ExceptionXUI.Show("Fehler beim Abhandeln eines Klicks auf die ArcGIS Karte" + (currentMapToolArcGis != null ? $" (Aktives Kartenwerkzeug = '{currentMapToolArcGis?.Name}')" : "") + "!", ex);
      }
    }

    /// <summary>
    /// Copies the tapped coordinate to the clipboard as "latitude longitude" in invariant culture,
    /// for example "47.5 9.7", and reports the result in the status bar. This runs whether or not a
    /// map tool is active.
    /// </summary>
    private void MapView_GeoViewDoubleTapped(object sender, GeoViewInputEventArgs e) {
      var location = e.Location != null ? ArcGisHelper.Project(e.Location, SpatialReferences.Wgs84) as Esri.ArcGISRuntime.Geometry.MapPoint : null;
      if(location != null) {
        try {
          PointObject point = new PointObject(new MapPoint(location));
          var coordinateAsString = string.Concat(point.Latitude.ToInvariantString(), " ", point.Longitude.ToInvariantString());
          Clipboard.SetText(coordinateAsString);
          statusbar.DisplayInfoIcon();
          statusbar.DisplayMessage($"Die Koordinate {coordinateAsString} wurde in die Zwischenablage gespeichert.");
        } catch(COMException ex) {
          // Only clipboard-related COM failures produce a status message. Other COMExceptions end
          // here without any output.
          if(ex.Message.Contains("Clipboard")) {
            statusbar.DisplayErrorIcon();
            statusbar.DisplayMessage("Fehler beim Kopieren der aktuellen Koordinate in die Zwischenablage!");
          }
        } catch(Exception ex) {
          this.GetLogger().Error("Fehler beim Kopieren in die Zwischenablage", ex);
          HandleMapToolError(this, new Exception("Fehler beim Kopieren in die Zwischenablage!"));
        }
      }

      // Marks the event handled even when the location is null. This keeps the MapView from
      // applying its own double-tap navigation.
      e.Handled = true;
    }

    /// <summary>
    /// Handle Click Event on tool "No Tool"
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
    private void buttonNoTool_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // Calls the overload that takes AbstractMapToolArcGis. It marshals to the UI thread,
        // clears the status bar and deactivates the tool. If no tool is active, a null tool is
        // passed: only the label and cursor are reset.
        DeactivateMapTool(currentMapToolArcGis);
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Deaktivieren des Kartenwerkzeugs", exception);
      }
    }

    private async void buttonSnapshot_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // ExportImageAsync renders the current view to an image. It is converted to a WPF image
        // source and then to a GDI+ bitmap for ScreenshotFactory.
        var esriImageSource = await (await MapView.ExportImageAsync()).ToImageSourceAsync();
        var snapshot = GetBitmap(esriImageSource as BitmapSource);
        // false opens the preview window so the user can save. The print button below passes true,
        // which prints straight away.
        TakeSnapshot(snapshot, false);
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Erzeugen oder Speichern des Screenshots", exception);
      }
    }

    private async void buttonPrintSnapshot_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        var esriImageSource = await (await MapView.ExportImageAsync()).ToImageSourceAsync();
        var snapshot = GetBitmap(esriImageSource as BitmapSource);
        TakeSnapshot(snapshot, true);
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Erzeugen oder Drucken des Screenshots", exception);
      }
    }

    /// <summary>
    /// Creates a GDI+ bitmap of the same pixel size, locks its whole area for writing, and copies
    /// the source rows directly into its buffer. The buffer size is height times stride; for
    /// example, 800 rows with a 3200-byte stride give 2,560,000 bytes. CopyPixels writes in the
    /// source's own pixel format, so the result is correct only when the source delivers 32-bit
    /// premultiplied ARGB pixels. Int32Rect.Empty means the whole source is copied.
    /// </summary>
    public System.Drawing.Bitmap GetBitmap(BitmapSource source) {
      var bitmap = new System.Drawing.Bitmap(source.PixelWidth, source.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      var data = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
      bitmap.UnlockBits(data);
      return bitmap;
    }

    /// <summary>
    /// Handle Click Event on tool "Nordeinstellung"
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
    private void buttonMapNorth_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // Rotation 0 puts north at the top. The returned task is not awaited, so exceptions raised
        // later in the animation do not reach this catch.
        MapView.SetViewpointRotationAsync(0);
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Einnorden der Karte", exception);
      }
    }


    /// <summary>
    /// Button Repository Setze des Kartenhintergrund - Mouse Up.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void buttonRepository_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // The menu is taken from the control's resources on each click and given this control as
        // its DataContext, so its bindings (such as SelectMapStyleCommand) resolve against MapXUI.
        buttonRepository.ContextMenu = Resources["arcgisMapMenu"] as ContextMenu;

        if(buttonRepository.ContextMenu != null) {
          buttonRepository.ContextMenu.DataContext = this;
          buttonRepository.ContextMenu.IsOpen = true;
        }
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Wechseln des Repositories", exception);
      }
    }

    /// <summary>
    /// Builds the list of basemaps available to the current user.
    /// </summary>
    private void InitializeAvailableBasemaps() {
      // Tries to build every MapStyle value and keeps only the non-null results. A value that
      // falls into none of the branches in ConvertMapStyleToArcGisBasemap throws, and the
      // exception aborts the whole rebuild. The list is replaced, not updated, so the
      // flag-dependent layers are picked up each time this runs.
      availableBasemaps = Enum.GetValues(typeof(MapStyle))
        .OfType<MapStyle>()
        .Select(ConvertMapStyleToArcGisBasemap)
        .Where(m => m != null)
        .ToList();
    }

    /// <summary>
    /// Sets the basemap of the given map style.
    /// </summary>
    /// <param name="style">The style.</param>
    private void SelectMapStyle(MapStyle style) {
      // Picks a basemap by name, using the style names set in the conversion. If the style was
      // filtered out, FirstOrDefault gives null and the map is left without a basemap. The style
      // is still remembered, so a later rebuild can restore it.
      try {
        var basemap = availableBasemaps.FirstOrDefault(x => x.Name == style.ToString());
        MapView.Map.Basemap = basemap;
        LastSelectedMapStyle = style;
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Laden des Kartendienstes", exception);
      }
    }

    /// <summary>
    /// Converts the map style to an ArcGIS basemap.
    /// </summary>
    /// <param name="style">The style.</param>
    /// <returns></returns>
    private Esri.ArcGISRuntime.Mapping.Basemap ConvertMapStyleToArcGisBasemap(MapStyle style) {
      // Values shared with the built-in ArcGIS enumeration are used as built-in basemaps without
      // any permission check. The Name is set so SelectMapStyle can find them.
      if(Enum.IsDefined(typeof(BasemapStyle), (int)style)) {
        return new Basemap((BasemapStyle)style) { Name = style.ToString() };
      } else {
        var layerIds = new List<string>();

        // BasemapDotAt
        // https://www.data.gv.at/katalog/dataset/f1b7681a-f284-43b5-aa66-8b5617bd6599
        // http://mapsneu.wien.gv.at/basemapneu/1.0.0/WMTSCapabilities.xml
        if(((int)style / 10000) == 1) { // 10.001 - 20.000 Standard
          // Without either permission the style is dropped, and InitializeAvailableBasemaps
          // filters out the null.
          if(!Impl.Instance.IsUacAllowed("Maps.Basemapsatellite") && !Impl.Instance.IsUacAllowed("Maps.Basemapstreetmap")) {
            return null;
          }

          switch(style) {
          case MapStyle.BasemapDotAtColored: layerIds.Add("geolandbasemap"); break;
          case MapStyle.BasemapDotAtOrthophoto: layerIds.Add("bmaporthofoto30cm"); layerIds.Add("bmapoverlay"); break;
          default: break;
          }

          try {
            // Any failure while loading the capabilities or creating layers drops only this style.
            // The other basemaps are still built.
            return GetWmtsBasemap(style, "https://mapsneu.wien.gv.at/basemapneu/1.0.0/WMTSCapabilities.xml", layerIds);
          } catch {
            return null;
          }
        }

        // Swisstopo
        // https://wms.geo.admin.ch/?REQUEST=GetCapabilities&SERVICE=WMS&VERSION=1.1.0
        if(((int)style / 20000) == 1) { // 20.001 - 30.000
          if(!Impl.Instance.IsUacAllowed("Maps.Geoadmin")) {
            return null;
          }

          switch(style) {
          case MapStyle.SwisstopoColored: layerIds.Add("ch.swisstopo.landeskarte-farbe-10"); break;
          case MapStyle.SwisstopoBlackWhite: layerIds.Add("ch.swisstopo.landeskarte-grau-10"); break;
          case MapStyle.SwisstopoOrthophoto: layerIds.Add("ch.swisstopo.images-swissimage"); break;
          default: break;
          }
          // Overlay layers are added after the base layer, so they are stacked above it in the
          // basemap.
          if(IsSwisstopoAddressesDirectoryChecked) {
            layerIds.Add("ch.swisstopo.amtliches-gebaeudeadressverzeichnis");
          }
          if(IsSwisstopoStreetDirectoryChecked) {
            layerIds.Add("ch.swisstopo.amtliches-strassenverzeichnis");
          }

          try {
            return GetWmsBasemap(style, "https://wms.geo.admin.ch/?REQUEST=GetCapabilities&SERVICE=WMS&VERSION=1.1.0", layerIds);
          } catch {
            return null;
          }
        }

        // GeoPortal
        // https://geoportal.muenchen.de/geoserver/gsm/wms?REQUEST=GetCapabilities&SERVICE=WMS&VERSION=1.1.0
        if(((int)style / 40000) == 1) { // 40.001 - 50.000
          if(!Impl.Instance.IsUacAllowed("Maps.geoportalmünchen")) {
            return null;
          }

          // Extra request parameters keyed by layer ID. GetWmsBasemap adds them to the matching
          // WmsLayer only.
          var customLayerParameters = new Dictionary<string, List<KeyValuePair<string, string>>>();
          switch(style) {
            case MapStyle.GeoPortalMünchen: layerIds.Add("g_stadtkarte_gesamt"); break;
            case MapStyle.GeoPortalMünchenLuftbild: layerIds.Add("g_luftbild"); layerIds.Add("stadtkarte_f_rbe1_stadtkarte_beschr"); break;
            default: break;
          }
          if(IsGeoPortalHousenumberDirectoryChecked) {
            layerIds.Add("stadtkarte_vagrund_hausnr_punkt_akt");
            layerIds.Add("osm_housenumber_wo_muc");
            // Both housenumber layers get the same format_options parameter. It is sent with every
            // request for those layers.
            customLayerParameters.Add("stadtkarte_vagrund_hausnr_punkt_akt", new List<KeyValuePair<string, string>>(1) { new KeyValuePair<string, string>("format_options", "dpi:180") });
            customLayerParameters.Add("osm_housenumber_wo_muc", new List<KeyValuePair<string, string>>(1) { new KeyValuePair<string, string>("format_options", "dpi:180") });
          }
          if(IsGeoPortalToiletDirectoryChecked) {
            layerIds.Add("wc_finder");
          }

          try {
            var basemap = GetWmsBasemap(style, "https://geoportal.muenchen.de/geoserver/gsm/wms?", layerIds, customLayerParameters);
            if(IsGeoPortalConstructionDirectoryChecked) {
              // Add construction directory from other WMS (that doesn't allow to add both map and construction directory in one request)
              var constructionBasemap = GetWmsBasemap(style, "https://geoportal.muenchen.de/geoserver/mor_wfs/baustellen_opendata/ows?", new[] { "baustellen_opendata" });
              // Only the first base layer of the helper basemap is taken over, cloned through
              // CloneWithNativeLayer, and placed above the layers already in the main basemap.
              basemap.BaseLayers.Add(constructionBasemap.BaseLayers[0].CloneWithNativeLayer());
            }

            return basemap;
          } catch {
            return null;
          }
        }

        // Reached only by a value that is not a built-in style and not in any handled range.
        throw new ArgumentOutOfRangeException(nameof(style), "Unrecognized map style.");
      }
    }
    /// <summary>
    /// Blocks until the WMS capabilities are loaded. It then walks the whole nested layer tree
    /// depth-first with a stack and records each layer whose name was requested. It builds one
    /// WmsLayer per requested ID, applies that ID's custom parameters, and adds the layers to a new
    /// basemap named after the style.
    /// </summary>
    private Esri.ArcGISRuntime.Mapping.Basemap GetWmsBasemap(MapStyle style, string capabilities, IReadOnlyCollection<string> layerIds, Dictionary<string, List<KeyValuePair<string, string>>> customParametersPerLayer = null) {
      var basemap = new Basemap() { Name = style.ToString(), };

      var wmsService = new WmsService(new Uri(capabilities));
      wmsService.LoadAsync().Wait();

      var layers = new Dictionary<string, WmsLayerInfo>();
      foreach(var layerId in layerIds) {
        // Every requested ID gets an entry up front, so each one yields a layer even if its name
        // never appears in the capabilities. In that case the entry stays null. A duplicate ID
        // makes Add throw, and the callers turn that into a dropped style.
        layers.Add(layerId, null);
      }
      var todoLayers = new Stack<WmsLayerInfo>(wmsService.ServiceInfo.LayerInfos);
      while(todoLayers.Count > 0) {
        var currentLayer = todoLayers.Pop();
        // Matching is by WMS layer name. If the same name appears at several depths of the tree,
        // the layer popped last overwrites the earlier match.
        if(layerIds.Contains(currentLayer.Name)) {
          layers[currentLayer.Name] = currentLayer;
        }
        // Children are pushed after their parent is checked, so nested layers are searched as well
        // as top-level ones.
        foreach(var childLayer in currentLayer.LayerInfos) {
          todoLayers.Push(childLayer);
        }
      }

      foreach(var layerId in layers.Keys) {
        var wmsLayer = new WmsLayer(new List<WmsLayerInfo>() { layers[layerId], });
        if(customParametersPerLayer != null && customParametersPerLayer.TryGetValue(layerId, out var parameters)) {
          foreach(var customParameter in parameters) {
            wmsLayer.CustomParameters.Add(customParameter);
          }
        }
        basemap.BaseLayers.Add(wmsLayer);
      }

      return basemap;
    }
    /// <summary>
    /// Blocks until the WMTS capabilities are loaded, then adds one WmtsLayer per ID, in the given
    /// order. WMTS layers are matched by Id, while GetWmsBasemap matches WMS layers by Name.
    /// </summary>
    private Esri.ArcGISRuntime.Mapping.Basemap GetWmtsBasemap(MapStyle style, string capabilities, IEnumerable<string> layerIds) {
      var basemap = new Basemap() { Name = style.ToString() };

      var wmtsService = new WmtsService(new Uri(capabilities));
      wmtsService.LoadAsync().Wait();


      var wmtsServiceInfo = wmtsService.ServiceInfo;
      foreach(var id in layerIds) {
        var wmtsLayer = new WmtsLayer(wmtsServiceInfo.LayerInfos.FirstOrDefault(x => x.Id == id));
        basemap.BaseLayers.Add(wmtsLayer);
      }

      return basemap;
    }


    /// <summary>
    /// Handle Click Event on tool "Home Position speichern"
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
    private void buttonSetHomeLocation_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // The center's Y is stored as latitude and its X as longitude. The zoom is computed only
        // for the confirmation message and is not stored.
        var center = MapView.GetCenter();
        var scale = MapView.GetScale();
        var zoom = MapView.GetScaleAsGoogleMapsZoom();
        PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude = center.Y;
        PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude = center.X;
        PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale = scale;
        // Persists the changed configuration. The new values are also the start viewpoint for the
        // next Initialize call.
        Impl.Instance.SaveRemoteSettings();

        MessageBox.Show(string.Format("Die Startposition wurde auf {0};{1} und der Startzoom auf {2} (Maßstab = {3}) festgelegt", PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude.ToInvariantString(5), PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude.ToInvariantString(5), zoom, PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale), "Einstellungen gespeichert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Speichern der Einstellungen", exception);
      }
    }


    /// <summary>
    /// Handle Click Event on tool "Goto Home Position"
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
    private void buttonGotoHomeLocation_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // Jumps only when latitude, longitude and scale are all non-zero. A stored position with a
        // latitude of exactly 0.0 is therefore treated as unset.
        if(PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude != 0.0 && PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude != 0.0 && PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale != 0) {
          MapView.SetViewpoint(new Viewpoint(new zalnetec.awm.ArcGis.Objects.MapPoint(PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude, PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude), PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale));
        }
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Laden der Standardkartenansicht", exception);
      }
    }


    /// <summary>
    /// Handle Click Event on tool "Adresse ermitteln"
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
    private void buttonResolveAddress_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        // The click radius from the search configuration is passed to the tool, and this control
        // becomes its owner.
        ActivateMapTool(new QueryAddressToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius), this);
      } catch(Exception exception) {
        ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Adresse ermitteln'", exception);
      }
    }

    /// <summary>
    /// Gets the current ArcGIS map tool.
    /// </summary>
    /// <value>The current ArcGIS map tool.</value>
    public AbstractMapToolArcGis CurrentMapToolArcGis {
      get { return currentMapToolArcGis; }
    }

    /// <summary>
    /// Activates the map tool.
    /// </summary>
    /// <param name="arcGisTool">The ArcGIS tool.</param>
    /// <param name="owner">The owner.</param>
    public void ActivateMapTool(AbstractMapToolArcGis arcGisTool, Object owner) {
      // Any running tool is deactivated first, directly on the calling thread (suppressNewThread
      // is true), so two tools are never wired at once.
      if(currentMapToolArcGis != null) {
        DeactivateMapTool(currentMapToolArcGis, true);
      }

      currentMapToolArcGis = arcGisTool;

      // Initialize and show StatusBar
      statusbar.ClearIcon();
      statusbar.DisplayMessage(string.Empty);

      // Passing null only deactivates the previous tool and clears the status bar.
      if(currentMapToolArcGis != null) {
        // Change cursor
        MapView.Cursor = Cursors.Cross;

        // execute startupHint and show in statusbar
        statusbar.DisplayInfoIcon();
        statusbar.DisplayMessage(currentMapToolArcGis.StartupHint);
        txtCurrentMapTool.Content = "Aktives Werkzeug: " + currentMapToolArcGis.Name;

        // activate mapTool
        currentMapToolArcGis.Activate();

        // register error and finished handling
        currentMapToolArcGis.Message += HandleMapToolMessage;
        // The handlers are attached after Activate, so events raised inside Activate do not reach
        // the status bar.
        currentMapToolArcGis.Error += HandleMapToolError;
        currentMapToolArcGis.Finished += HandleMapToolFinished;
        // A null owner keeps whatever owner the tool already had.
        if(owner != null) {
          currentMapToolArcGis.Owner = owner;
        }
      }
    }

    /// <summary>
    /// SyraLor map tools need the SyraLor map control, which this ArcGIS map no longer hosts
    /// (see UpdateMap): the tool only gets its owner and its hint is shown.
    /// </summary>
    [Obsolete]
    public void ActivateMapTool(zalnetec.awm.Maps.Tools.MapTool tool, Object owner = null, Cursor cursor = null) {
      // These tools are not activated and not stored in currentMapToolArcGis. They only get their
      // owner, and their hint is shown in the status bar.
      if(tool == null)
        return;
      if(owner != null)
        tool.Owner = owner;
      statusbar.DisplayInfoIcon();
      statusbar.DisplayMessage(tool.StartupHint);
    }

    /// <summary>
    /// SyraLor renderers draw on the SyraLor map control, which this ArcGIS map no longer hosts
    /// (see UpdateMap).
    /// </summary>
    [Obsolete]
    public void AddRenderer(Zennetia.SyraLor.IMapRenderer renderer) { }

    /// <summary>
    /// Does nothing, like AddRenderer.
    /// </summary>
    [Obsolete]
    public void RemoveRenderer(Object renderer) { }

    #region deactivation

    /// <summary>
    /// Deactivates the map tool.
    /// </summary>
    /// <param name="arcGisTool">The arc Gis Tool.</param>
    public void DeactivateMapTool(AbstractMapToolArcGis arcGisTool) {
      // Called with a tool typed as AbstractMapToolArcGis, this overload wins over
      // DeactivateMapTool(Object). A tool passed as a plain object reference would instead be
      // treated as an owner.
      DeactivateMapTool(arcGisTool, false);
    }

    /// <summary>
    /// Deactivates the MapTool for a givenOwner
    /// </summary>
    /// <param name="owner"></param>
    public void DeactivateMapTool(Object owner) {
      // The active tool is deactivated only when its Owner is the same reference as the given
      // owner. Highlights drawn for that owner are cleared in any case, even when no tool matched.
      if(owner != null) {
        if(currentMapToolArcGis != null && currentMapToolArcGis.Owner != null) {
          if(currentMapToolArcGis.Owner == owner)
            DeactivateMapTool(currentMapToolArcGis, false);
        }
      }
      Impl.Instance.RenderingService.ClearHighlightedLines(owner);
      Impl.Instance.RenderingService.ClearHighlightedPoints(owner);
    }

    /// <summary>
    /// Deactivates the map tool.
    /// </summary>
    /// <param name="arcGisTool">The arc Gis Tool.</param>
    /// <param name="suppressNewThread">if set to <c>true</c> [suppress new thread].</param>
    private void DeactivateMapTool(AbstractMapToolArcGis arcGisTool, Boolean suppressNewThread) {
      // By default the work is marshalled to the UI thread, and the status bar is cleared there.
      // With suppressNewThread set, only DoDeactivate runs, on the current thread, and the status
      // bar is left for the caller (ActivateMapTool) to reset.
      if(!suppressNewThread) {
        Dispatcher.Invoke(() => {
          statusbar.ClearIcon();
          statusbar.DisplayMessage(string.Empty);
          DoDeactivate(arcGisTool);
        });
      } else {
        DoDeactivate(arcGisTool);
      }
    }

    /// <summary>
    /// Does the deactivate.
    /// </summary>
    /// <param name="toolArcGis">The Arc Gis tool.</param>
    private void DoDeactivate(AbstractMapToolArcGis toolArcGis) {
      // reset current mapTool
      txtCurrentMapTool.Content = string.Empty;

      // reset mouse cursor
      MapView.Cursor = Cursors.Arrow;
      // Unsubscribing before Deactivate means that any Finished or Error event the tool raises
      // while deactivating is no longer handled here. For a null tool, only the label and cursor
      // are reset.
      if(toolArcGis != null) {
        toolArcGis.Message -= HandleMapToolMessage;
        toolArcGis.Finished -= HandleMapToolFinished;
        toolArcGis.Error -= HandleMapToolError;

        // deactivate mapTool
        toolArcGis.Deactivate();
        // Cleared only for a non-null tool. Passing null leaves the field unchanged.
        currentMapToolArcGis = null;
      }
    }
    #endregion

    #region error and finished handling

    /// <summary>
    /// Handles the map tool message.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="message">The message.</param>
    void HandleMapToolMessage(object sender, string message) {
      // Shows a tool's progress message with the info icon. It replaces the startup hint.
      statusbar.DisplayInfoIcon();
      statusbar.DisplayMessage(message);
    }

    /// <summary>
    /// Handles the map tool error.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="data">The data.</param>
    void HandleMapToolError(object sender, Exception data) {
      // Shows only the exception message to the user. The full exception goes to the log.
      statusbar.DisplayErrorIcon();
      statusbar.DisplayMessage(data.Message);
      this.GetLogger().Error(data);
    }

    /// <summary>
    /// Handles Event if tool is finished.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="o">The object.</param>
    void HandleMapToolFinished(object sender, object o) {
      // The sender must be the tool itself; any other sender is ignored. Deactivation runs through
      // the Dispatcher, so a tool may raise Finished from a worker thread.
      var mapTool = sender as AbstractMapToolArcGis;
      if(mapTool != null) {
        DeactivateMapTool(mapTool);
      }
    }
    #endregion

    /// <summary>
    /// Checks whether a position lies in a centered box covering the given percentage of the view.
    /// With a width of 1000 and percentage 80, deltaX = (1000 - 800) / 2 = 100, so X must be
    /// strictly between 100 and 900. The same rule applies to Y. A percentage of 100 gives a delta
    /// of 0, which accepts every point inside the view.
    /// </summary>
    public bool IsInView(Zennetia.SyraLor.LatLon position, int percentage) {
      var screenPos = MapView.LocationToScreen(new PointObject(position).Location);

      int deltaX = (int)((MapView.ActualWidth - (MapView.ActualWidth * (percentage / 100.0))) / 2);
      int deltaY = (int)((MapView.ActualHeight - (MapView.ActualHeight * (percentage / 100.0))) / 2);

      return screenPos.X > deltaX && screenPos.X < MapView.ActualWidth - deltaX && screenPos.Y > deltaY && screenPos.Y < MapView.ActualHeight - deltaY;
    }

    public void JumpToPlace(Zennetia.SyraLor.LatLon latLon) {
      // Waits synchronously for the viewpoint change to finish before returning.
      MapView.SetViewpointCenterAsync(new PointObject(latLon).Location).GetAwaiter().GetResult();
    }

    /// <summary>
    /// A string recognized by IsLatLon is parsed directly; any other string is geocoded. Null or
    /// empty input returns LL.Empty without a request. The view is re-centered only for a valid
    /// position, and the position is returned either way so the caller can check it.
    /// </summary>
    public LL JumpToLocation(string destination) {
      LL position = LL.Empty;
      if(!string.IsNullOrEmpty(destination)) {
        if(destination.IsLatLon()) {
          position = destination.ToLL();
        } else {
          position = new ZalnetecGeoCodingService(100).GeoCode(destination).ToLL();
        }
      }

      if(position.IsReallyValid()) {
        // Called from the search worker thread, so the view change is marshalled to the UI thread.
        Dispatcher.Invoke(() => MapView.SetViewpointCenterAsync(new PointObject(position.ToLatLon()).Location));
      }

      return position;
    }

    public void BestViewForBounds(Zennetia.SyraLor.BoundingBox bounds) {
      if(bounds != null && bounds.IsValid) {
        // Applies a default padding of 50.
        BestViewForBounds(bounds, 50);
      }
    }

    public void BestViewForBounds(Zennetia.SyraLor.BoundingBox bounds, Int32 padding) {
      Dispatcher.Invoke(() => {
        if(bounds != null && bounds.IsValid) {
          // The bounding box corners are given as latitude/longitude, while MapPoint takes x =
          // longitude and y = latitude, so the arguments are swapped.
          var envelope = new Envelope(new MapPoint(bounds.P1.Lon, bounds.P1.Lat), new MapPoint(bounds.P2.Lon, bounds.P2.Lat));
          MapView.SetViewpointGeometryAsync(envelope, padding);
        }
      });
    }

    public void RotateMap(double heading) {
      MapView.SetViewpointRotationAsync(heading);
    }

    public System.Drawing.Point Convert(Zennetia.SyraLor.LatLon position) {
      var mapPoint = new PointObject(position).Location;
      var screenPoint = MapView.LocationToScreen(mapPoint);
      // Screen coordinates are truncated toward zero, for example 10.7 becomes 10.
      return new System.Drawing.Point((int)screenPoint.X, (int)screenPoint.Y);
    }

    private void buttonMeasureDistanceTool_MouseUp(object sender, MouseButtonEventArgs e) {
      // The tool is owned by this control, so DeactivateMapTool(this) would end it.
      var tool = new MeasureDistanceToolArcGis(Impl.Instance.RenderingService);
      ActivateMapTool(tool, this);
    }

    #region Snapshots

    /// <summary>
    /// Reverse-geocodes the view center for the preview. If that fails, the error is logged and an
    /// empty AddressInformation is used instead. The timestamp is drawn onto the bitmap before
    /// either path. Printing returns right after printing, without the address, user or version
    /// details; saving opens a preview window that reports the result in the status bar when it
    /// finishes.
    /// </summary>
    private void TakeSnapshot(Bitmap bitmap, bool printSnapshot) {
      var center = new PointObject(new MapPoint(MapView.GetCenter())).Position;
      AddressInformation address = new AddressInformation();
      try {
        address = new ZalnetecGeoCodingService(100).ReverseGeoCode(center);
      } catch(Exception ex) {
        this.GetLogger().Error(ex);
      }

      var assemblyName = Assembly.GetExecutingAssembly().GetName();
      var programVersion = $"{assemblyName.Name} {assemblyName.Version}";
      // Shown in the preview as "username on server".
      var userMail = Impl.Instance.Account.Username + " on " + Impl.Instance.DatabaseAccess.Server;

      var screenShotFactory = new ScreenshotFactory();
      screenShotFactory.DrawTimestamp(bitmap);

      if(printSnapshot) {
        screenShotFactory.Print(bitmap);
        return;
      }

      var previewXui = new ScreenshotPreviewXUI(bitmap, center, address, userMail, programVersion);
      previewXui.Finished += (toolSender, isPrinted) => {
        statusbar.DisplayInfoIcon();
        statusbar.DisplayMessage("Screenshot wurde erfolgreich " + (isPrinted ? "gedruckt" : "gespeichert"));
      };
      previewXui.Show();
    }
    #endregion

    private void txtCurrentMapTool_MouseDown(object sender, MouseButtonEventArgs e) {
      try {
        if(currentMapToolArcGis != null) {
          if(string.IsNullOrEmpty(currentMapToolArcGis.HelpPage)) {
            throw new Zalnetec.Library.UserErrorException("Zu diesem Werkzeug ist keine Hilfe verfügbar!");
          } else {
            HelpService.ShowHelpPage(currentMapToolArcGis.HelpPage);
          }
        }
      } catch(Exception ex) {
        ExceptionXUI.Show("Fehler beim Laden des Hilfesystems", ex);
      }
    }

    #region Suchfeld
    /// <summary>
    /// Clears the previous pin, appends the configured postfix once, and then geocodes on a worker
    /// thread so the UI stays responsive. A found location gets a pin labeled with the search term.
    /// </summary>
    private void searchBox_SearchStart() {
      string searchTerm;
      try {
        Impl.Instance.RenderingService.RemovePinInformation();
        searchTerm = searchBox.Text;
        if(string.IsNullOrEmpty(searchTerm)) {
          return;
        }
        // The EndsWith check keeps the postfix from being appended twice. With postfix "Town",
        // "Main St 1" becomes "Main St 1 Town", and pressing Enter again leaves it unchanged.
        if(!string.IsNullOrEmpty(PrisatraLibraryConfiguration.Instance.Search.MapSearchPostfix) && !searchTerm.EndsWith(PrisatraLibraryConfiguration.Instance.Search.MapSearchPostfix)) {
          // Add the MapSearchPostfix to the search term (if set) and if the search term
          // doesn't end with it already (due to manual input) if so - otherwise the searchTerm
          // would be extended every time a user presses enter (albeit the current geocoder
          // doesn't allow double postfixes, but that shouldn't be an excuse here for
          // messing it up)
          searchTerm = $"{searchTerm} {PrisatraLibraryConfiguration.Instance.Search.MapSearchPostfix}";
          // Writing the extended term back to the box is what makes the EndsWith check hold on the
          // next search.
          searchBox.Text = searchTerm;
        }

        // Dont suspend the ui
        new System.Threading.Thread(new ThreadStart(() => {
          try {
            var location = JumpToLocation(searchTerm);
            if(location.IsReallyValid()) {
              Impl.Instance.RenderingService.AddPinInformation(new MapPoint(location.Lon, location.Lat), searchTerm);
            } else if (lastSearchTerm != searchTerm) {
              MessageBox.Show("Die angegebene Position oder Adresse konnte nicht gefunden werden!", "Nicht gefunden", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
          } catch(TimeoutException) {
            MessageBox.Show("Ihre Suchanfrage konnte nicht verarbeitet werden. Möglicherweise ist das Netzwerk überlastet");
          } catch (GeocodingQueryLimitExceededException) {
            System.Windows.MessageBox.Show("Die Suchfunktion ist derzeit überlastet - bitte versuchen Sie es später noch einmal...");
          } catch(Exception ex) {
            ExceptionXUI.Show("Fehler beim Verarbeiten der Suchanfrage", ex);
          }
          // Updated after every attempt, including ones that ended in an exception. The field is
          // shared between worker threads without locking.
          lastSearchTerm = searchTerm;
        })).Start();
      } catch(Exception ex) {
        ExceptionXUI.Show("Fehler beim Bearbeiten der Suchanfrage", ex);
      }
    }
    #endregion

    #region Google Maps
    /// <summary>
    /// Builds a web map URL from the view center (latitude, then longitude, both invariant) and a
    /// zoom level derived from the scale, followed by "z". Process.Start hands it to the system to
    /// open.
    /// </summary>
    private void buttonGoogleMaps_MouseUp(object sender, MouseButtonEventArgs e) {
      try {
        var center = MapView.GetCenter();
        var latitude = center.Y;
        var longitude = center.X;
        var zoom = MapView.GetScaleAsGoogleMapsZoom();
        Process.Start(string.Format(@"https://www.google.at/maps/@{0},{1},{2}z", latitude.ToInvariantString(), longitude.ToInvariantString(), zoom));
      } catch(Exception ex) {
        ExceptionXUI.Show("Fehler beim Öffnen von Google Maps", ex);
      }
    }

    /// <summary>
    /// Each overlay toggle flips its flag and mirrors the new state on the menu item. It then
    /// rebuilds every basemap and reapplies the last style. The rebuild reloads all WMS and WMTS
    /// capabilities on the UI thread.
    /// </summary>
    private void menuItemSwisstopoAddressesDirectory_OnClick(object sender, RoutedEventArgs e) {
      IsSwisstopoAddressesDirectoryChecked = !IsSwisstopoAddressesDirectoryChecked;
      ((MenuItem)sender).IsChecked = IsSwisstopoAddressesDirectoryChecked;
      // Rebuilding is needed because the overlay layers are read only while a basemap is being
      // constructed.
      InitializeAvailableBasemaps();
      SelectMapStyle(LastSelectedMapStyle);
    }
    private void menuItemSwisstopoStreetDirectory_OnClick(object sender, RoutedEventArgs e) {
      IsSwisstopoStreetDirectoryChecked = !IsSwisstopoStreetDirectoryChecked;
      ((MenuItem)sender).IsChecked = IsSwisstopoStreetDirectoryChecked;
      InitializeAvailableBasemaps();
      SelectMapStyle(LastSelectedMapStyle);
    }

    private void menuItemGeoPortalHousenumberDirectory_OnClick(object sender, RoutedEventArgs e) {
      IsGeoPortalHousenumberDirectoryChecked = !IsGeoPortalHousenumberDirectoryChecked;
      ((MenuItem)sender).IsChecked = IsGeoPortalHousenumberDirectoryChecked;
      InitializeAvailableBasemaps();
      SelectMapStyle(LastSelectedMapStyle);
    }
    private void menuItemGeoPortalToiletDirectory_OnClick(object sender, RoutedEventArgs e) {
      IsGeoPortalToiletDirectoryChecked = !IsGeoPortalToiletDirectoryChecked;
      ((MenuItem)sender).IsChecked = IsGeoPortalToiletDirectoryChecked;
      InitializeAvailableBasemaps();
      SelectMapStyle(LastSelectedMapStyle);
    }
    private void menuItemGeoPortalConstructionDirectory_OnClick(object sender, RoutedEventArgs e) {
      IsGeoPortalConstructionDirectoryChecked = !IsGeoPortalConstructionDirectoryChecked;
      ((MenuItem)sender).IsChecked = IsGeoPortalConstructionDirectoryChecked;
      InitializeAvailableBasemaps();
      SelectMapStyle(LastSelectedMapStyle);
    }
    #endregion

    /// <summary>
    /// Clears the graphics drawn by the rendering service. The basemap and the active tool are left
    /// unchanged.
    /// </summary>
    private void buttonRefreshMap_MouseUp(object sender, MouseButtonEventArgs e) {
      Impl.Instance.RenderingService.Clear();
    }
  }
}
