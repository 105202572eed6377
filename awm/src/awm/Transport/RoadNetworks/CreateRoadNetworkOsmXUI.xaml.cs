/*
 * Builds a new road network, or updates an existing one, from OpenStreetMap relations selected by
 * ID. The constructor fills default values and prepares the map. Searching or drawing puts
 * relation IDs into the semicolon-separated ID box and downloads and draws each region on a
 * background thread. Generating validates the box and the options, fetches the OSM network and
 * imports it off the UI thread, then writes change counts to the output box. The ID box text and
 * _renderedRegions are the state shared between drawing and generating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Controls;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Gis.OpenStreetMaps;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using OpenStreetMaps.Model;
using OpenStreetMaps.Services;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.Road_Network.Objects.Osm;
using zalnetec.awm.Transport.RoadNetworks.Creation;
using zalnetec.awm.Transport.RoadNetworks.Creation.OSM;
using zalnetec.awm.Transport.RoadNetworks.Creation.OSM.Models;

namespace zalnetec.awm.Transport.RoadNetworks
{
	public partial class CreateRoadNetworkOsmXUI
	{
		/// <summary>
		/// Draws regions as layer items on MapView; it is bound in the constructor only after the
		/// map has been created.
		/// </summary>
		private readonly EsriRenderingService _renderingService;
		/// <summary>
		/// Tracks the regions drawn so far, so a redraw can remove them from the layer before
		/// drawing again.
		/// </summary>
		private List<GeographicRegion> _renderedRegions = new List<GeographicRegion>();
		private readonly OsmRoadNetworkService _osmRoadNetworkService = new OsmRoadNetworkService();
		/// <summary>
		/// Null means a new network is created; otherwise this network is handed to
		/// ImportRoadNetwork to be updated.
		/// </summary>
		private readonly RoadNetwork _roadNetwork;

		public CreateRoadNetworkOsmXUI(RoadNetwork roadNetwork = null)
		{
			InitializeComponent();
			_roadNetwork = roadNetwork;

			// The default name uses the current minute, so opening the window at 14:07 suggests
			// "Streckennetz 7".
			textRoadNetworkName.Text = _roadNetwork != null ? _roadNetwork.Name : $"Streckennetz {DateTime.Now.Minute}";
			if (_roadNetwork != null)
			{
				Title = "Streckennetz '" + _roadNetwork.Name + "' mittels OSM aktualisieren";
				textRoadNetworkName.IsEnabled = false;
			}

			// Only the road size is prefilled here; the anchor node distance is taken from
			// configuration at generation time and cannot be changed in the window.
			textRoadSize.Text = PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize.ToString();

			MapView.Map = new Map();
			// The basemap is set only when this enum value exists in the loaded runtime.
			if (Enum.IsDefined(typeof(BasemapStyle), (BasemapStyle)101))
			{
				MapView.Map.Basemap = new Basemap((BasemapStyle)101)
				{
					Name = MapXUI.MapStyle.OsmStandard.ToString()
				};
			}

			// The rendering service needs the UI dispatcher because regions are added from
			// background threads.
			_renderingService = new EsriRenderingService(Application.Current.Dispatcher);
			_renderingService.Initialize(null, MapView);

			// The initial viewpoint is set only when the configured longitude and latitude give a
			// valid position; otherwise the map keeps its default view.
			if (new PointObject(new MapPoint(
				PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude,
				PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude)).Position.IsReallyValid())
			{
				// The viewpoint is set through the dispatcher from a separate thread rather than
				// directly in the constructor.
				new Thread(() =>
				{
					Dispatcher.Invoke(() =>
					{
						MapView.SetViewpointAsync(new Viewpoint(
							new MapPoint(
								PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude,
								PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude),
							PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale));
					});
				}).Start();
			}
		}

		/// <summary>
		/// Generation runs in stages: validate the inputs, build the DTO, fetch the OSM network,
		/// import it, then report the changes.
		/// </summary>
		private async void buttonGenerate_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// The button stays disabled for the whole run and is re-enabled in finally, also after
			// the early returns, so a second click cannot start another generation while one is
			// running.
			buttonGenerate.IsEnabled = false;

			try
			{
				// create OsmRoadNetwork
				var roadNetworkName = textRoadNetworkName.Text.Trim();
				if (string.IsNullOrEmpty(roadNetworkName))
				{
					MessageBox.Show("Es muss ein Name für das Streckennetz angegeben werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				// Empty and duplicate IDs are dropped before validation, so "1;;1" gives one ID.
				var osmRelationIds = textRegionIds.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(relationId => relationId.Trim())
					.Where(relationId => relationId.Length > 0)
					.Distinct()
					.ToList();
				if (osmRelationIds.Count == 0)
				{
					MessageBox.Show("Es muss mindestens eine OSM-Region-ID angegeben werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				// NumberStyles.None rejects signs, spaces and separators; zero is also rejected,
				// so only positive integers pass.
				var invalidRelationId = osmRelationIds.FirstOrDefault(relationId => !long.TryParse(relationId, NumberStyles.None, CultureInfo.InvariantCulture, out var parsedValue) || parsedValue == 0);
				if (invalidRelationId != null)
				{
					MessageBox.Show($"Die OSM-Region-ID '{invalidRelationId}' ist ungültig. Es sind nur positive ganze Zahlen erlaubt, mehrere IDs müssen mit ';' getrennt werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				// Check if RoadNetwork exists with this name
				var roadNetwork = Impl.Instance.Resources.GetRoadNetwork(roadNetworkName, true);
				// A name clash matters only when creating; when updating, the name field is
				// disabled and holds the existing name.
				if (_roadNetwork == null && roadNetwork != null)
				{
					MessageBox.Show("Der eingegebene Name ist bereits in Verwendung. Bitte geben Sie einen anderen Namen ein!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				var roadSize = textRoadSize.Text.ToInt();
				var anchorNodeDistance = PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance;
				var minDistanceBetweenNodes = textMinNodeDistance.Text.ToInt();

				var dto = new OsmGenerateRoadNetworkDto
				{
					RoadSize = roadSize,
					AnchorNodeDistance = anchorNodeDistance,
					MinDistanceBetweenNodes = minDistanceBetweenNodes,
					OsmRelationIds = osmRelationIds,

					SplitLoops = cbSplitLoops.IsChecked.GetValueOrDefault(),
					SplitMulticonnections = cbSplitMulticonnections.IsChecked.GetValueOrDefault(),
					MergeArcs = cbMergeArcs.IsChecked.GetValueOrDefault(),

					StreetTypesToInclude = new OsmStreetTypes
					{
						Motorway = cbIncludeMotorway.IsChecked.GetValueOrDefault(),
						Trunk = cbIncludeTrunk.IsChecked.GetValueOrDefault(),

						Primary = cbIncludePrimary.IsChecked.GetValueOrDefault(),
						Secondary = cbIncludeSecondary.IsChecked.GetValueOrDefault(),
						Tertiary = cbIncludeTertiary.IsChecked.GetValueOrDefault(),

						Residential = cbIncludeResidential.IsChecked.GetValueOrDefault(),
						Service = cbIncludeService.IsChecked.GetValueOrDefault(),

						Pedestrian = cbIncludePedestrian.IsChecked.GetValueOrDefault(),
					},

					IncludeAltitude = cbIncludeAltitude.IsChecked.GetValueOrDefault(),
				};

				// Status bar output comes from the same service instance that fetches and imports,
				// so its messages appear during both steps.
				statusBar.VerboseImplementation = _osmRoadNetworkService;

				// The fetch must finish first because its result is the input to the import.
				var osmRoadNetwork = await _osmRoadNetworkService.GetOsmRoadNetwork(dto);
				var importModel = new ImportFromOsmModel
				{
					RoadNetworkName = roadNetworkName
				};

				// The import runs off the UI thread; DisplayChanges reaches the UI through
				// Dispatcher.Invoke.
				var changes = await Task.Run(() => _osmRoadNetworkService.ImportRoadNetwork(osmRoadNetwork, _roadNetwork, importModel));
				DisplayChanges(changes);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Fehler beim Generieren des Streckennetzes", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				buttonGenerate.IsEnabled = true;
			}
		}

        /// <summary>
        /// Called after the import finishes; messages go through DisplayMessage, which marshals to
        /// the UI thread.
        /// </summary>
        private void DisplayChanges(RoadNetworkImportChanges changes)
		{
			// With no changes a single message is written; otherwise the three counts are written.
			if (!changes.Any())
			{
				DisplayMessage("Keine Änderungen am Streckennetz gefunden");
				return;
			}

			DisplayMessage($"Neue oder geänderte Streckenabschnitte: {changes.ArcsToSave.Count}");
			DisplayMessage($"Entfernte Streckenabschnitte: {changes.RemovedArcs.Count}");
			DisplayMessage($"Neue Kreuzungen: {changes.CreatedIntersections.Count}");
		}

		/// <summary>
		/// The search result goes straight to RenderRegion, which reports a non-positive ID as "not
		/// found".
		/// </summary>
		private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var osm = new OsmRequest(Impl.UserAgent);
			var result = osm.GetRelationId(txtSearch.Text.Trim());

			RenderRegion(result);
		}

		private void buttonDrawRegionIds_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Redrawing replaces all regions drawn before and rebuilds the ID box from the parsed
			// IDs, dropping text that does not parse.
			_renderingService.RemoveLayerItems(_renderedRegions);
			_renderedRegions = new List<GeographicRegion>();

			// Parsing here is more lenient than during generation. For example, "12;abc;12" draws
			// region 12 once and leaves "12" in the box, because RenderRegion skips an ID that is
			// already listed.
			var relationIds = textRegionIds.Text.Split(';');
			textRegionIds.Text = "";

			foreach (var relationIdText in relationIds)
			{
				if (long.TryParse(relationIdText, out var relationId))
				{
					RenderRegion(relationId);
				}
			}
		}

		/// <summary>
		/// Each message is appended on the UI thread, so background threads and OSM message events
		/// can call this directly.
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
		/// Adds the ID to the box if it is new, then downloads and draws the region on a separate
		/// thread; an ID already in the box is reported again but not redrawn.
		/// </summary>
		private void RenderRegion(long relationId)
		{
			try
			{
				// A non-positive ID means the search found no region.
				if (relationId > 0)
				{
					bool renderNew = true;
					// With "5" in the box and ID 7, the box becomes "5;7"; with "5;7" and ID 7,
					// nothing is added.
					if (String.IsNullOrEmpty(textRegionIds.Text))
					{
						textRegionIds.Text = relationId.ToString();
					}
					else if (!textRegionIds.Text.Split(';').Contains(relationId.ToString()))
					{
						textRegionIds.Text += ";" + relationId.ToString();
					}
					else
					{
						// IDs already in the box are reported but not drawn again.
						renderNew = false;
					}

					DisplayMessage("Region mit Relation-Id " + relationId + " gefunden");

					if (renderNew)
					{
						// Download and conversion run on a background thread; errors go to the UI
						// through the dispatcher.
						new Thread(async () =>
						{
							try
							{
								var osm = new OsmRequest(Impl.UserAgent);
								// Progress messages from the request are forwarded to the output
								// box.
								osm.Message += DisplayMessage;
								Relation relation = osm.GetRelation(relationId);

								var converter = new OsmRelationToGeographicRegionConverter();
								var region = await converter.Convert(relation.Id);

								// The region is recorded before it is drawn, so the next redraw
								// removes it from the layer.
								_renderedRegions.Add(region);

								_renderingService.UpdateLayerItem(region, true);
								region.IsActive = true;

								DisplayMessage("Region auf Karte dargestellt");

								// The zoom to the region's extent is marshalled to the UI thread
								// because this code runs on the background thread.
								Dispatcher.Invoke(() =>
								{
									MapView.SetViewpointGeometryAsync(region.Extent, 50);
								});
							}
							catch (Exception ex)
							{
								Dispatcher.Invoke(() =>
								{
									ExceptionXUI.Show("Fehler beim Herunterladen der OSM-Daten", ex);
								});
							}
						}).Start();
					}
				}
				else
				{
					DisplayMessage("Zu diesem Suchbegriff konnte leider keine Region gefunden werden");
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Suchen der Region", ex);
			}
		}

        /// <summary>
        /// Exposes the map control that the constructor and the rendering service work with.
        /// </summary>
        public MapView MapView
        {
            get { return mapView; }
        }
    }
}
