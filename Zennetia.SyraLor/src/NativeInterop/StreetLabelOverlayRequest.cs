/*
 * Describes a work-intensive tile request that renders the street-label overlay for a map style,
 * with its own storage path and cache settings. Its cache entry is keyed by the request key and
 * tagged with the street-label overlay type and the seeding flag.
 */
namespace NativeInterop
{
  using System;
  using Zennetia.SyraLor;
  using Zennetia.SyraLor.Diagnostics;
  using Zennetia.SyraLor.GeoStream;
  using Zennetia.SyraLor.GeoStream.Server;

  internal class StreetLabelOverlayRequest : TileRequest
  {
    private const string StreetLabelOverlayFolderName = "StreetLabelOverlay";

    public StreetLabelOverlayRequest(ITile parentTile, TileParams parameters,
                                     ILogger logger, MapStyle style) : base(parentTile, parameters, logger, style, WorkerPoolType.WorkIntensive)
    {
      // The storage path joins the folder prefix, the style's short id and the dataset hash with
      // the fixed overlay folder name, so overlays for different styles or datasets are stored
      // under different paths.
      _basePath = String.Format("{0}/{1}/{2}/{3}", FolderPrefix, _style.ShortId, DatasetHash,
                                StreetLabelOverlayFolderName);
    }

    #region Implementation of TileRequest
    protected override SuperTile GetSuperTile()
    {
      return base.GetSuperTile(null, string.Empty, null, 
        new TileCacheSettings()
          {
            Key = RequestKey,
            TileRequestType = TileRequestType.StreetLabelOverlay,
            IsSeeding = IsSeedingRequest,
            Lifetime = ConfiguredExpiry
          }
        );
    }

    #endregion

    #region Generic members
    protected override string BaseFolder
    {
      get { return StreetLabelOverlayFolderName; }
    }

    /// <summary>
    /// TimeSpan.MaxValue, the longest span the type can hold, is handed to the cache settings as
    /// the entry lifetime.
    /// </summary>
    protected internal override TimeSpan ConfiguredExpiry
    {
      get { return TimeSpan.MaxValue; }
    }

    public override TileRequestType TileRequestType
    {
      get { return TileRequestType.StreetLabelOverlay; }
    }

    /// <summary>
    /// The pool id is the enum member's name, so every instance of this request reports the same
    /// pool id.
    /// </summary>
    public override string WorkerPoolId
    {
      get { return TileRequestType.StreetLabelOverlay.ToString(); }
    }

    protected override MapType MapType
    {
      get { return MapType.LocalMap; }
    }
    #endregion
  }
}
