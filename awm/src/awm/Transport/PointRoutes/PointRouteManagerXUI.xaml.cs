/*
 * A WPF control for managing point routes, which are ordered lists of route points. It lists
 * routes from the shared resource layer and edits the points of one route in a grid, map tools and
 * hotkeys. It also handles the release workflow, single and batch exports, a stepwise map-matching
 * correction and a timed playback of the points. Selecting a route runs the SelectedRoute setter,
 * which binds the point grid, subscribes to that route's change event and restores the point last
 * selected on it. Selecting a point then updates the map highlight and can move the map to it.
 * Initialize must be called after construction, because it supplies the map host, fetches the
 * context menus and subscribes to the layer events that keep both lists current.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Analysis.Statistics;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.ArcGis.MapTools.Transport;
using zalnetec.awm.ArcGis.MapTools.Transport.PointRoutes;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools.Transport;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.PointRoutes.Serialization;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using Esri.ArcGISRuntime.UI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace zalnetec.awm.Transport.PointRoutes
{
	public partial class PointRouteManagerXUI : UserControl, IHotKeyHandler, INotifyPropertyChanged
	{
		/// <summary>
		/// Supplied by Initialize and null until then; every handler that zooms, jumps or activates
		/// a map tool goes through it.
		/// </summary>
		private IMapHost mapHost;
		/// <summary>
		/// Both context menus are taken from the control's resources in Initialize, so they stay
		/// null until it has run, and right-click handling depends on that.
		/// </summary>
		private ContextMenu contextMenuPointRoute;
		private ContextMenu contextMenuEditState;
		/// <summary>
		/// Holds the last selected point for each route, so switching to another route and back
		/// restores the grid selection; StoreSelection writes it and the SelectedRoute setter reads
		/// it through GetSelection.
		/// </summary>
		private readonly Dictionary<PointRoute, PointRoutePoint> selectionCache = new Dictionary<PointRoute, PointRoutePoint>();
		/// <summary>
		/// Backing fields of the two toolbar properties; the constructor sets both properties to
		/// false, which collapses their grid rows.
		/// </summary>
		private bool showToolbarRouteCorrection = false;
		private bool showToolbarRoutePlayer = true;

		#region Render settings
		/// <summary>
		/// Backing fields of the render options that the render menu binds to; they reach the
		/// rendering service only when buttonRenderOptions_Click copies them over.
		/// </summary>
		private bool renderTail = false;
		private bool renderLinks = false;
		private bool renderTurns = false;
		private bool renderCollectionPointNumbers = false;
		private bool renderDriverNotifications = true;
		private bool highlightVisitedPath = false;
		#endregion

		#region RoutePlayer
		/// <summary>
		/// State shared between the UI thread and the player thread: stopRoutePlayer is the loop's
		/// exit flag, runningRouteInPlayer is the route being played, and the pause length is read
		/// before each step.
		/// </summary>
		private bool stopRoutePlayer = true;
		private PointRoute runningRouteInPlayer;
		private Thread runningRoutePlayerThread;
		private double routePlayerPauseLengthInSeconds = 1;
		#endregion

		/// <summary>
		/// Backing field of SelectedRoute; some handlers read this field and others read
		/// listRoutes.SelectedItem, which agree because listRoutes_SelectionChanged feeds the
		/// setter.
		/// </summary>
		private PointRoute selectedRoute;
		/// <summary>
		/// Points held by cut or copy: cut stores the route's own point objects, copy stores new
		/// copies, and a paste inserts them and then empties the list.
		/// </summary>
		private List<PointRoutePoint> clipboard = new List<PointRoutePoint>();
		/// <summary>
		/// Correction job for the selected route, created on demand by menuItemResumeMatching_Click
		/// and cleared on each route change and on abort, so every correction handler checks it for
		/// null first.
		/// </summary>
		private MapMatchingStepwiseController mapMatchingController;

		public PointRouteManagerXUI()
		{
			this.InitializeComponent();

			// The follow-on-map toggle starts from the configured default.
			buttonFollowOnMap.IsChecked = PrisatraLibraryConfiguration.Instance.Maps.DefaultFollowOnMap;

			// Only these eleven types are offered in the type combo box; VORWÄRTS, which the V
			// hotkey can set, is not among them.
			List<string> pointTypes = new List<string>();
			pointTypes.Add(PointBaseType.BEIDSEITIG.GetDescription());
			pointTypes.Add(PointBaseType.RECHTSSEITIG.GetDescription());
			pointTypes.Add(PointBaseType.LINKSABBIEGEN.GetDescription());
			pointTypes.Add(PointBaseType.RECHTSABBIEGEN.GetDescription());
			pointTypes.Add(PointBaseType.RÜCKWÄRTS.GetDescription());
			pointTypes.Add(PointBaseType.WEGPUNKT.GetDescription());
			pointTypes.Add(PointBaseType.WENDEN.GetDescription());
			pointTypes.Add(PointBaseType.RECHTSSEITIG_BEGINN.GetDescription());
			pointTypes.Add(PointBaseType.BEIDSEITIG_BEGINN.GetDescription());
			pointTypes.Add(PointBaseType.SAMMLUNG_ENDE.GetDescription());
			pointTypes.Add(PointBaseType.KOMMENTAR.GetDescription());

			this.cmbPointType.ItemsSource = pointTypes;

			// The point toolbar stays disabled until a route is selected; the SelectedRoute setter
			// switches it on and off.
			this.toolbarPoints.IsEnabled = false;
			// The render options menu binds to the Render properties of this control, so its
			// DataContext is the control itself.
			this.buttonRenderOptions.ContextMenu.DataContext = this;
			var menu = this.Resources["contextMenuIsReleased"];


			// Going through the properties rather than the fields also sets grid rows 3 and 4 of
			// the layout to zero height.
			ShowToolbarRouteCorrection = false;
			ShowToolbarRoutePlayer = false;

			RenderTurns = true;

			// RenderLinks and HighlightVisitedPath start from the configuration, while RenderTurns
			// always starts switched on.
			RenderLinks = PrisatraLibraryConfiguration.Instance.PointRoutes.RenderLinks;

			HighlightVisitedPath = PrisatraLibraryConfiguration.Instance.PointRoutes.DefaultHighlightVisitedPath;

			// Any change in the point-route configuration redraws the highlight, so a new
			// visited-path color or thickness shows at once.
			PrisatraLibraryConfiguration.Instance.PointRoutes.PropertyChanged += delegate
			{
				UpdateHighlight();
			};
		}

		#region Properties
		/// <summary>
		/// Shows or hides the correction toolbar by giving grid row 3 a height of 40 pixels or 0;
		/// this property raises no change notification.
		/// </summary>
		public bool ShowToolbarRouteCorrection
		{
			get { return showToolbarRouteCorrection; }
			set
			{
				showToolbarRouteCorrection = value;

				if (showToolbarRouteCorrection)
					this.layout.RowDefinitions[3].Height = new GridLength(40, GridUnitType.Pixel);
				else
					this.layout.RowDefinitions[3].Height = new GridLength(0);
			}
		}

		/// <summary>
		/// Same as the correction toolbar, but for the player toolbar in grid row 4.
		/// </summary>
		public bool ShowToolbarRoutePlayer
		{
			get { return showToolbarRoutePlayer; }
			set
			{
				showToolbarRoutePlayer = value;

				if (showToolbarRoutePlayer)
					this.layout.RowDefinitions[4].Height = new GridLength(40, GridUnitType.Pixel);
				else
					this.layout.RowDefinitions[4].Height = new GridLength(0);
			}
		}

		/// <summary>
		/// Raises PropertyChanged for the bound menu item only; the map is redrawn with the new
		/// value after buttonRenderOptions_Click.
		/// </summary>
		public bool RenderTail
		{
			get { return renderTail; }
			set
			{
				renderTail = value;
				OnPropertyChanged("RenderTail");
			}
		}

		public bool RenderLinks
		{
			get { return renderLinks; }
			set
			{
				renderLinks = value;
				OnPropertyChanged("RenderLinks");
			}
		}

		public bool RenderTurns
		{
			get { return renderTurns; }
			set
			{
				renderTurns = value;
				OnPropertyChanged("RenderTurns");
			}
		}

		public bool RenderCollectionPointNumbers
		{
			get { return renderCollectionPointNumbers; }
			set
			{
				renderCollectionPointNumbers = value;
				OnPropertyChanged("RenderCollectionPointNumbers");
			}
		}

		public bool RenderDriverNotifications
		{
			get { return renderDriverNotifications; }
			set
			{
				renderDriverNotifications = value;
				OnPropertyChanged("RenderCollectionPointNumbers");
			}
		}

		public bool HighlightVisitedPath
		{
			get { return highlightVisitedPath; }
			set
			{
				highlightVisitedPath = value;
				OnPropertyChanged("HighlightVisitedPath");
			}
		}

		#endregion

		/// <summary>
		/// Records prp as the remembered point of route, adding an entry the first time a route is
		/// seen; a null prp is stored too and later restores an empty selection.
		/// </summary>
		private void StoreSelection(PointRoute route, PointRoutePoint prp)
		{
			if (route != null && !selectionCache.ContainsKey(route))
				selectionCache.Add(route, null);
			selectionCache[route] = prp;
		}

		/// <summary>
		/// Returns the remembered point, or null for a null route or for a route never stored.
		/// </summary>
		private PointRoutePoint GetSelection(PointRoute route)
		{
			if (route != null && selectionCache.ContainsKey(route))
				return selectionCache[route];
			return null;
		}

		/// <summary>
		/// Call this once, before the control is used. It stores the map host, fetches both context
		/// menus and hides items the user may not use. Editing, saving and markers need
		/// PointRoutes.Change; deleting needs Delete, exporting needs Export, the correction
		/// toolbar needs MapMatching, and drawing and merging need Create. It then subscribes to
		/// the route and tour layers and fills both lists.
		/// </summary>
		public void Initialize(IMapHost mapHost)
		{
			this.mapHost = mapHost;

			contextMenuEditState = this.Resources["contextMenuEditState"] as ContextMenu;
			contextMenuPointRoute = this.Resources["ItemContextMenu"] as ContextMenu;

			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuPointRoute, "menuItemReplaceWaypointTypes") as MenuItem, Impl.Instance.IsUacAllowed("PointRoutes.Change"));
			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuPointRoute, "menuItemSave") as MenuItem, Impl.Instance.IsUacAllowed("PointRoutes.Change"));
			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuPointRoute, "menuItemDelete") as MenuItem, Impl.Instance.IsUacAllowed("PointRoutes.Delete"));
			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuPointRoute, "menuItemExport") as MenuItem, Impl.Instance.IsUacAllowed("PointRoutes.Export"));
			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuPointRoute, "menuItemMarkers") as MenuItem, Impl.Instance.IsUacAllowed("PointRoutes.Change"));

			UacVisualHelper.SetVisibility(buttonSaveAll, Impl.Instance.IsUacAllowed("PointRoutes.Change"));
			UacVisualHelper.SetVisibility(toolbarRouteCorrection, Impl.Instance.IsUacAllowed("PointRoutes.MapMatching"));
			UacVisualHelper.SetVisibility(buttonEditFunctions, Impl.Instance.IsUacAllowed("PointRoutes.Change"));
			UacVisualHelper.SetVisibility(buttonDeleteSelection, Impl.Instance.IsUacAllowed("PointRoutes.Change"));
			UacVisualHelper.SetVisibility(buttonSpecialPointFunctions, Impl.Instance.IsUacAllowed("PointRoutes.Change"));

			UacVisualHelper.SetVisibility(buttonDraw, Impl.Instance.IsUacAllowed("PointRoutes.Create"));
			UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(buttonSpecialFunctions.ContextMenu, "menuItemMerge") as MenuItem, Impl.Instance.IsUacAllowed("PointRoutes.Create"));

			// Route layer changes refresh the route list; added, removed or changed tours refresh
			// the tour combo box.
			Impl.Instance.Resources.GetILayer<PointRoute>().ItemsChanged += PointRouteLayer_ItemsChanged;
			Impl.Instance.Resources.GetILayer<Tour>().ItemPropertyChanged += TourLayer_ItemPropertyChanged;

			Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged += this.TourLayer_ItemsChanged;

			this.UpdateTourList();
			this.UpdateRouteList();
		}

		/// <summary>
		/// Any property change on any tour rebuilds the tour list, since archiving or deleting a
		/// tour removes it from the filter in UpdateTourList.
		/// </summary>
		private void TourLayer_ItemPropertyChanged(LayerObject o, string propertyName)
		{
			this.UpdateTourList();
		}

		/// <summary>
		/// After the tour list is rebuilt, each route whose tour is no longer among the non-deleted
		/// tours gets its Tour set to null; this runs on the UI thread through Dispatcher.Invoke.
		/// </summary>
		private void TourLayer_ItemsChanged(ILayer sender)
		{
			this.UpdateTourList();

			this.Dispatcher.Invoke(delegate
			{
				var tours = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsDeleted);

				foreach (var route in Impl.Instance.Resources.GetAll<PointRoute>())
				{
					if (!tours.Contains(route.Tour))
						route.Tour = null;
				}
			});
		}

		/// <summary>
		/// A failing refresh is shown in an error dialog instead of propagating into the layer that
		/// raised the event.
		/// </summary>
		private void PointRouteLayer_ItemsChanged(ILayer layer)
		{
			try
			{
				UpdateRouteList();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktualisieren der Routenliste", ex);
			}
		}

		/// <summary>
		/// Replaces the list source with all routes held in the resources; Dispatcher.Invoke runs
		/// the update on the UI thread, so callers may be on any thread.
		/// </summary>
		private void UpdateRouteList()
		{
			this.Dispatcher.Invoke(delegate
			{
				this.listRoutes.ItemsSource = Impl.Instance.Resources.GetAll<PointRoute>();
			});
		}

		/// <summary>
		/// Commits a pending cell edit before the combo items are replaced, so an open tour edit is
		/// kept; archived and deleted tours are left out, and Refresh redraws the rows against the
		/// new list.
		/// </summary>
		private void UpdateTourList()
		{
			this.Dispatcher.Invoke(delegate
				{
					this.listRoutes.CommitEdit();
					this.cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => !t.IsArchived && !t.IsDeleted);
					this.listRoutes.Items.Refresh();
				});
		}

		#region Toolbar
		/// <summary>
		/// The load window is shown non-modally and gets the shared resources.
		/// </summary>
		private void buttonLoad_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				Window loadWindow = new PointRouteLoadXUI(Impl.Instance.Resources);
				loadWindow.Show();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Routen aus der Datenbank laden'.", ex);
			}
		}

		/// <summary>
		/// Saves every listed route in turn through SavePointRoute; the first exception stops the
		/// remaining saves, while declining an overwrite prompt skips only that route.
		/// </summary>
		private void buttonSaveAll_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				foreach (PointRoute r in this.listRoutes.ItemsSource)
				{
					SavePointRoute(r);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Speichern aller Routen", ex);
			}
		}

		private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SavePointRoute(SelectedRoute);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Speichern der Route zum Nachfahren", ex);
			}
		}

		/// <summary>
		/// Shared save path. When the route has dirty points or no markers yet, the marker dialog
		/// runs modally first; then the route name is checked against the stored routes before
		/// saving.
		/// </summary>
		private void SavePointRoute(PointRoute route)
		{
			if (route.HasDirtyRoutePoints || !route.HasMarkers)
			{
				PointRouteMarkersXUI markersDialog = new PointRouteMarkersXUI(route);
				markersDialog.ShowDialog();
			}

			// GetIdForName yields -1 when no stored route has this name. Example: a route with Id
			// 7 named A, while the store holds another A with Id 12: dbId is 12, so the user is
			// asked; Yes deletes 12 and saves 7, No returns unsaved. With dbId 7 or -1 the route
			// is saved directly.
			int dbId = Impl.Instance.Resources.GetIdForName<PointRoute>(route.Name);
			if (route.Id != dbId && dbId != -1)
			{
				if (MessageBox.Show("Eine andere Route mit dem selben Namen existiert bereits. Wollen Sie die bestehende Route überschreiben?",
					"Route überschreiben", MessageBoxButton.YesNo) == MessageBoxResult.No)
				{
					return;
				}

				Impl.Instance.Resources.Delete<PointRoute>(dbId);
				Impl.Instance.Resources.Save<PointRoute>(route);
			}
			else
			{
				Impl.Instance.Resources.Save<PointRoute>(route);
			}
		}

		/// <summary>
		/// Select all and select none act on the whole route layer through Activate and Deactivate.
		/// </summary>
		private void buttonSelectAll_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				Impl.Instance.Resources.GetILayer<PointRoute>().Activate();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Auswählen aller Routen zum Nachfahren", ex);
			}
		}

		private void buttonSelectNone_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				Impl.Instance.Resources.GetILayer<PointRoute>().Deactivate();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aufheben der Auswahl", ex);
			}
		}

		/// <summary>
		/// Removes every active route after a single confirmation; when no route is active nothing
		/// is asked.
		/// </summary>
		private void buttonRemoveSelected_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				var selectedItems = Impl.Instance.Resources.GetAllActive<PointRoute>();
				if (selectedItems.Count > 0
						&& MessageBox.Show("Sind Sie sicher, dass Sie alle ausgewählten Routen entfernen wollen?",
						"Routen entfernen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					Impl.Instance.Resources.RemoveMany<PointRoute>(selectedItems);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Entfernen der Routen", ex);
			}
		}

		private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
		{
			buttonImport.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// The draw menu is placed directly below the draw button before it opens.
		/// </summary>
		private void buttonDraw_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var menu = this.Resources["drawContextMenu"] as ContextMenu;
			menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			menu.PlacementTarget = this.buttonDraw;
			menu.IsOpen = true;
		}

		/// <summary>
		/// Activates the draw tool; each route it creates is named with the current time in the
		/// format dd.MM.yyyy HH:mm:ss and added to the resources.
		/// </summary>
		private void menuItemDrawManually_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				EditPointRoutePointsArcGisTool tool = new EditPointRoutePointsArcGisTool("Route zum Nachfahren zeichnen", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
				{
					IsDrawEnabled = true,
				};
				tool.PointRouteCreated += delegate(object toolSender, PointRoute route)
				{
					route.Name = String.Format("Route zum Nachfahren {0:dd.MM.yyyy HH:mm:ss}", DateTime.Now);
					Impl.Instance.Resources.Add<PointRoute>(route);
				};
				mapHost.ActivateMapTool(tool, this);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Route zum Nachfahren zeichnen'", ex);
			}
		}

		/// <summary>
		/// Opens the marker dialog modally for the route selected in the list.
		/// </summary>
		private void menuItemMarkers_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
				{
					PointRouteMarkersXUI markersDialog = new PointRouteMarkersXUI(listRoutes.SelectedItem as PointRoute);
					markersDialog.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Berechnen der Marker für die Route zum Nachfahren", ex);
			}
		}

		private void menuItemSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SavePointRoute(SelectedRoute);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Speichern der Route", ex);
			}
		}

		/// <summary>
		/// Clones the selected route through its copy constructor and adds the clone under the name
		/// the user enters; cancelling the name dialog discards the clone.
		/// </summary>
		private void menuItemCopy_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					PointRoute copy = new PointRoute(SelectedRoute);
					var dialog = new SimpleTextInputXUI("Name angeben", false);
					if (dialog.ShowDialog() == true)
					{
						copy.Name = dialog.Value;
						Impl.Instance.Resources.Add<PointRoute>(copy);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Kopieren der Route", ex);
			}
		}

		/// <summary>
		/// The replace dialog works on the selected route and is modal.
		/// </summary>
		private void menuItemReplaceWaypointTypes_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					PointRouteReplaceWaypointTypesXUI replaceTypesDialog = new PointRouteReplaceWaypointTypesXUI(SelectedRoute);
					replaceTypesDialog.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ersetzen der Wegpunkttypen in der Route", ex);
			}
		}

		/// <summary>
		/// Asks before deleting; after deletion SelectedRoute is cleared, which unsubscribes from
		/// the route's change event and empties the point grid.
		/// </summary>
		private void menuItemDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null
					&& MessageBox.Show("Sind Sie sicher, dass Sie die ausgewählte Route löschen möchten?", "Route löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					Impl.Instance.Resources.Delete<PointRoute>(SelectedRoute);
					SelectedRoute = null;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen der Route", ex);
			}
		}

		/// <summary>
		/// Removes the selected route without asking, then clears SelectedRoute as the delete
		/// handler does.
		/// </summary>
		private void menuItemRemove_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					Impl.Instance.Resources.Remove<PointRoute>(SelectedRoute);
					SelectedRoute = null;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Entfernen der Route", ex);
			}
		}

		/// <summary>
		/// Fill points interpolates only the route selected in the list, while the interpolate item
		/// below takes every active route in the list.
		/// </summary>
		private void menuItemFillPoints_Click(object sender, RoutedEventArgs e)
		{
			InterpolatePointsRoutes(new List<PointRoute>(1)
			{
				listRoutes.SelectedItem as PointRoute
			});
		}

		private void menuItemInterpolate_Click(object sender, RoutedEventArgs e)
		{
			InterpolatePointsRoutes(listRoutes.Items.Cast<PointRoute>().Where(x => x.IsActive).ToList());
		}

		private void InterpolatePointsRoutes(List<PointRoute> pointRoutes)
		{
			try
			{
				if (pointRoutes.Count > 0)
				{
					SimpleTextInputXUI distanceDialog = new SimpleTextInputXUI("Maximaler Abstand von Wegpunkten (m)", false);
					if (distanceDialog.ShowDialog() == true)
					{
						PointRouteHelper helper = new PointRouteHelper();
						foreach (PointRoute pr in pointRoutes)
						{
							helper.Interpolate(pr, distanceDialog.Value.ToDouble());
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		/// <summary>
		/// The compression dialog is non-modal and gets the map host so it can draw on the map.
		/// </summary>
		private void menuItemCompress_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					PointRouteCompressionXUI compressionDialog = new PointRouteCompressionXUI(SelectedRoute, mapHost);
					compressionDialog.Show();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Route zum Nachfahren komprimieren'", ex);
			}
		}

		/// <summary>
		/// Zooms the map to the route's bounding box, the same as the F3 hotkey.
		/// </summary>
		private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					mapHost.BestViewForBounds(SelectedRoute.GetBoundingBox());
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim optimalen Anzeigen der Route zum Nachfahren'", ex);
			}
		}

		/// <summary>
		/// Reads one route from the chosen CSV file, with the resources passed so the serializer
		/// can resolve references, and adds it.
		/// </summary>
		private void menuItemImportCsv_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "CSV-Datei|*.csv";
				if (dlg.ShowDialog() == true)
				{
					CsvPointRouteSerializer serializer = new CsvPointRouteSerializer();
					var route = serializer.Read(dlg.FileName, Impl.Instance.Resources);
					Impl.Instance.Resources.Add<PointRoute>(route);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Importieren einer Route zum Nachfahren aus der CSV-Datei", ex);
			}
		}

		/// <summary>
		/// Collects the collection points linked to each route point, in route order, and writes
		/// them as CSV or XLSX; a collection point linked to several route points appears once per
		/// link.
		/// </summary>
		private void menuItemExportLinkedCollectionPoints_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SaveFileDialog dlg = new SaveFileDialog();
					dlg.FileName = SelectedRoute.Name.ToValidFilename();
					dlg.Filter = "CSV-Datei (*.csv)|*.csv|Excel-Datei (*.xlsx)|*.xlsx";
					dlg.DefaultExt = "csv";
					dlg.AddExtension = true;

					// ShowDialog returns a nullable bool whose Value is false when the dialog is
					// cancelled, so nothing is written then.
					if (dlg.ShowDialog().Value)
					{
						var collectionPoints = new List<CollectionPoint>();
						foreach (var routePoint in SelectedRoute)
						{
							collectionPoints.AddRange(routePoint.CollectionPoints);
						}
						new CollectionPointSerializer(Impl.Instance.Resources).Write(collectionPoints, dlg.FileName, null, null);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Sammelstellennamen", ex);
			}
		}

		/// <summary>
		/// Passes the route itself to the collection point serializer, which writes the route's
		/// marker data.
		/// </summary>
		private void menuItemExportCollectionPointMarkers_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SaveFileDialog dlg = new SaveFileDialog();
					dlg.FileName = SelectedRoute.Name.ToValidFilename();
					dlg.Filter = "CSV-Datei (*.csv)|*.csv|Excel-Datei (*.xlsx)|*.xlsx";
					dlg.DefaultExt = "csv";
					dlg.AddExtension = true;

					if (dlg.ShowDialog().Value)
					{
						new CollectionPointSerializer(Impl.Instance.Resources).Write(SelectedRoute, dlg.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Sammelstellennamen", ex);
			}
		}

		/// <summary>
		/// Like the other single-route exports, the save dialog proposes the route name made
		/// filename-safe by ToValidFilename, and cancelling writes nothing.
		/// </summary>
		private void menuItemExportGeocept_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SaveFileDialog dlg = new SaveFileDialog();
					dlg.FileName = SelectedRoute.Name.ToValidFilename();
					dlg.Filter = "Geocept-Route (.csv)|*.csv";
					dlg.DefaultExt = "csv";
					dlg.AddExtension = true;

					if (dlg.ShowDialog().Value)
					{
						new GeoceptPointRouteSerializer().Write(SelectedRoute, dlg.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route für Geocept", ex);
			}
		}

		private void menuItemExportKml_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SaveFileDialog dlg = new SaveFileDialog();
					dlg.FileName = SelectedRoute.Name.ToValidFilename();
					dlg.Filter = "KML-Datei (.kml)|*.kml";
					dlg.DefaultExt = "kml";
					dlg.AddExtension = true;

					if (dlg.ShowDialog().Value)
					{
						new KmlPointRouteSerializer().Write(dlg.FileName, SelectedRoute);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route als KML", ex);
			}
		}

		private void menuItemExportCsv_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					SaveFileDialog dlg = new SaveFileDialog();
					dlg.FileName = SelectedRoute.Name.ToValidFilename();
					dlg.Filter = "CSV-Datei (.csv)|*.csv";
					dlg.DefaultExt = "csv";
					dlg.AddExtension = true;

					if (dlg.ShowDialog().Value)
					{
						new CsvPointRouteSerializer().Write(dlg.FileName, SelectedRoute);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route als CSV", ex);
			}
		}

		/// <summary>
		/// The route info export dialog is non-modal and gets the map host.
		/// </summary>
		private void menuItemExportRouteInfoPdf_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					PointRouteRouteInfoExportXUI xui = new PointRouteRouteInfoExportXUI(SelectedRoute, mapHost);
					xui.Show();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route als Screenshot", ex);
			}
		}

		/// <summary>
		/// Exports the map view to an image, converts it to a bitmap through the map host, lets
		/// ScreenshotFactory draw the route onto it and saves it as PNG. Exceptions thrown after an
		/// await still land in this method's catch.
		/// </summary>
		private async void menuItemExportScreenshot_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{
					var dialog = new SaveFileDialog()
					{
						FileName = SelectedRoute.Name.ToValidFilename(),
						Filter = "PNG-Bilddatei (.png)|*.png",
						DefaultExt = "png",
						AddExtension = true,
					};

					// The file dialog is answered before the capture, so the image shows the map
					// as it is once the dialog has closed.
					if (dialog.ShowDialog() == true)
					{
						var imageSource = await (await mapHost.MapView.ExportImageAsync()).ToImageSourceAsync();
						var image = mapHost.GetBitmap(imageSource as System.Windows.Media.Imaging.BitmapSource);
						var factory = new ScreenshotFactory();

						factory.CreatePointRouteScreenshot(SelectedRoute, mapHost, image);

						image.Save(dialog.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route als Screenshot", ex);
			}
		}

		/// <summary>
		/// Same capture as the PNG export, but without a file dialog; the factory prints the bitmap
		/// instead.
		/// </summary>
		private async void menuItemPrintScreenshot_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectedRoute != null)
				{

					var imageSource = await (await mapHost.MapView.ExportImageAsync()).ToImageSourceAsync();
					var image = mapHost.GetBitmap(imageSource as System.Windows.Media.Imaging.BitmapSource);
					var factory = new ScreenshotFactory();

					factory.CreatePointRouteScreenshot(SelectedRoute, mapHost, image);
					factory.Print(image);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route als Screenshot", ex);
			}
		}

		/// <summary>
		/// The edit-state items change EditState on the route selected in the list only in memory;
		/// none of them saves the route.
		/// </summary>
		private void menuItemEditStateNew_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
					(listRoutes.SelectedItem as PointRoute).EditState = EditState.New;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Route zum Nachfahren", ex);
			}
		}

		private void menuItemEditStateAccepted_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
					route.EditState = EditState.Accepted;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Route zum Nachfahren", ex);
			}
		}

		private void menuItemEditStateUncertain_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
					(listRoutes.SelectedItem as PointRoute).EditState = EditState.Uncertain;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Route zum Nachfahren", ex);
			}
		}

		private void menuItemEditStateRejected_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
					(listRoutes.SelectedItem as PointRoute).EditState = EditState.Rejected;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Route zum Nachfahren", ex);
			}
		}
		private void menuItemEditStateMasterRecord_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
					(listRoutes.SelectedItem as PointRoute).EditState = EditState.MasterRecord;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Route zum Nachfahren", ex);
			}
		}

		/// <summary>
		/// Revoking a release sets the flag and saves straight through Resources.Save, without the
		/// marker dialog or the name check of SavePointRoute.
		/// </summary>
		private void menuItemSetNotReleased_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					route.IsReleased = false;
					Impl.Instance.Resources.Save<PointRoute>(route);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Sperren der Routenfreigabe", ex);
			}
		}

		/// <summary>
		/// Releases a route only if it has a tour and at least one point whose type is in
		/// PointBaseTypes.Collection. An unreleased tour can be released on the spot, and so can
		/// its unreleased default vehicle. Answering No at either prompt returns without releasing
		/// the route.
		/// </summary>
		private void menuItemSetReleased_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					if (route.Tour == null)
						throw new UserErrorException("Bitte wählen Sie zuerst eine Tour für diese Route aus!");

					if (route.Count(prp => PointBaseTypes.Collection.Contains(prp.Type)) == 0)
						throw new UserErrorException("Die Route enthält keine Sammelstellen und kann daher nicht freigegeben werden!");

					if (!route.Tour.IsReleased)
					{
						if (MessageBox.Show("Die Tour die dieser Route zugeordnet ist wurde noch nicht freigegeben. Wollen Sie das jetzt tun?",
							"Tour freigeben", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							// The tour is saved as released right away, so declining the vehicle
							// prompt afterwards returns with the tour released but the route not.
							route.Tour.IsReleased = true;
							Impl.Instance.Resources.Save(route.Tour);

							if (route.Tour.DefaultVehicle != null && !route.Tour.DefaultVehicle.IsReleased)
							{
								if (MessageBox.Show("Das Standard-Fahrzeug, das bei dieser Tour hinterlegt ist wurde noch nicht freigegeben. Möchten Sie das jetzt tun?",
									"Standardfahrzeug freigeben?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
								{
									route.Tour.DefaultVehicle.IsReleased = true;
									Impl.Instance.Resources.Save(route.Tour.DefaultVehicle);
								}
								else
									return;
							}
						}
						else
							return;
					}

					// SavePointRoute may still open the marker dialog and the overwrite prompt;
					// declining the overwrite leaves IsReleased set in memory but unsaved.
					route.IsReleased = true;

					SavePointRoute(route);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Freigeben der Route", ex);
			}
		}

		/// <summary>
		/// F3 zooms to the route and F4 toggles its active flag, both only with a selected route;
		/// F5 and F6 select all or none in any case. Point keys need at least one selected row in
		/// the grid.
		/// </summary>
		public void HandleHotKey(Key key)
		{
			if (SelectedRoute != null)
			{
				if (key == Key.F3)
					mapHost.BestViewForBounds(SelectedRoute.GetBoundingBox());
				else if (key == Key.F4)
					selectedRoute.IsActive = !selectedRoute.IsActive;

			}
			if (key == Key.F5)
				buttonSelectAll_MouseDown(this, null);
			else if (key == Key.F6)
				buttonSelectNone_MouseDown(this, null);

			// The type keys change only the focused row (SelectedItem), not the whole selection;
			// any key not listed keeps the current type, so only the redraw at the end runs.
			if (listPoints.SelectedItems.Count > 0)
			{
				var selectIndex = this.listPoints.SelectedIndex;
				var selectedPoint = this.listPoints.SelectedItem as PointRoutePoint;
				PointBaseType newType = selectedPoint.Type;
				// Plain waypoints without a comment are removed silently; the rest are counted and
				// removed only after a Yes. Example: three plain waypoints and one collection
				// point selected: three go at once and the prompt names one.
				if (key == Key.Delete)
				{
					List<PointRoutePoint> selectedRoutePointsOk = new List<PointRoutePoint>();
					List<PointRoutePoint> selectedRoutePointsNotOk = new List<PointRoutePoint>();
					foreach (PointRoutePoint point in listPoints.SelectedItems)
					{
						if (point.Type == PointBaseType.WEGPUNKT && string.IsNullOrEmpty(point.Comment))
							selectedRoutePointsOk.Add(point);
						else
							selectedRoutePointsNotOk.Add(point);
					}
					selectedRoute.Remove(selectedRoutePointsOk);

					if (selectedRoutePointsNotOk.Count > 0)
					{
						if (MessageBox.Show("Die Punkte die Sie löschen möchten enthalten auch " + selectedRoutePointsNotOk.Count.ToString() + " Punkte die nicht als Wegpunkte markiert sind oder ein Kommentar enthalten! Möchten Sie diese Punkte ebenfalls löschen?",
							"Punkte löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							selectedRoute.Remove(selectedRoutePointsNotOk);
						}
					}
					// Keeps the selection at the same row index, clamped to the shrunken grid:
					// index 5 with 4 rows left selects row 3, and an empty grid gives -1, which
					// clears the selection.
					this.listPoints.SelectedIndex = Math.Min(selectIndex, this.listPoints.Items.Count - 1);
					return;
				}
				else if (key == Key.W)
					newType = PointBaseType.WEGPUNKT;
				else if (key == Key.A)
					newType = PointBaseType.LINKSABBIEGEN;
				else if (key == Key.D)
					newType = PointBaseType.RECHTSABBIEGEN;
				else if (key == Key.R)
					newType = PointBaseType.RÜCKWÄRTS;
				else if (key == Key.V)
					newType = PointBaseType.VORWÄRTS;
				else if (key == Key.S)
					newType = PointBaseType.WENDEN;

				if (newType != selectedPoint.Type)
				{
					// Asks only when one special type would replace another; changes to or from
					// WEGPUNKT apply directly. LINKSABBIEGEN to WENDEN asks, WEGPUNKT to WENDEN
					// does not.
					if (selectedPoint.Type != PointBaseType.WEGPUNKT && newType != PointBaseType.WEGPUNKT
						 && selectedPoint.Type != newType)
					{
						if (MessageBox.Show("Wollen Sie den Wegpunkttyp '" + selectedPoint.Type.GetDescription() + "' mit '" + newType.GetDescription() + "' überschreiben?"
							, "Typ überschreiben", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
						{
							return;
						}
					}

					selectedPoint.Type = newType;
				}

				// The route is redrawn after every handled key, even when the type did not change.
				Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(this.SelectedRoute, true);
			}
		}

		/// <summary>
		/// Shows one save dialog for each active route in the resources; cancelling one skips only
		/// that route. The writer gets both the full path and SafeFileName, the bare file name.
		/// </summary>
		private void menuItemBatchExportALOAtouchXML_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var amrPointRouteSerializer = new AmrPointRouteSerializer();

				foreach (PointRoute route in Impl.Instance.Resources.GetAll<PointRoute>())
				{
					if (route.IsActive)
					{
						SaveFileDialog dlg = new SaveFileDialog();
						dlg.AddExtension = true;
						dlg.Filter = "Route|*.amr";
						dlg.FileName = route.Name.ToValidFilename();
						dlg.DefaultExt = "amr";
						if (dlg.ShowDialog() == true)
						{
							amrPointRouteSerializer.WritePointRouteVersion2900(route, dlg.FileName, dlg.SafeFileName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route zum Nachfahren", ex);
			}
		}
		#endregion

		/// <summary>
		/// SelectionChanged also bubbles up from selectors inside grid cells, so only the grid's
		/// own events are handled. The point is remembered for its route, and with follow-on-map
		/// checked the map jumps to it when it lies outside the view threshold. Errors here are
		/// only logged.
		/// </summary>
		private void listPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (e.OriginalSource == listPoints)
				{
					PointRoutePoint prp = this.listPoints.SelectedItem as PointRoutePoint;
					if (prp != null)
					{
						StoreSelection(listRoutes.SelectedItem as PointRoute, prp);
						if (buttonFollowOnMap.IsChecked.Value
							&& !mapHost.IsInView(prp.Position, PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold))
							mapHost.JumpToPlace(prp.Position);
					}
					this.UpdateHighlight();
				}
			}
			catch (Exception ex)
			{
				Log4NetExtensions.GetLogger(this).Error(ex);
			}
		}

		/// <summary>
		/// Raised by the selected route when its points change, possibly off the UI thread, hence
		/// the Invoke; the grid refreshes only after pending edits commit, and the route is then
		/// redrawn.
		/// </summary>
		private void route_PointRoutePointsChanged(object sender, EventArgs e)
		{
			this.Dispatcher.Invoke(delegate
			{
				try
				{
					if (listPoints.CommitEdit())
						listPoints.Items.Refresh();
					Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(this.SelectedRoute, true);
				}
				catch (Exception ex)
				{
					Log4NetExtensions.GetLogger(this).Error(ex);
				}
			});
		}

		private void buttonDefault_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The default button resets the focused point to a plain waypoint.
				SetTypeOnSelectedPoint(PointBaseType.WEGPUNKT);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Setzen des Wegpunktes", ex);
			}
		}

		/// <summary>
		/// Commits the grid edit first so a typed value is not lost, then activates the remove-type
		/// tool on the route selected in the list.
		/// </summary>
		private void buttonRemoveType_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var selected = listRoutes.SelectedItem as PointRoute;
				if (selected != null)
				{
					listPoints.CommitEdit();
					var tool = new RemovePointBaseTypeTool<PointRoutePoint>(selected, PrisatraLibraryConfiguration.Instance.Search.ClickRadius);
					mapHost.ActivateMapTool(tool, this);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", ex);
			}

		}

		/// <summary>
		/// Builds a map tool that can select, create, move and delete points of the selected route,
		/// and ties its selection back to the grid.
		/// </summary>
		private void buttonEditPoints_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					EditPointRoutePointsArcGisTool editTool = new EditPointRoutePointsArcGisTool("Wegpunkte bearbeiten",
												 Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
					{
						IsSelectEnabled = true,
						IsCreateEnabled = true,
						IsMoveEnabled = true,
						IsDeleteEnabled = true,
						Candidates = selectedRoute,
						Owner = this
					};
					// The first point selected on the map becomes the grid selection and is
					// scrolled into view; an empty selection clears the grid selection.
					editTool.Selected += delegate(object toolSender, ICollection<PointRoutePoint> points)
					{
						try
						{
							PointRoutePoint point = points.FirstOrDefault();
							this.listPoints.SelectedItem = point;
							if (point != null)
								this.listPoints.ScrollIntoView(point);
						}
						catch (Exception ex)
						{
							ExceptionXUI.Show("Fehler", ex);
						}
					};

					// Moved points are highlighted in black under this control as owner.
					editTool.Moved += delegate(object toolSender, ICollection<PointRoutePoint> data)
					{
						Impl.Instance.RenderingService.AddOrUpdateHighlightedPoints<PointRoutePoint>(this, data, System.Drawing.Color.Black, null, null);
					};

					// Create, delete, reset and move on this tool each depend on the
					// PointRoutes.Change permission.
					var tool = new EditWaypointsTool<PointRoutePoint>(selectedRoute);
					tool.Owner = this;
					tool.RenderSelected = false;
					tool.IsCreateEnabled = Impl.Instance.IsUacAllowed("PointRoutes.Change");
					tool.IsDeleteEnabled = Impl.Instance.IsUacAllowed("PointRoutes.Change");
					tool.IsResetPointBaseTypeEnabled = Impl.Instance.IsUacAllowed("PointRoutes.Change");
					tool.IsMoveEnabled = Impl.Instance.IsUacAllowed("PointRoutes.Change");

					// When a map click hits several points, a dialog lets the user pick one, which
					// becomes both the tool's and the grid's selection.
					tool.GotMultipleSelectCandidates += delegate(object toolSender, IEnumerable<PointRoutePoint> points)
					{
						try
						{
							var xui = new SelectPointRoutePointXUI(selectedRoute, points);
							xui.ShowDialog();

							if (xui.SelectedPoint != null)
							{
								tool.SelectedObject = xui.SelectedPoint;

								this.listPoints.SelectedItem = xui.SelectedPoint;

								this.listPoints.ScrollIntoView(xui.SelectedPoint);
							}

						}
						catch (Exception ex)
						{
							ExceptionXUI.Show("Fehler", ex);
						}

					};

					tool.Selected += delegate(object toolSender, PointRoutePoint point)
					  {
						  try
						  {
							  this.listPoints.SelectedItem = point;
							  if (point != null)
								  this.listPoints.ScrollIntoView(point);
						  }
						  catch (Exception ex)
						  {
							  ExceptionXUI.Show("Fehler", ex);
						  }
					  };
					// Keeps the start index on the same point after a deletion: with start 10,
					// deleting index 4 gives 9, while deleting index 12 leaves 10. Any deletion
					// marks the computed paths as stale.
					tool.IndexRemoved += delegate(object source, int pointIndexOfDeletedPoint)
					{
						try
						{
							if (mapMatchingController != null)
							{
								if (pointIndexOfDeletedPoint >= 0
									&& mapMatchingController.StartMatchingPointIndex > pointIndexOfDeletedPoint)
									mapMatchingController.StartMatchingPointIndex--;
								mapMatchingController.PathsAreUpToDate = false;
							}
						}
						catch (Exception ex)
						{
							ExceptionXUI.Show("Fehler", ex);
						}
					};
					// Created and moved points also mark the paths stale, so the next Alternative
					// or Accept rematches instead of reusing old paths.
					tool.Created += delegate(object source, PointRoutePoint newPoint)
					{
						try
						{
							if (mapMatchingController != null)
								mapMatchingController.PathsAreUpToDate = false;
						}
						catch (Exception ex)
						{
							ExceptionXUI.Show("Fehler", ex);
						}
					};
					tool.Moved += delegate(object source, PointRoutePoint newPoint)
					{
						try
						{
							if (mapMatchingController != null)
								mapMatchingController.PathsAreUpToDate = false;
						}
						catch (Exception ex)
						{
							ExceptionXUI.Show("Fehler", ex);
						}
					};

					mapHost.ActivateMapTool(editTool, this);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", ex);
			}
		}

		/// <summary>
		/// Splits the selection like the Delete hotkey, removes the points in one call, and then
		/// selects the point that followed the last removed one.
		/// </summary>
		private void buttonDeleteSelection_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					listPoints.CommitEdit();
					if (listPoints.SelectedItems.Count > 0)
					{
						List<PointRoutePoint> selectedRoutePointsOk = new List<PointRoutePoint>();
						List<PointRoutePoint> selectedRoutePointsNotOk = new List<PointRoutePoint>();
						List<PointRoutePoint> selectedRoutePoints = new List<PointRoutePoint>();
						foreach (PointRoutePoint point in listPoints.SelectedItems)
						{
							if (point.Type == PointBaseType.WEGPUNKT && string.IsNullOrEmpty(point.Comment))
								selectedRoutePointsOk.Add(point);
							else
								selectedRoutePointsNotOk.Add(point);
						}
						selectedRoutePoints.AddRange(selectedRoutePointsOk);
						if (selectedRoutePointsNotOk.Count > 0)
						{
							if (MessageBox.Show("Die Punkte die Sie löschen möchten enthalten auch " + selectedRoutePointsNotOk.Count.ToString() + " Punkte die nicht als Wegpunkte markiert sind oder ein Kommentar enthalten! Möchten Sie diese Punkte ebenfalls löschen?",
								"Punkte löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
							{
								selectedRoutePoints.AddRange(selectedRoutePointsNotOk);
							}
						}

						if (selectedRoutePoints.Count > 0)
						{
							int newSelectIndex = -1;
							foreach (PointRoutePoint point in selectedRoutePoints)
							{
								int pointIndex = selectedRoute.IndexOf(point);
								if (pointIndex > newSelectIndex)
									newSelectIndex = pointIndex;
							}
							// Every removed point lies at or before the highest index, so the
							// point after it moves down by their count. Removing 3, 4 and 5 gives
							// 6 - 3 = 3; removing 2 and 5 gives 6 - 2 = 4. Either way that index
							// now holds the point formerly at 6.
							newSelectIndex = (newSelectIndex + 1) - selectedRoutePoints.Count;

							selectedRoute.Remove(selectedRoutePoints);

							// When the tail of the route was removed, the index is clamped to the
							// new last point; an empty route gives -1 and no selection.
							if (newSelectIndex >= selectedRoute.Count)
								newSelectIndex = selectedRoute.Count - 1;

							var newSelectedPoint = newSelectIndex >= 0 ? selectedRoute[newSelectIndex] : null;
							this.listPoints.SelectedItem = newSelectedPoint;
							if (newSelectedPoint != null)
								this.listPoints.ScrollIntoView(newSelectedPoint);

							Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(selectedRoute, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen der Wegpunkte", ex);
			}
		}

		/// <summary>
		/// Commits the pending grid edit before setting the type, then refreshes the grid so the
		/// new type shows.
		/// </summary>
		private void SetTypeOnSelectedPoint(PointBaseType type)
		{
			listPoints.CommitEdit();
			if (listPoints.SelectedItem != null)
			{
				(listPoints.SelectedItem as PointRoutePoint).Type = type;
				listPoints.Items.Refresh();
			}
		}


		/// <summary>
		/// Cut moves the route's own point objects into the clipboard and removes them from the
		/// route.
		/// </summary>
		private void menuItemCutPoints_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = this.listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					this.listPoints.CommitEdit();
					this.clipboard = new List<PointRoutePoint>();
					foreach (PointRoutePoint point in listPoints.SelectedItems)
					{
						this.clipboard.Add(point);
					}

					selectedRoute.RemoveRange(this.clipboard);

					Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(selectedRoute, true);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ausschneiden der ausgewählten Wegpunkte", ex);
			}
		}

		/// <summary>
		/// Copy fills the clipboard with new copies built by the copy constructor and leaves the
		/// route unchanged.
		/// </summary>
		private void menuItemCopyPoints_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = this.listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					this.listPoints.CommitEdit();
					this.clipboard = new List<PointRoutePoint>();
					foreach (PointRoutePoint point in listPoints.SelectedItems)
					{
						var copy = new PointRoutePoint(point);
						this.clipboard.Add(copy);
					}

					Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(selectedRoute, true);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ausschneiden der ausgewählten Wegpunkte", ex);
			}
		}

		/// <summary>
		/// Inserts the clipboard after the grid's selected row. With row 4 selected, three points
		/// go to 5, 6 and 7; with no selection (-1) they go to 0, 1 and 2. The clipboard is then
		/// emptied, so a second paste inserts nothing.
		/// </summary>
		private void menuItemPastePoints_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = this.listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					this.listPoints.CommitEdit();
					int idx = this.listPoints.SelectedIndex;

					for (int i = 0; i < this.clipboard.Count; i++)
					{
						selectedRoute.Insert(idx + i + 1, this.clipboard[i]);
					}

					this.clipboard.Clear();

					Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(selectedRoute, true);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ausschneiden der ausgewählten Wegpunkte", ex);
			}
		}

		/// <summary>
		/// Interpolates halfway (factor 0.5) between the selected point and the next one into a new
		/// point and inserts it after the selected point.
		/// </summary>
		private void menuItemInsertAfter_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = this.listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					this.listPoints.CommitEdit();
					if (listPoints.SelectedItem != null)
					{
						int selectedIndex = selectedRoute.IndexOf(listPoints.SelectedItem as PointRoutePoint);
						int neighbourIndex = selectedIndex;
						if (selectedIndex < selectedRoute.Count - 1)
							neighbourIndex++;
						var point = PointObjectHelper.Interpolate(selectedRoute[selectedIndex], selectedRoute[neighbourIndex], 0.5, new PointRoutePoint());
						// On the last point, neighbourIndex equals selectedIndex, so the new point takes the
						// last point's position and is appended at the end.
						if (neighbourIndex == selectedRoute.Count - 1)
							neighbourIndex++;
						selectedRoute.Insert(neighbourIndex, point);

						Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(selectedRoute, true);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Einfügen des Wegpunktes", ex);
			}
		}

		/// <summary>
		/// Interpolates halfway between the previous point and the selected one and inserts the
		/// result at the selected index, moving the selected point down one. On the first point
		/// both ends are the same point, so the new point takes its position.
		/// </summary>
		private void menuItemInsertBefore_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = this.listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					this.listPoints.CommitEdit();
					if (listPoints.SelectedItem != null)
					{
						int selectedIndex = selectedRoute.IndexOf(listPoints.SelectedItem as PointRoutePoint);
						int neighbourIndex = selectedIndex;
						if (selectedIndex > 0)
							neighbourIndex--;
						var point = PointObjectHelper.Interpolate(selectedRoute[neighbourIndex], selectedRoute[selectedIndex], 0.5, new PointRoutePoint());
						selectedRoute.Insert(selectedIndex, point);

						Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(selectedRoute, true);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Einfügen des Wegpunktes", ex);
			}
		}

		private void menuItemSplit_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					int idx = listPoints.SelectedIndex;
					// The split point must lie strictly inside the route: with 10 points, indexes
					// 1 to 8 are accepted, while 0, 9 and -1 (no selection) are rejected.
					if (idx <= 0 || idx >= selectedRoute.Count - 1)
						throw new UserErrorException("Der Teilungspunkt darf nicht am Anfang oder am Ende der Route liegen!");

					bool keepOriginal = false;
					// Cancel stops the split; Yes keeps the original, No deletes it once both
					// parts exist.
					var result = MessageBox.Show("Wollen Sie das Original behalten?", "Route zum Nachfahren zerteilen", MessageBoxButton.YesNoCancel);
					switch (result)
					{
						case MessageBoxResult.Cancel:
							return;

						case MessageBoxResult.Yes:
							keepOriginal = true;
							break;

						case MessageBoxResult.No:
							keepOriginal = false;
							break;
					}

					// Each part starts as a copy of the route with " Teil 1" or " Teil 2" appended
					// to the name, is emptied, and is refilled from CreateWaypointCopy over a
					// range of the original's points.
					PointRoute part1 = new PointRoute(selectedRoute);
					part1.Name = part1.Name + " Teil 1";
					part1.Clear();
					part1.AddRange(PointRoute.CreateWaypointCopy(this.selectedRoute.GetRange(0, idx - 1)).ToList());

					PointRoute part2 = new PointRoute(selectedRoute);
					part2.Name = part2.Name + " Teil 2";
					part2.Clear();
					part2.AddRange(PointRoute.CreateWaypointCopy(this.selectedRoute.GetRange(idx, this.selectedRoute.Count - 1)).ToList());

					Impl.Instance.Resources.Add<PointRoute>(part1);
					Impl.Instance.Resources.Add<PointRoute>(part2);

					// Both parts are added before the original is deleted; after deletion the list
					// selection is cleared, which also clears SelectedRoute.
					if (!keepOriginal)
					{
						Impl.Instance.Resources.Delete<PointRoute>(selectedRoute);

						listRoutes.SelectedItem = null;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Zerteilen der Route zum Nachfahren", ex);
			}
		}

		/// <summary>
		/// Checks the preconditions of this tool: the route needs a tour, and that tour needs a
		/// FirstFraction; each failure is shown as a user error.
		/// </summary>
		private void buttonAddRemoveCollectionPoint_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					this.listPoints.CommitEdit();
					if (selectedRoute.Tour == null)
						throw new UserErrorException("Um dieses Werkzeug zu verwenden muss die Route einer Tour zugewiesen werden!");

					if (selectedRoute.Tour != null && selectedRoute.Tour.FirstFraction == null)
						throw new UserErrorException("Um dieses Werkzeug zu verwenden muss der Route eine Tour zugewiesen werden, die über mindestens eine Fraktion verfügt!");
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Sammelstellen zuweisen'", ex);
			}
		}

		/// <summary>
		/// The candidates are the points of the selectedRoute field; with no route selected the
		/// Cast fails and the catch shows the error.
		/// </summary>
		private void buttonSetPointBaseTypes_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				var tool = new SetPointBaseTypeToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
				{
					IsSetCollectionSideEnabled = true,
					IsSetWaypointEnabled = true,
					Candidates = selectedRoute.Cast<PointBase>().ToList()
				};
				mapHost.ActivateMapTool(tool, this);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", ex);
			}
		}

		/// <summary>
		/// Activates a region-drawing tool; when the user finishes a region,
		/// HandleRemovePointRoutePointsFromRegion removes points inside it.
		/// </summary>
		private void buttonRemoveClouds_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem is PointRoute)
				{
					this.listPoints.CommitEdit();
					var tool = new EditRegionToolArcGis("Wegpunkte aus Region löschen", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, null)
					{
						IsDrawEnabled = true,
						HelpPage = @"Route_zum_Nachfahren_bearbeiten#Punktwolken_löschen"
					};
					tool.Finished += this.HandleRemovePointRoutePointsFromRegion;
					mapHost.ActivateMapTool(tool, this);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Punktwolken löschen'", ex);
			}
		}

		/// <summary>
		/// Builds a polygon from the drawn region's coordinates, or an empty one when the data is
		/// not a region. It then removes the points inside whose type is listed. Only WEGPUNKT is
		/// listed, so collection and turn points survive; an empty list would remove every point
		/// inside.
		/// </summary>
		private void HandleRemovePointRoutePointsFromRegion(object sender, object data)
		{
			var selectedRoute = listRoutes.SelectedItem as PointRoute;
			if (selectedRoute != null)
			{
				zalnetec.awm.ArcGis.Objects.Polygon polygon = null;
				var region = (data as GeographicRegion);
				var polygonPoints = new List<zalnetec.awm.ArcGis.Objects.MapPoint>();
				region?.GetCoordinates().ForEach(latLon => polygonPoints.Add(new PointObject(latLon).Location));
				polygon = new zalnetec.awm.ArcGis.Objects.Polygon(polygonPoints);

				var routePointTypes = new List<PointBaseType>() { PointBaseType.WEGPUNKT };
				var pointsToRemove = new List<PointRoutePoint>();
				foreach (PointRoutePoint point in selectedRoute)
				{
					if (zalnetec.awm.ArcGis.ArcGisHelper.Intersects(polygon, point.Location))
					{
						if (routePointTypes.Count == 0 || routePointTypes.Contains(point.Type))
						{
							pointsToRemove.Add(point);
						}
					}
				}

				// The route comes from the list's selection at the time the drawing finishes, and
				// all matching points go in one Remove call.
				selectedRoute.Remove(pointsToRemove);
			}
		}

		/// <summary>
		/// The setter remembers the old route's point and unsubscribes from it, then binds the new
		/// route to the grid and toolbar. It subscribes to the new route's change event, restores
		/// the point remembered for it and drops any correction job.
		/// </summary>
		public PointRoute SelectedRoute
		{
			get
			{
				return selectedRoute;
			}

			set
			{
				if (selectedRoute != null)
				{
					StoreSelection(this.selectedRoute, SelectedPoint);
					// Unsubscribing keeps changes to the previous route from refreshing the grid
					// of the new one.
					selectedRoute.PointRoutePointsChanged -= route_PointRoutePointsChanged;
				}

				this.selectedRoute = value;

				this.DataContext = selectedRoute;
				toolbarPoints.IsEnabled = this.DataContext != null;
				this.listPoints.IsEnabled = this.DataContext != null;
				// With the comment filter on, the grid shows a snapshot list of commented points,
				// so later changes appear only when the setter runs again, which
				// buttonFilterComments_CheckedChanged does.
				if (this.buttonFilterComments.IsChecked == true)
					this.listPoints.ItemsSource = selectedRoute?.Where(x => x.HasComment).ToList();
				else
					this.listPoints.ItemsSource = selectedRoute;

				if (selectedRoute != null)
				{
					selectedRoute.PointRoutePointsChanged += route_PointRoutePointsChanged;

					this.listPoints.SelectedItem = GetSelection(selectedRoute);
					if (this.listPoints.SelectedItem != null)
						this.listPoints.ScrollIntoView(this.listPoints.SelectedItem);
				}

				// A correction job belongs to one route, so switching routes discards it.
				mapMatchingController = null;
			}
		}

		/// <summary>
		/// The grid's focused point, or null when no row is selected.
		/// </summary>
		public PointRoutePoint SelectedPoint
		{
			get
			{
				return listPoints.SelectedItem as PointRoutePoint;
			}
		}

		public IEnumerable<PointRoutePoint> SelectedPoints
		{
			get
			{
				return listPoints.SelectedItems.Cast<PointRoutePoint>();
			}
		}

		private void listRoutes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				this.SelectedRoute = listRoutes.SelectedItem as PointRoute;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Wechseln der Route zum Nachfahren", ex);
			}
		}

		/// <summary>
		/// DecreasePreviewDistance returns false when the distance could not shrink, and then
		/// nothing is recalculated.
		/// </summary>
		private void buttonLess_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
				{
					if (mapMatchingController.DecreasePreviewDistance())
						RecalculateAndDrawMatching();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verringern der Korrekturvorschau", ex);
			}
		}

		/// <summary>
		/// Increasing the preview distance always triggers a recalculation.
		/// </summary>
		private void buttonMore_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
				{
					mapMatchingController.IncreasePreviewDistance();
					RecalculateAndDrawMatching();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Vergrößern der Korrekturvorschau", ex);
			}
		}

		/// <summary>
		/// Up-to-date paths cycle to the next alternative; stale paths are first matched again.
		/// </summary>
		private void buttonAlternative_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
				{
					if (mapMatchingController.PathsAreUpToDate)
						mapMatchingController.NextMatchingPath();
					else
					{
						mapMatchingController.JustRematch = true;
						RecalculateAndDrawMatching();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Anzeigen einer Alternative", ex);
			}
		}

		/// <summary>
		/// Zooms to the bounding box of the positions in the current matching proposal, when one
		/// exists and is not empty.
		/// </summary>
		private void buttonShowOptimal_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController?.MatchingProposal != null
					&& mapMatchingController.MatchingProposal.Any())
					mapHost.BestViewForBounds(new Zennetia.SyraLor.BoundingBox(mapMatchingController.MatchingProposal.Select(prp => prp.Position).ToArray()));
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Anzeigen einer Alternative", ex);
			}
		}

		/// <summary>
		/// Up-to-date paths are accepted and the controller reset before recomputing the next
		/// section; stale paths are only matched again.
		/// </summary>
		private void buttonAcceptMatching_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
				{
					mapMatchingController.CalculateTurningPoints = cbInsertTurningPoints.IsChecked.Value;
					if (mapMatchingController.PathsAreUpToDate)
					{
						mapMatchingController.AcceptCurrentPath();
						mapMatchingController.ResetController();
					}
					else
						mapMatchingController.JustRematch = true;

					RecalculateAndDrawMatching();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Akzeptieren eines korrigierten Abschnittes", ex);
			}
		}

		/// <summary>
		/// Runs on every text change: empty text is ignored, a non-integer keeps the previous width
		/// and shows a message, and a valid integer is passed straight on.
		/// </summary>
		private void txtStreetWidth_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (mapMatchingController != null
					&& !String.IsNullOrEmpty(txtStreetWidth.Text))
				{
					int width = 0;
					if (int.TryParse(txtStreetWidth.Text, out width))
						mapMatchingController.StreetWidth = width;
					else
						MessageBox.Show("Der angegebene Wert für die Straßenbreite ist kein gültiger Ganzzahlenwert!", "Straßenbreite nicht gültig",
							MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Setzen der Straßenbreite", ex);
			}
		}

		/// <summary>
		/// The option checkboxes push their values into a running job; InitializeCorrectionJob
		/// reads the same boxes when a job is created.
		/// </summary>
		private void cbInsertTurningPoints_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
					mapMatchingController.CalculateTurningPoints = cbInsertTurningPoints.IsChecked.Value;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren/Deaktivieren der Einfügung von Abbiegungspunkte", ex);
			}
		}

		private void cbMatchToSideOfStreet_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
					mapMatchingController.MatchToSideOfStreet = cbMatchToSideOfStreet.IsChecked.Value;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren/Deaktivieren der Berücksichtigung der Straßenseite", ex);
			}
		}

		private void tbMatchCollectionPoints_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
					mapMatchingController.MatchCollectionPoints = tbMatchCollectionPoints.IsChecked.Value;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren/Deaktivieren des Matchings von Sammelpunkten", ex);
			}
		}

		/// <summary>
		/// Resets and redraws only when UndoCorrection reports that something was undone.
		/// </summary>
		private void buttonUndoCorrection(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
				{
					if (mapMatchingController.UndoCorrection())
					{
						mapMatchingController.ResetController();
						RecalculateAndDrawMatching();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Rückgängig machen der Routenkorrektur", ex);
			}
		}

		/// <summary>
		/// Resets and drops the job, so the next resume starts a fresh controller with the current
		/// toolbar settings.
		/// </summary>
		private void buttonAbortMatching(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (mapMatchingController != null)
				{
					mapMatchingController.ResetController();
					mapMatchingController = null;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Beenden des Korrekturprozesses machen der Routenkorrektur", ex);
			}
		}

		/// <summary>
		/// Recomputes the matching and selects the point to center on in the grid. That is the last
		/// matched waypoint of the first current path, or, with no paths, the start point.
		/// </summary>
		private void RecalculateAndDrawMatching()
		{
			mapMatchingController.CalculateTurningPoints = cbInsertTurningPoints.IsChecked.Value;
			mapMatchingController.Execute();
			PointRoutePoint centerCandidate = null;
			if (mapMatchingController.MapMatchingState != null
				&& mapMatchingController.MapMatchingState.CurrentPaths.Count > 0)
				centerCandidate = mapMatchingController.MapMatchingState.CurrentPaths.First().MMResult.Waypoints.Last().Key as PointRoutePoint;
			else if (mapMatchingController.StartMatchingPointIndex > 0
				&& mapMatchingController.StartMatchingPointIndex < this.SelectedRoute.Count)
				centerCandidate = SelectedRoute[mapMatchingController.StartMatchingPointIndex];
			if (centerCandidate != null)
			{
				this.listPoints.SelectedItem = centerCandidate;
				this.listPoints.ScrollIntoView(centerCandidate);
			}
		}

		/// <summary>
		/// Creates a controller for the selected route, resets it, and copies street width (via
		/// ToInt), street-side matching, turning points and collection point matching from the
		/// toolbar.
		/// </summary>
		private void InitializeCorrectionJob()
		{
			mapMatchingController = new MapMatchingStepwiseController();
			mapMatchingController.Route = SelectedRoute;
			mapMatchingController.ResetController();
			mapMatchingController.StreetWidth = txtStreetWidth.Text.ToInt();
			mapMatchingController.MatchToSideOfStreet = this.cbMatchToSideOfStreet.IsChecked.Value;
			mapMatchingController.CalculateTurningPoints = this.cbInsertTurningPoints.IsChecked.Value;
			mapMatchingController.MatchCollectionPoints = this.tbMatchCollectionPoints.IsChecked.Value;
		}

		/// <summary>
		/// Matching resumes from the given point's index in the controller's route; the reset drops
		/// earlier paths before the recalculation.
		/// </summary>
		private void SetNextStartPoint(PointRoutePoint point)
		{
			try
			{
				int startMatchingIndex = mapMatchingController.Route.IndexOf(point);
				mapMatchingController.StartMatchingPointIndex = startMatchingIndex;
				mapMatchingController.ResetController();
				RecalculateAndDrawMatching();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Fortsetzen des Mattchings", ex);
			}
		}

		/// <summary>
		/// The first resume on a route creates the correction job; later resumes only move its
		/// start point.
		/// </summary>
		private void menuItemResumeMatching_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listPoints.SelectedItem != null)
				{
					if (mapMatchingController == null)
						InitializeCorrectionJob();
					SetNextStartPoint(listPoints.SelectedItem as PointRoutePoint);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Fortsetzen des Mattchings", ex);
			}
		}

		private void menuItemDeletePointsBefore_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With the comment filter on, the grid shows only some of the points, so its index
				// is not the route's.
				var index = selectedRoute.IndexOf(listPoints.SelectedItem as PointRoutePoint);
				// Removes the range returned by GetRange(0, index - 1) in one call, then scrolls
				// the still-selected point into view.
				var points = selectedRoute.GetRange(0, index - 1);
				selectedRoute.RemoveRange(points);

				if (listPoints.SelectedItem != null)
					listPoints.ScrollIntoView(listPoints.SelectedItem);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen der Wegpunkte", ex);
			}
		}

		private void menuItemDeletePointsAfter_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var index = selectedRoute.IndexOf(listPoints.SelectedItem as PointRoutePoint);
				// Removes the range from the point after the selected one, as GetRange returns it,
				// in one call.
				var points = selectedRoute.GetRange(index + 1, selectedRoute.Count - 1);
				selectedRoute.RemoveRange(points);

				if (listPoints.SelectedItem != null)
					listPoints.ScrollIntoView(listPoints.SelectedItem);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen der Wegpunkte", ex);
			}
		}

		private void buttonRenderOptions_MouseDown(object sender, MouseButtonEventArgs e)
		{
			buttonRenderOptions.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Copies the five render flags into the rendering configuration, redraws every active
		/// route and then the highlight; HighlightVisitedPath is not copied, since UpdateHighlight
		/// reads it directly.
		/// </summary>
		private void buttonRenderOptions_Click(object sender, RoutedEventArgs e)
		{
			Impl.Instance.RenderingService.RenderPointRouteConfiguration.RenderLinks = RenderLinks;
			Impl.Instance.RenderingService.RenderPointRouteConfiguration.RenderTurns = RenderTurns;
			Impl.Instance.RenderingService.RenderPointRouteConfiguration.RenderCollectionPointNumbers = RenderCollectionPointNumbers;
			Impl.Instance.RenderingService.RenderPointRouteConfiguration.RenderDriverNotifications = RenderDriverNotifications;
			Impl.Instance.RenderingService.RenderPointRouteConfiguration.RenderTail = RenderTail;
			Impl.Instance.RenderingService.UpdateLayerItems<PointRoute>(Impl.Instance.Resources.GetAllActive<PointRoute>(), true);

			UpdateHighlight();
		}

		/// <summary>
		/// Redraws this control's highlights. With more than one selected row, copies of the
		/// selected points form a blue line. A single selection gives an empty line and only the
		/// focused point is marked in black.
		/// </summary>
		private void UpdateHighlight()
		{
			Impl.Instance.RenderingService.ClearHighlightedLines(this);
			List<PointRoutePoint> points = new List<PointRoutePoint>();
			if (listPoints.SelectedItems.Count > 1)
			{
				points = listPoints.SelectedItems.Cast<PointRoutePoint>().ToList();
			}

			var highlightSelected = new PointRoute();
			points.ForEach(p => highlightSelected.Add(new PointRoutePoint(p)));

			Impl.Instance.RenderingService.SetHighlightedLines(this, new List<PointRoute>(1) { highlightSelected }, System.Drawing.Color.Blue, null, true);
			Impl.Instance.RenderingService.SetHighlightedPoints(this, new List<PointObject>() { this.listPoints.SelectedItem as PointRoutePoint }, System.Drawing.Color.Black, null, null);

			// With visited-path highlighting on, the points that GetRange(0, ix) returns from the
			// focused point's own route are drawn as a second line, in the configured color and
			// thickness.
			if (HighlightVisitedPath)
			{
				var selected = this.listPoints.SelectedItem as PointRoutePoint;
				if (selected != null)
				{
					var highlightVisited = new PointRoute();

					var route = selected.Route;
					int ix = route.IndexOf(selected);
					route.GetRange(0, ix).ForEach(p => highlightVisited.Add(new PointRoutePoint(p)));

					Impl.Instance.RenderingService.SetHighlightedLines(this, new List<PointRoute>(1) { highlightVisited },
						PrisatraLibraryConfiguration.Instance.PointRoutes.VisitedPathColor,
						PrisatraLibraryConfiguration.Instance.PointRoutes.VisitedPathThickness, true);
				}
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised by the Render and HighlightVisitedPath setters so bound menu items follow.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		/// <summary>
		/// Only edits of the comment column are checked: each semicolon is replaced by a comma
		/// before the value is committed, so a;b becomes a,b after the message.
		/// </summary>
		private void listPoints_CellEditEnding(object sender, Microsoft.Windows.Controls.DataGridCellEditEndingEventArgs e)
		{
			if (e.Column == this.columnComment)
			{
				var editBox = e.EditingElement as TextBox;
				if (editBox != null && editBox.Text.Contains(";"))
				{
					MessageBox.Show("Semikolon sind im Kommentar nicht erlaubt und werden durch Komma ersetzt");
					editBox.Text = editBox.Text.Replace(";", ",");
				}
			}
		}

		#region RoutePlayer

		/// <summary>
		/// A right-click closes either context menu if it is still open.
		/// </summary>
		private void listRoutes_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (contextMenuPointRoute.IsOpen)
				contextMenuPointRoute.IsOpen = false;
			if (contextMenuEditState.IsOpen)
				contextMenuEditState.IsOpen = false;
		}

		/// <summary>
		/// Sets the stop flag and polls every 10 ms, up to 100 times or about one second, while the
		/// thread runs. It then aborts a thread still alive, ignores any error and forgets the
		/// played route. Nothing happens if no thread was ever started.
		/// </summary>
		private void StopRoutePlayer()
		{
			if (runningRoutePlayerThread != null)
			{
				int maxIterations = 100;
				int sleepTimeiMs = 10;
				int currentIterations = 0;
				do
				{
					stopRoutePlayer = true;
					++currentIterations;
					Thread.Sleep(sleepTimeiMs);
				}
				while (runningRoutePlayerThread.IsAlive && currentIterations < maxIterations);

				try
				{
					if (runningRoutePlayerThread.IsAlive)
						runningRoutePlayerThread.Abort();
				}
				catch
				{
				}

				runningRouteInPlayer = null;
			}
		}

		private void buttonPlay(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					// Pressing play again for the route already in the player does nothing; any
					// other route first stops the running player.
					if (runningRouteInPlayer == route)
						return;
					StopRoutePlayer();

					runningRouteInPlayer = route;

					stopRoutePlayer = false;
					// Each cycle checks the flag, sleeps for the pause and then advances the grid
					// selection by one row on the UI thread. Past the last row it sets the flag,
					// so the loop ends at its next check.
					runningRoutePlayerThread = new Thread(new ThreadStart(delegate
					{
						while (true)
						{
							if (stopRoutePlayer)
								break;

							// Seconds become whole milliseconds: 1.5 gives 1500 ms and 0.25 gives
							// 250 ms.
							Thread.Sleep((int)(routePlayerPauseLengthInSeconds * 1000));
							this.Dispatcher.Invoke(delegate
							{
								try
								{
									int idx = listPoints.SelectedIndex;
									++idx;
									if (idx >= listPoints.Items.Count)
									{
										stopRoutePlayer = true;
									}
									else
									{
										listPoints.SelectedIndex = idx;
										listPoints.ScrollIntoView(listPoints.SelectedItem);
									}
								}
								catch (Exception ex)
								{
									Log4NetExtensions.GetLogger(this).Error(ex);
								}
							});
						}
					}));
					// A background thread does not keep the process alive when the application
					// closes.
					runningRoutePlayerThread.IsBackground = true;
					runningRoutePlayerThread.Start();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim automatischen Abspielen der Route zum Nachfahren", ex);
			}
		}

		private void buttonStop(object sender, MouseButtonEventArgs e)
		{
			try
			{
				StopRoutePlayer();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Stoppen des automatischen abspielen der Route zum Nachfahren", ex);
			}
		}

		/// <summary>
		/// Parsed on each key release with the current culture; text that does not parse keeps the
		/// previous pause, and the new value applies from the player's next step.
		/// </summary>
		private void txtRoutePlayerPauseLengthInSeconds_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				double val;
				if (double.TryParse(txtRoutePlayerPauseLengthInSeconds.Text, out val))
					routePlayerPauseLengthInSeconds = val;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Setzen des Pausen-Werts", ex);
			}
		}

		#endregion

		/// <summary>
		/// Counts distances between collection points into eleven ranges. They are 50 wide up to
		/// 300, then 300–500, 500–750, 750–1000, 1000–2000, and an open-ended last range capped at
		/// Double.MaxValue. The result is shown in a non-modal box 900 wide.
		/// </summary>
		private void menuItemCollectionPointDistances_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
				{
					var route = listRoutes.SelectedItem as PointRoute;
					var statistics = new CollectionPointDistanceStatistics();
					var bounds = new List<Tuple<double, double>>();
					bounds.Add(new Tuple<double, double>(0, 50));
					bounds.Add(new Tuple<double, double>(50, 100));
					bounds.Add(new Tuple<double, double>(100, 150));
					bounds.Add(new Tuple<double, double>(150, 200));
					bounds.Add(new Tuple<double, double>(200, 250));
					bounds.Add(new Tuple<double, double>(250, 300));
					bounds.Add(new Tuple<double, double>(300, 500));
					bounds.Add(new Tuple<double, double>(500, 750));
					bounds.Add(new Tuple<double, double>(750, 1000));
					bounds.Add(new Tuple<double, double>(1000, 2000));
					bounds.Add(new Tuple<double, double>(2000, Double.MaxValue));
					var histogram = statistics.Calculate(route, bounds);

					var histoGramXui = new HistogramXUI();
					histoGramXui.SelectedObject = histogram;
					new zalnetec.awm.Visuals.ContentBoxXUI("Statistik für Abstände von Sammelstellen", histoGramXui, false)
					{
						Width = 900,
					}.Show();
					// The histogram is updated after the box is shown.
					histoGramXui.UpdateHistogram();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Berechnen der Sammelstellenabstände", ex);
			}
		}

		private void menuItemImportFromCollectionPointFilter_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
				{
					// The filter import dialog is non-modal and gets the route and the map host.
					PointRouteCollectionPointEquipmentFromFilterXUI xui = new PointRouteCollectionPointEquipmentFromFilterXUI(listRoutes.SelectedItem as PointRoute, mapHost);
					xui.Show();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Importieren", ex);
			}
		}

		private void menuItemJumpToFirstCollection_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					// Finds the first point whose type is in PointBaseTypes.Collection, jumps the
					// map to it and selects it in the grid; without one nothing happens.
					var firstCollection = route.FirstOrDefault(p => PointBaseTypes.Collection.Contains(p.Type));
					if (firstCollection != null)
					{
						mapHost.JumpToPlace(firstCollection.Position);
                        listPoints.SelectedItem = firstCollection;
						listPoints.ScrollIntoView(firstCollection);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Springen zur ersten Sammelstelle", ex);
			}
		}

		private void menuItemImportCollectionPointMarkers_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				PointRoute route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					var xui = new PointRouteCollectionPointEquipmentXUI(route);
					xui.Show();
					// The route is redrawn when the non-modal dialog closes; attaching the handler
					// after Show still works because Closed fires later.
					xui.Closed += delegate(object toolSender, EventArgs e1)
					{
						Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(route, true);
					};
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Öffnen des Dialogs", ex);
			}
		}

		private void txtPointSearch_SearchStart()
		{
			try
			{
				if (this.selectedRoute != null)
				{
					var txt = this.txtPointSearch.Text;
					// Searches the shown rows forward only, from the row after the selection (row 0
					// when none is selected), stops at the first match and does not wrap.
					var rows = this.listPoints.Items.OfType<PointRoutePoint>().ToList();
					// string.Contains compares case-sensitively, so only comments with the exact
					// casing match.
					for (var i = this.listPoints.SelectedIndex + 1; i < rows.Count; i++)
						if (rows[i].Comment.Contains(txt))
						{
							listPoints.SelectedIndex = i;
							listPoints.ScrollIntoView(rows[i]);
							break;
						}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Suchen in der Route zum Nachfahren", ex);
			}
		}

		private void buttonEditFunctions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				buttonEditFunctions.ContextMenu.IsOpen = true;
			}
			catch (Exception ex)
			{
				Log4NetExtensions.GetLogger(this).Error(ex);
			}
		}

		private void buttonSpecialPointFunctions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			buttonSpecialPointFunctions.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// The description is changed in memory only and is not saved here.
		/// </summary>
		private void menuItemEditDescription_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var route = this.listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					var dialog = new TextEditXUI();
					dialog.Text = route.Description;
					if (dialog.ShowDialog() == true)
					{
						route.Description = dialog.Text;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Öffnen der Beschreibung der Route", ex);
			}
		}

		private void menuItemExportGpx_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.listRoutes.SelectedItem != null)
				{
					var dialog = new SaveFileDialog();
					dialog.Filter = "*.gpx|GPX-Datei";
					dialog.AddExtension = true;

					// The suggested file name gets .gpx appended to the filename-safe route name.
					dialog.FileName = (this.listRoutes.SelectedItem as PointRoute).Name.ToValidFilename() + ".gpx";

					if (dialog.ShowDialog() == true)
					{
						GpxPointRouteSerializer serializer = new GpxPointRouteSerializer();
						serializer.Write(this.listRoutes.SelectedItem as PointRoute, dialog.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren als GPX", ex);
			}
		}

		private void menuItemResetColor_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var route = listRoutes.SelectedItem as PointRoute;
				if (route != null)
				{
					// Transparent marks a route without its own color; colorBox_MouseDown then
					// offers the configured line color instead.
					route.Color = System.Drawing.Color.Transparent;
					Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(route, true);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		/// <summary>
		/// Reacts only to the left button; the rectangle's Tag holds its route. That route is
		/// selected in the list and the picker opens, and a confirmed color is stored and redrawn.
		/// </summary>
		private void colorBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					var tag = (sender as System.Windows.Shapes.Rectangle).Tag;
					var route = tag as PointRoute;
					if (route != null)
					{
						listRoutes.SelectedItem = route;
						var color = route.Color;
						if (color == System.Drawing.Color.Transparent)
							color = PrisatraLibraryConfiguration.Instance.PointRoutes.LineColor;

						var picker = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser()
						{
							Color = color
						};
						if (WinFormsDialogHelper.ShowDialog(picker, this) == System.Windows.Forms.DialogResult.OK)
						{
							route.Color = picker.Color;
							Impl.Instance.RenderingService.UpdateLayerItem<PointRoute>(route, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ändern der Farbe einer Region", ex);
			}
		}

		private void buttonFilterComments_CheckedChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				// Assigning the same route runs the setter again, which rebuilds the grid source
				// for the new filter state and restores the remembered point.
				this.SelectedRoute = selectedRoute;
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void menuItemReverse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Sorts the selected points by route position, reverses them and reinserts them
				// where the first one stood. Selecting indexes 4, 5 and 7 yields order 7, 5, 4
				// starting at index 4, so a gapped selection becomes contiguous.
				var points = listPoints.SelectedItems.Cast<PointRoutePoint>().OrderBy(p => selectedRoute.IndexOf(p)).ToList();
				if (points.Count <= 1)
					throw new UserErrorException("Sie müssen mindestens zwei Wegpunkte auswählen");

				var pos = selectedRoute.IndexOf(points.First());
				points.Reverse();
				selectedRoute.Remove(points);
				selectedRoute.Insert(pos, points);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void menuItemMerge_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The merge window is non-modal and works on the shared resources.
				PointRouteMergeXUI mergeWindow = new PointRouteMergeXUI(Impl.Instance.Resources);
				mergeWindow.Show();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Route zum Nachfahren verbinden'", ex);
			}
		}

		private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			buttonSpecialFunctions.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// The ignore question is asked before the save dialog, so it is answered even if the save
		/// is then cancelled.
		/// </summary>
		private void menuItemExportCouplink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (listRoutes.SelectedItem != null)
				{
					var route = listRoutes.SelectedItem as PointRoute;
					var dialog = new SaveFileDialog();
					dialog.Filter = "XML-Datei|*.xml";
					dialog.FileName = route.Name.ToValidFilename();

					var ignoreTopAndBottomSection = false;
					if (MessageBox.Show("Wollen Sie Anfahrt und Rückfahrt ignorieren?", "Anfahrt und Rückfahrt ignorieren?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						ignoreTopAndBottomSection = true;

					if (dialog.ShowDialog() == true)
					{
						var serializer = new CouplinkPointRouteSerializer();
						serializer.Write(dialog.FileName, route, ignoreTopAndBottomSection);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Route für Couplink", ex);
			}
		}

		private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				this.buttonExport.ContextMenu.IsOpen = true;
			}
			catch (Exception ex)
			{
				Log4NetExtensions.GetLogger(this).Error(ex);
			}
		}

		/// <summary>
		/// One answer to the ignore question and one folder cover the batch; each active route in
		/// the list is written to the folder as its filename-safe name plus .xml.
		/// </summary>
		private void menuItemBatchExportCouplink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var ignoreTopAndBottomSection = false;
				if (MessageBox.Show("Wollen Sie Anfahrt und Rückfahrt ignorieren?", "Anfahrt und Rückfahrt ignorieren?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					ignoreTopAndBottomSection = true;
				var dialog = new System.Windows.Forms.FolderBrowserDialog();
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var serializer = new CouplinkPointRouteSerializer();

					foreach (var route in this.listRoutes.Items.Cast<PointRoute>().Where(x => x.IsActive).ToList())
					{
						serializer.Write(System.IO.Path.Combine(dialog.SelectedPath, route.Name.ToValidFilename()) + ".xml",
							route, ignoreTopAndBottomSection);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Batch-Export für Couplink", ex);
			}
		}

		/// <summary>
		/// Writes each active route in the list to the chosen folder as a CSV file named after the
		/// route.
		/// </summary>
		private void menuItemBatchExportCsv_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var dialog = new System.Windows.Forms.FolderBrowserDialog();
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					CsvPointRouteSerializer serializer = new CsvPointRouteSerializer();

					foreach (var route in this.listRoutes.Items.Cast<PointRoute>().Where(x => x.IsActive).ToList())
					{
						serializer.Write(System.IO.Path.Combine(dialog.SelectedPath, route.Name.ToValidFilename()) + ".csv",
							route);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Batch-Export als CSV", ex);
			}
		}

		/// <summary>
		/// Builds a tracking from the selected route. It takes the route's tour and name and the
		/// first vehicle in the resources, which is null when there is none. Each point becomes a
		/// tracking waypoint with its position, type and the current time.
		/// </summary>
		private void menuItemConvertToTracking_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				PointRoute selectedRoute = this.listRoutes.SelectedItem as PointRoute;
				if (selectedRoute != null)
				{
					var tracking = new Tracking();
					tracking.Tour = selectedRoute.Tour;
					tracking.Name = selectedRoute.Name;
					tracking.Vehicle = Impl.Instance.Resources.GetAll<Vehicle>().FirstOrDefault();
					foreach (var point in selectedRoute)
					{
						tracking.Add(new TrackingWaypoint()
						{
							Position = point.Position,
							Type = point.Type,
							Time = DateTime.Now
						});
					}
					// Dots are appended until the name is unused: A becomes A., then A.. while
					// those exist.
					while (Impl.Instance.Resources.ExistsAnywhere<Tracking>(tracking.Name))
						tracking.Name = tracking.Name + ".";

					Impl.Instance.Resources.Add<Tracking>(tracking);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		/// <summary>
		/// Writes each active route in the list to the chosen folder as an .nmea file named after
		/// the route.
		/// </summary>
		private void menuItemBatchExportNmea_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var dialog = new System.Windows.Forms.FolderBrowserDialog();
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					NmeaPointRouteSerializer serializer = new NmeaPointRouteSerializer();

					foreach (var route in this.listRoutes.Items.Cast<PointRoute>().Where(x => x.IsActive).ToList())
					{
						serializer.Write(System.IO.Path.Combine(dialog.SelectedPath, route.Name.ToValidFilename()) + ".nmea",
							route);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Batch-Export als NMEA", ex);
			}
		}
	}
}
