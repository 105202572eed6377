/*
 * Produces a map tile by drawing a street-label overlay over a background image fetched from an
 * XYZ tile layer. The constructor prepares both halves: a fetcher whose address is filled in from
 * the tile coordinates, and a nested label request built from the same parent tile, parameters and
 * style. CreateImage starts the label request and the background fetch together, waits for the
 * labels, then composes them onto the background, resized to the configured tile size when needed.
 * When seeding a layer whose data is not stale, only the labels are generated. A fallback renders
 * the tile through a separate request.
 */
namespace NativeInterop
{
  using System;
  using System.Drawing;
  using System.Net;
  using System.Threading;
  using Zennetia.SyraLor;
  using Zennetia.SyraLor.Diagnostics;
  using Zennetia.SyraLor.GeoStream;
  using Zennetia.SyraLor.GeoStream.Server;
  using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;

  internal class StreetLabelOverlayTile : ExternalImageryTileRequest
  {
    private const string XyzUnderlayFolderName = "XyzUnderlay";
    private readonly TileParams _tileParams;
    private readonly XyzLayer _xyzLayer;
    private readonly XyzTileFetcher _imageryFetcher;
    private readonly StreetLabelOverlayRequest _streetLabelRequest;
    private readonly string _baseFolder;
    /// <summary>
    /// This timeout bounds each wait on the nested label request; past one minute the tile request
    /// fails with an exception.
    /// </summary>
    private static readonly TimeSpan StreetLabelTimeout = TimeSpan.FromMinutes(1);

    internal StreetLabelOverlayTile(ITile parentTile, TileParams parameters, ILogger logger,
                                    XyzLayer xyzLayer, MapStyle style)
      : base(parentTile, parameters, logger, xyzLayer, style,
        WorkerPoolType.WaitIntensive)
    {
      _tileParams = parameters;
      _xyzLayer = xyzLayer;

      // The base folder nests the layer name under the underlay folder, and the storage path ends
      // in the layer name.
      _baseFolder = String.Format("{0}/{1}", XyzUnderlayFolderName, xyzLayer.Name);
      _basePath = String.Format("{0}/{1}/{2}/{3}", FolderPrefix, _style.ShortId, DatasetHash,
                                xyzLayer.Name);

      // A display scale of exactly 2 asks the fetcher for the layer's retina address; any other
      // scale uses the plain address.
      _imageryFetcher =
        new XyzTileFetcher(xyzLayer, parameters.X, parameters.Y,
                                    parameters.Zoom, parameters.DisplayScale == 2,
                                    logger);

      // The label request is created once here and reused by each CreateImage call; it is flagged
      // as not primary.
      _streetLabelRequest = new StreetLabelOverlayRequest(parentTile, parameters, logger, style) {
                                                                                                   IsPrimary
                                                                                                     =
                                                                                                     false
                                                                                                 };
    }

    protected override string BaseFolder
    {
      get { return _baseFolder; }
    }

    protected override MapType MapType
    {
      get { return MapType.LocalMap; }
    }

    protected internal override Image CreateImage()
    {
      // The label request is given this request's stats recorder and repository before it is
      // started, so both requests share them.
      _streetLabelRequest.StatsRecorder = StatsRecorder;
      _streetLabelRequest.Repository = Repository;

      // When seeding and ExceedsStaleThreshold reports false for the layer's expiry, the
      // background is not fetched; only the label overlay is generated, and a null image is
      // returned once it finishes.
      if (IsSeedingRequest &&
          !ExceedsStaleThreshold(_xyzLayer.Expiry))
      {
        // The callback is empty, so completion is observed only through the wait handle.
        WaitHandle handle = Tile.BeginServiceTileCore(
          result => { },
          _streetLabelRequest).AsyncWaitHandle;

        if (!handle.WaitOne(StreetLabelTimeout))
        {
          throw new Exception(
            String.Format(
              "Timed out waiting for street label overlay tile. Failing seeding tile request for {0}",
              RequestKey));
        }

        return null;
      }
      else
      {
        WaitHandle handle = Tile.BeginServiceTileCore(
          result => { },
          _streetLabelRequest).AsyncWaitHandle;

        using (CancellationTokenSource cts = new CancellationTokenSource())
        {
          // The background fetch starts before the wait on the labels, so both run concurrently;
          // the token lets the fetch be cancelled if no overlay is produced.
          var fetchResult = _imageryFetcher.BeginFetch(cts.Token);
          if (!handle.WaitOne(StreetLabelTimeout))
          {
            throw new Exception(String.Format(
              "Timed out waiting for street label overlay tile. Failing tile request for {0}", RequestKey));
          }

          // The label request's response state is read only after its wait handle has signalled.
          TileResponseState responseData = _streetLabelRequest.responseState;

          // Any status other than OK fails the tile, using the response body as the exception
          // message.
          if (responseData.StatusCode != HttpStatusCode.OK)
          {
            throw new Exception(responseData.Body);
          }

          Image labelOverlay;
          RasterImage streetLabelsRasterImage = responseData.TileImage as RasterImage;
          if (streetLabelsRasterImage != null)
          {
            labelOverlay = streetLabelsRasterImage.Image;
          }
          else
          {
            //no street label overlay tile was created, cancel the external image request
            cts.Cancel();
            throw new Exception(String.Format("Street label overlay generation failed for {0}", RequestKey));
          }

          // EndFetch waits for the background download to finish and returns its response.
          ExternalImageryResponse backgroundImageResponse = _imageryFetcher.EndFetch(fetchResult);

          // The tile's expiry is derived by GetExpiry from the background response and the layer.
          Expiry = GetExpiry(backgroundImageResponse, _xyzLayer);

          Image backgroundTile = backgroundImageResponse.Image;
          Image outputImage;

          // Only the height is compared with the tile size. With a tile size of 256 and a
          // 512-pixel background, a new 256 by 256 bitmap is created and the background is scaled
          // into it. The background is then disposed, and the labels are drawn on top.
          if (_tileParams.TileSize != backgroundTile.Height)
          {
            using (Image oversizedBackgroundTile = backgroundTile)
            {
              outputImage = ImageFactory.CreateBitmap(_tileParams.TileSize, _tileParams.TileSize);

              using (var graphics = Graphics.FromImage(outputImage))
              {
                //cut the base tile down to size
                ExternalImageryTileRequest.DrawScaled(graphics, oversizedBackgroundTile, _tileParams.TileSize);
                graphics.DrawImageUnscaled(labelOverlay, new Point(0, 0));
              }
            }
          }
          else
          {
            // When the sizes match, the labels are drawn straight onto the fetched image, which is
            // returned without a copy.
            outputImage = backgroundTile;
            using (var graphics = Graphics.FromImage(outputImage))
            {
              graphics.DrawImageUnscaled(labelOverlay, new Point(0, 0));
            }
          }

          return outputImage;
        }
      }
    }

    protected internal override ITileImage CreateFallbackImage()
    {
      // The fallback request reuses this request's page, parameters, logger, style, repository and
      // stats recorder.
      GBMapTileRequest tr = new GBMapTileRequest(Page,
                                                 Parameters,
                                                 Logger, _style) {
                                                                   Repository
                                                                     =
                                                                     Repository,
                                                                   StatsRecorder
                                                                     = StatsRecorder
                                                                 };

      WaitHandle handle = Tile.BeginServiceTileCore(
        result => { },
        tr).AsyncWaitHandle;
      // Unlike the label waits, this wait has no timeout and blocks until the fallback request
      // completes.
      handle.WaitOne();

      TileResponseState responseData = tr.responseState;

      return responseData.TileImage;
    }
  }
}
