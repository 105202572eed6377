using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.Models;

/// <summary>
/// Maps a Lane-Model category to an <see cref="ArcType"/>.
/// </summary>
public sealed record LaneModelCategoryToArcTypeMapping : INotifyPropertyChanged
{
    /// <summary>
    /// Lookups are exact and case-sensitive, so category strings must match this spelling. Unlisted
    /// categories use DefaultType.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ArcType> DefaultTypesByCategory =
        new Dictionary<string, ArcType>
        {
            { "Autobahn", ArcType.RightSide },
            { "Kraftfahrstraße", ArcType.RightSide },
            { "Bundesstraße", ArcType.RightSide },
            { "Staatsstraße", ArcType.RightSide },
            { "Landstraße", ArcType.RightSide },
            { "Kreisstraße", ArcType.RightSide },
            { "Mittlerer Ring", ArcType.RightSide },
            { "Hauptstraße (innerorts)", ArcType.RightSide },
            { "Straßenbahn", ArcType.RightSide },
            { "ÖV-Strecke", ArcType.RightSide },
            { "Gemeindestraße", ArcType.BothSides },
            { "Erschließungsstraße", ArcType.BothSides },
            { "Radweg", ArcType.BothSides },
            { "Fußweg", ArcType.BothSides },
        };

    /// <summary>
    /// Gets a collection of all available <see cref="ArcType"/>s.
    /// </summary>
    public static IReadOnlyCollection<string> AvailableTypes { get; } = typeof(ArcType).GetDescriptions().ToList();

    /// <summary>
    /// Gets the default <see cref="ArcType"/>.
    /// </summary>
    public const ArcType DefaultType = ArcType.RightSide;

    private bool selected;
    private string category;
    private ArcType type;

    /// <summary>
    /// Gets or sets a value indicating whether the Mapping is selected for use in other places.
    /// </summary>
    public bool Selected
    {
        get => this.selected;
        set
        {
            // Assigning the current value raises no PropertyChanged.
            if (Selected == value)
            {
                return;
            }

            this.selected = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Selected)));
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LaneModelCategoryToArcTypeMapping"/> class.
    /// </summary>
    /// <param name="category">Lane-Model category.</param>
    public LaneModelCategoryToArcTypeMapping(string category)
    {
        this.Category = category;
        // Type starts as the category default, for example BothSides for "Radweg" and RightSide
        // for an unknown category.
        this.Type = GetDefaultType(category);
    }

    /// <inheritdoc cref="Category" />
    public string Category
    {
        get => this.category;
        set => this.category = value;
    }

    /// <inheritdoc cref="ArcType" />
    public ArcType Type
    {
        get => this.type;
        set => this.type = value;
    }

    /// <summary>
    /// Gets the default <see cref="ArcType"/> for a Lane-Model category.
    /// </summary>
    /// <param name="category">Lane-Model category.</param>
    /// <returns>Default <see cref="ArcType"/> for a Lane-Model category.</returns>
    public static ArcType GetDefaultType(string? category)
    {
        // A null category takes the default directly, because Dictionary.TryGetValue throws on a
        // null key.
        if (category is null)
        {
            return DefaultType;
        }

        return DefaultTypesByCategory.TryGetValue(category, out var defaultType) ? defaultType : DefaultType;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;
}
