using System.Collections.Generic;
namespace zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.Models;

/// <summary>
/// Model for predefined values of a Munich Lane-Model import.
/// </summary>
public sealed record ImportFromMunichLaneModelModel
{
    /// <summary>
    /// Gets or sets a collection of mappings from Lane-Model type to <see cref="ArcType"/>.
    /// </summary>
    public IReadOnlyCollection<LaneModelCategoryToArcTypeMapping>? Mappings { get; set; }

    /// <summary>
    /// Gets or sets the name of the imported road network.
    /// </summary>
    public string? RoadNetworkName { get; set; }
}
