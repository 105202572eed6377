/*
 * Builds ArcGIS Runtime graphics for collection points, scenario links, road-network nodes and
 * arcs, and re-renders route and tracking overlays when their configuration changes. The
 * collection-point renderers share one pattern: each takes a list of existing graphics and a
 * running index, obtains a graphic at that index through GetGraphic, puts graphics reported as new
 * into a ConcurrentBag, and returns the index past the last graphic it used, so several renderers
 * can fill one list in sequence. RenderCollectionPointType, RenderNode and RenderArc instead write
 * into a graphic they are handed, and skip all work unless forced or the object carries a dirty
 * flag. RenderArc also reads and fills the shared drawnArcs map so that an arc and its reverse get
 * only one speed label.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Mapping;
using zalnetec.awm.ArcGis;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using CollectionPoint = zalnetec.awm.Waste.CollectionPoints.CollectionPoint;
using MapPoint = zalnetec.awm.ArcGis.Objects.MapPoint;
using Node = zalnetec.awm.Transport.Node;
using Polyline = zalnetec.awm.ArcGis.Objects.Polyline;

namespace zalnetec.awm.Maps.Rendering {
  public partial class EsriRenderingService {
    /// <summary>
    /// Re-renders, in parallel, every overlay whose key is an ArcRoute; unlike the tracking and
    /// point-route handlers below, it passes false as the last UpdateOverlay argument.
    /// </summary>
    private void HandleArcRouteConfigChanged(object sender, PropertyChangedEventArgs args) {
      Parallel.ForEach(overlays.Where(k => k.Key is ArcRoute), kvp => { UpdateOverlay(kvp.Key, kvp.Value, false); });
    }

    /// <summary>
    /// Same parallel re-render for overlays keyed by a Tracking, passing true.
    /// </summary>
    private void HandleTrackingConfigChanged(object sender, PropertyChangedEventArgs e) {
      Parallel.ForEach(overlays.Where(k => k.Key is Tracking), kvp => { UpdateOverlay(kvp.Key, kvp.Value, true); });
    }

    /// <summary>
    /// Same parallel re-render for overlays keyed by a PointRoute, passing true.
    /// </summary>
    private void HandlePointRouteConfigChanged(object sender, PropertyChangedEventArgs e) {
      Parallel.ForEach(overlays.Where(k => k.Key is PointRoute), kvp => { UpdateOverlay(kvp.Key, kvp.Value, true); });
    }


    /// <summary>
    /// Adds at most one text label listing the distinct collections-per-year values of the vats
    /// whose fraction equals, or lies in the hierarchy of, the selected cluster's first fraction,
    /// sorted ascending. Example: matching vats with 52, 26 and 52 give the label "26,52". With no
    /// first fraction, no vats or no match, no graphic is used and the index comes back unchanged.
    /// </summary>
    private int RenderCollectionsPerYear(CollectionPoint collectionPoint, MapPoint location,
                                         ConcurrentBag<Graphic> newGraphics, IList<Graphic> graphics, int graphicIndex) {
      if (RenderClusterSetConfiguration.SelectedCluster.FirstFraction != null && collectionPoint.Vats.Count > 0) {
        var relevantCollectionVats = collectionPoint.Vats
                                                    .Where(v
                                                        => FractionHelper.IsEqualOrInHierarchy(v.Fraction,
                                                               RenderClusterSetConfiguration.SelectedCluster
                                                                                            .FirstFraction))
                                                    .Select(v => v.CollectionsPerYear).Distinct().OrderBy(number => number)
                                                    .ToList();
        var label = string.Join(",", relevantCollectionVats);

        // An empty label means no vat matched; skipping here keeps the index from advancing for a
        // label that would show nothing.
        if (!string.IsNullOrEmpty(label)) {
          // Post-increment: the graphic at the current index is filled and the returned index
          // points just past it.
          var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);

          if (newGraphic) {
            newGraphics.Add(graphic);
          }

          // ZIndex 100 keeps labels above the markers (12) and link graphics (10 and 11) drawn in
          // this file.
          graphic.ZIndex = 100;
          graphic.Geometry = location;
          graphic.Symbol = new TextSymbol(label, Color.Black, 10,
                                          Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right,
                                          Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom) {
                                            BackgroundColor = Color.White,
                                            OffsetX = 10
                                          };
        }
      }

      return graphicIndex;
    }

    /// <summary>
    /// Counts the vats matching the selected cluster's first fraction per volume and labels them as
    /// count and litres, ordered by volume. Example: matching vats of 240, 240 and 1100 give "2x
    /// 240L,1x 1100L". As above, no match uses no graphic.
    /// </summary>
    private int RenderBins(CollectionPoint collectionPoint, MapPoint location, ConcurrentBag<Graphic> newGraphics,
                           IList<Graphic> graphics, int graphicIndex) {
      if (RenderClusterSetConfiguration.SelectedCluster.FirstFraction != null && collectionPoint.Vats.Count > 0) {
        var volumeCounts = new Dictionary<int, int>();
        foreach (var collectionVat in collectionPoint.Vats) {
          if (FractionHelper.IsEqualOrInHierarchy(collectionVat.Fraction,
                                                  RenderClusterSetConfiguration.SelectedCluster.FirstFraction)) {
            // The first vat of a volume creates its entry at zero, so the increment below works
            // for every vat.
            if (!volumeCounts.ContainsKey(collectionVat.Volume)) {
              volumeCounts.Add(collectionVat.Volume, 0);
            }

            volumeCounts[collectionVat.Volume]++;
          }
        }

        var label = string.Join(",",
                                volumeCounts.OrderBy(kvp => kvp.Key)
                                            .Select(kvp => string.Format("{0}x {1}L", kvp.Value, kvp.Key)));

        if (!string.IsNullOrEmpty(label)) {
          var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);

          if (newGraphic) {
            newGraphics.Add(graphic);
          }

          graphic.ZIndex = 100;
          graphic.Geometry = location;
          // OffsetY 15 shifts this label from the collections-per-year label, which shares the
          // same location, alignment and OffsetX but has no vertical offset, so both stay
          // readable.
          graphic.Symbol = new TextSymbol(label, Color.Black, 10,
                                          Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right,
                                          Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom) {
                                            BackgroundColor = Color.White, OffsetX = 10, OffsetY = 15
                                          };
        }
      }

      return graphicIndex;
    }


    /// <summary>
    /// Picks one of five marker layouts and returns the advanced index; the layouts use one graphic
    /// each, except the last, which uses one per assigned cluster.
    /// </summary>
    private int RenderCollectionPoint(CollectionPoint collectionPoint, MapPoint location, Cluster renderedCluster,
                                      IList<Cluster> assignedClusters,
                                      ConcurrentBag<Graphic> newGraphics, IList<Graphic> graphics, int graphicIndex) {
      // Type icons take precedence over every cluster-colour option.
      if (RenderClusterSetConfiguration.RenderCollectionPointTypeIcons) {
        var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);
        if (newGraphic) {
          newGraphics.Add(graphic);
        }

        // forceUpdate is true so the dirty-flag shortcut in RenderCollectionPointType is bypassed
        // and the graphic always receives a symbol and geometry.
        RenderCollectionPointType(collectionPoint, location, graphic, true);
        graphic.ZIndex = 12;
      }
      else {
        var size = PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSize;

        // Points without assigned clusters get a half-size circle in the rendered cluster's
        // colour, or black when there is no rendered cluster.
        if (assignedClusters == null || assignedClusters.Count == 0) {
          var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);
          if (newGraphic) {
            newGraphics.Add(graphic);
          }

          graphic.ZIndex = 12;
          graphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, renderedCluster?.Color ?? Color.Black,
                                                  size / 2d);
          graphic.Geometry = location;
        }
        else if (RenderClusterSetConfiguration.RenderAllClustersInOneColor) {
          var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);
          if (newGraphic) {
            newGraphics.Add(graphic);
          }

          graphic.ZIndex = 12;
          graphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Green, size);
          graphic.Geometry = location;
        }
        else if (!RenderClusterSetConfiguration.RenderAllAssignedClusterColors && renderedCluster != null) {
          var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);
          if (newGraphic) {
            newGraphics.Add(graphic);
          }

          graphic.ZIndex = 12;
          graphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, renderedCluster.Color, size);
          graphic.Geometry = location;
        }
        else {
          // Render a marker for each assigned cluster turned by the calculated angle
          var angle = 2 * Math.PI / assignedClusters.Count;
          for (var clusterIndex = 0; clusterIndex < assignedClusters.Count; clusterIndex++) {
            var color = assignedClusters[clusterIndex].Color;
            var (graphic, newGraphic) = GetGraphic(graphics, graphicIndex++);
            if (newGraphic) {
              newGraphics.Add(graphic);
            }

            graphic.ZIndex = 12;
            graphic.Symbol = new SimpleMarkerSymbol((SimpleMarkerSymbolStyle)PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSymbolStyle,
                                                    color, size) {
                               Angle = angle * 180 / Math.PI * clusterIndex, OffsetY = -size / 2d
                             };
            graphic.Geometry = location;
          }
        }
      }

      return graphicIndex;
    }


    /// <summary>
    /// Writes a marker for the point's type into the given graphic, falling back to a blue
    /// question-mark type when the point has none.
    /// </summary>
    private void RenderCollectionPointType(CollectionPoint collectionPoint, MapPoint location, Graphic graphic,
                                           bool forceUpdate = false) {
      // Without forceUpdate, a clean point is still redrawn when its type is dirty; it returns
      // only when the type is missing or clean as well.
      if (!forceUpdate && !collectionPoint.IsDirty) {
        if (collectionPoint.Type == null || (collectionPoint.Type != null && !collectionPoint.Type.IsDirty)) {
          return;
        }
      }

      // For the QuestionMark icon the colour and size of this fallback are not used, since that
      // case builds a picture symbol from an embedded image.
      var defaultType = new CollectionPointType {
                          Color = Color.Blue,
                          Size = 10,
                          Icon = CollectionPointTypeIcon.QuestionMark
                        };
      var type = collectionPoint.Type ?? defaultType;

      Symbol symbol;
      // Outline-only variants use a transparent fill with a 3-wide outline in the type colour; the
      // TriangleTop variants are the triangle turned by 180 degrees.
      switch (type.Icon) {
        case CollectionPointTypeIcon.Circle:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, type.Color, type.Size);
          break;
        case CollectionPointTypeIcon.Ring:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Transparent, type.Size) {
                                            Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, type.Color, 3)
                                          };
          break;
        case CollectionPointTypeIcon.Square:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Square, Color.Transparent, type.Size) {
                                            Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, type.Color, 3)
                                          };
          break;
        case CollectionPointTypeIcon.SquareFilled:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Square, type.Color, type.Size);
          break;
        case CollectionPointTypeIcon.Triangle:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Triangle, Color.Transparent, type.Size) {
                                            Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, type.Color, 3)
                                          };
          break;
        case CollectionPointTypeIcon.TriangleFilled:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Triangle, type.Color, type.Size);
          break;
        case CollectionPointTypeIcon.TriangleTop:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Triangle, Color.Transparent, type.Size) {
                                            Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, type.Color, 3),
                                            Angle = 180
                                          };
          break;
        case CollectionPointTypeIcon.TriangleTopFilled:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Triangle, type.Color, type.Size) {
                                            Angle = 180
                                          };
          break;
        case CollectionPointTypeIcon.Cross:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Cross, type.Color, type.Size);
          break;
        case CollectionPointTypeIcon.Chequer:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Diamond, Color.Transparent, type.Size) {
                                            Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, type.Color, 3)
                                          };
          break;
        case CollectionPointTypeIcon.ChequerFilled:
          symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Diamond, type.Color, type.Size);
          break;
        case CollectionPointTypeIcon.QuestionMark:
          symbol = new PictureMarkerSymbol(
              ArcGisHelper.GetImageFromResources("zalnetec.awm.icons.embedded.question-mark@16x16.png"));
          break;
        default:
          // Any icon value without a case throws before the graphic is touched.
          throw new ArgumentOutOfRangeException();
      }

      graphic.ZIndex = 12;
      graphic.Symbol = symbol;
      graphic.Geometry = location;
    }

    /// <summary>
    /// For each link node the scenario returns for this point, uses two graphics: a waypoint marker
    /// at the link node and a line from it to the collection point. Example: three link nodes
    /// advance the index by six.
    /// </summary>
    private int RenderLinkNode(CollectionPoint collectionPoint, MapPoint location, Scenario scenario,
                               ConcurrentBag<Graphic> newGraphics, IList<Graphic> graphics, int graphicIndex) {
      var size = PrisatraLibraryConfiguration.Instance.Scenarios.WaypointRendering.Size;
      foreach (var link in scenario.GetLinkNodes(collectionPoint)) {
        var polyline = new Polyline(new List<MapPoint> { link.Location, location });

        var (linkGraphic, linkGraphicNew) = GetGraphic(graphics, graphicIndex++);
        if (linkGraphicNew) {
          newGraphics.Add(linkGraphic);
        }

        // The marker sits above its line (11 over 10) and below the collection-point markers at
        // 12.
        linkGraphic.ZIndex = 11;
        linkGraphic.Geometry = link.Location;
        linkGraphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle,
                                                    PrisatraLibraryConfiguration.Instance.Scenarios.WaypointRendering.Color,
                                                    size);

        var (polylineGraphic, polylineGraphicNew) = GetGraphic(graphics, graphicIndex++);
        if (polylineGraphicNew) {
          newGraphics.Add(polylineGraphic);
        }

        polylineGraphic.ZIndex = 10;
        polylineGraphic.Geometry = polyline;
        polylineGraphic.Symbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, PrisatraLibraryConfiguration.Instance.Scenarios.LineColor,
                                                      PrisatraLibraryConfiguration.Instance.Scenarios.LineThickness);
      }

      return graphicIndex;
    }

    /// <summary>
    /// Writes the node's symbol and position into the graphic; without forceUpdate a clean node
    /// leaves the graphic unchanged.
    /// </summary>
    private void RenderNode(Node node, Graphic graphic, Symbol symbol, bool forceUpdate = false) {
      if (!forceUpdate && !node.IsDirty) {
        return;
      }

      if (RenderRoadNetworkConfiguration.RenderComments && node.HasComment) {
        var commentSymbol = new TextSymbol(node.Comment, Color.Black, 10,
                                           Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right,
                                           Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom) {
                              BackgroundColor = Color.White, OffsetX = 10
                            };

        // The comment text is combined with the node symbol into one composite symbol, so a single
        // graphic shows both.
        symbol = new CompositeSymbol(new[] { symbol, commentSymbol });
      }

      // Longitude is passed as x and latitude as y.
      var location = new MapPoint(node.Longitude, node.Latitude);
      graphic.Geometry = location;
      graphic.Symbol = symbol;
    }

    /// <summary>
    /// Builds the arc's line symbol from its flags and writes it and the arc's node path into the
    /// graphic.
    /// </summary>
    private void RenderArc(Arc arc, Graphic graphic, RoadNetworkConfiguration configuration, bool forceUpdate = false) {
      // Only draw, when dirty flags are set
      if (!forceUpdate && !arc.IsDirty && !arc.HasDirtyComponents) {
        return;
      }

      // The arc is drawn always
      var lineColor = arc.Type == ArcType.BothSides
                        ? configuration.LineColorBothSides
                        : configuration.LineColorRightSide;
      // A disabled arc gets the disabled colour whatever its side type.
      if (arc.IsDisabled) {
        lineColor = configuration.LineColorDisabled;
      }

      var lineThickness = configuration.LineThickness;

      if (arc.IsPreferred) {
        lineThickness = configuration.PreferredLineThickness;
      }

      var lineStyle = SimpleLineSymbolStyle.Solid;
      var markerStyle = SimpleLineSymbolMarkerStyle.None;
      var markerPlacement = SimpleLineSymbolMarkerPlacement.BeginAndEnd;

      // Style rules apply in order, so a one-way arc shows long dashes with an end arrow even when
      // it is also backwards-preferred.
      if (arc.IsBackwardsPreferred) {
        lineStyle = SimpleLineSymbolStyle.Dot;
      }

      if (arc.IsOneway) {
        lineStyle = SimpleLineSymbolStyle.LongDash;
        markerStyle = SimpleLineSymbolMarkerStyle.Arrow;
        markerPlacement = SimpleLineSymbolMarkerPlacement.End;
      }

      Symbol symbol = new SimpleLineSymbol(lineStyle, lineColor, lineThickness) {
                        MarkerStyle = markerStyle,
                        MarkerPlacement = markerPlacement
                      };

      // The projection is lazy; the node positions are read only when the polyline is built below.
      var arcPoints = arc.GetAllNodes().Select(n => new MapPoint(n.Longitude, n.Latitude));

      // Once an arc or its reverse is in drawnArcs, later renders of either one skip the label, so
      // a two-way street carries a single speed text.
      if (RenderRoadNetworkConfiguration.RenderSpeeds && !drawnArcs.ContainsKey(arc) &&
          (arc.Reverse == null || !drawnArcs.ContainsKey(arc.Reverse))) {
        // We draw both arcs separately and therefore need to identify already drawn arcs
        var speedSymbol = new TextSymbol($"S: {arc.AvgSpeedCollection} V: {arc.AvgSpeedConnection} F: {arc.AvgSpeedTransfer}", Color.Black, 10, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Left, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom);
        symbol = new CompositeSymbol(new [] {symbol, speedSymbol});
        // Both directions are recorded, so the reverse arc finds itself in the map when it is
        // rendered.
        drawnArcs.TryAdd(arc, arc);
        if (arc.Reverse != null) {
          drawnArcs.TryAdd(arc.Reverse, arc.Reverse);
        }
      }

      // The polyline follows every node of the arc in GetAllNodes order, not just its two ends.
      graphic.Geometry = new Polyline(arcPoints);
      graphic.Symbol = symbol;
    }
  }
}
