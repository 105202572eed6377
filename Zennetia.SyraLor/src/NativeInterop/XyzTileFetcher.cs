namespace NativeInterop
{
  using System;
  using System.Text;
  using System.Threading;
  using Zennetia.SyraLor.Diagnostics;
  using Zennetia.SyraLor.GeoStream.Server;
  using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;

  /// <summary>
  /// Fetches one XYZ imagery tile from a layer's URL template.
  /// </summary>
  internal class XyzTileFetcher
  {
    private readonly ExternalImageryRequest _request;

    public XyzTileFetcher(XyzLayer xyzLayer, int x, int y, int zoom, bool isRetinaTile, ILogger logger)
    {
      StringBuilder url = new StringBuilder();
      // OriginalString keeps the template placeholders as written, so the replacements below can
      // find them. A layer without a retina address serves its normal tiles, which are rescaled.
      url.Append(isRetinaTile && xyzLayer.RetinaUrl != null ? xyzLayer.RetinaUrl.OriginalString : xyzLayer.Url.OriginalString);

      // Substitutes tile coordinates, e.g. zoom 3, x 5, y 2 turns ".../{z}/{x}/{y}.png" into
      // ".../3/5/2.png".
      url = url.Replace("{z}", zoom.ToString()).Replace("{x}", x.ToString()).Replace("{y}", y.ToString());

      _request = new ExternalImageryRequest(new Uri(url.ToString()), xyzLayer, logger, null);
    }

    public IAsyncResult BeginFetch(CancellationToken ct)
    {
      // Cancelling the token passed here lets the caller abandon the download once labels have
      // failed.
      return _request.Begin(ct);
    }

    public ExternalImageryResponse EndFetch(IAsyncResult result)
    {
      return _request.End(result);
    }
  }
}
