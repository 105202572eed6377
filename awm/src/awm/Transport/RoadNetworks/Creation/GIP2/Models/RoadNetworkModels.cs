/*
 * Holds the settings for a GIP import. ImportFromGipModel carries the target network name and a
 * list of mappings from GIP functional road class to ArcType. Each mapping wraps a lookup table
 * entry whose display text is produced by LookupTableEntryWithCustomToString. A new mapping picks
 * its ArcType from the entry's numeric key, and only the Selected flag raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalnetec.Gip.Models;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.Models
{
    public sealed record ImportFromGipModel
    {
        public IReadOnlyCollection<FunctionalClassToArcTypeMapping>? Mappings { get; set; }
        
        public string? RoadNetworkName { get; set; }
    }
    
    public sealed record FunctionalClassToArcTypeMapping : INotifyPropertyChanged
    {
        private bool selected;
        private LookupTableEntryWithCustomToString functionalClass;
        private ArcType type;
        
        /// <summary>
        /// This list is computed once for the type, from the descriptions of ArcType's members.
        /// </summary>
        public static IReadOnlyCollection<string> AvailableTypes { get; } =
            EnumExtensions.GetDescriptions(typeof(ArcType)).ToList();

        #region change events
        public bool Selected
        {
            get => selected;
            set
            {
                // Setting the same value returns early, so no PropertyChanged is raised.
                if (Selected == value) return;
                selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }

        /// <summary>
        /// FunctionalClass and Type raise no change notification, so a bound view is not told when
        /// they are set.
        /// </summary>
        public LookupTableEntryWithCustomToString FunctionalClass
        {
            get => functionalClass;
            set => functionalClass = value;
        }
        public ArcType Type
        {
            get => type;
            set => type = value;
        }
        #endregion
        public FunctionalClassToArcTypeMapping(LookupTableEntryWithCustomToString entry)
        {
            FunctionalClass = entry;
            // Keys above 4 default to BothSides, so key "5" gives BothSides and key "4" gives
            // RightSide.
            Type = FunctionalClass.Key.ToInt() > 4 ? ArcType.BothSides : ArcType.RightSide;
        }
        
        public FunctionalClassToArcTypeMapping(LookupTableEntry entry)
        {
            // Wraps the raw entry with the default display, which shows the value only, then
            // applies the same key rule as the other constructor.
            FunctionalClass = new (entry);
            Type = FunctionalClass.Key.ToInt() > 4 ? ArcType.BothSides : ArcType.RightSide;
        }
        
        public event PropertyChangedEventHandler? PropertyChanged;
    }

    public sealed record LookupTableEntryWithCustomToString
    {
        private string key;
        private string value;
        private readonly bool keyInToString;
        private readonly bool valueInToString;

        public string Key
        {
            get => key;
            set => key = value;
        }
        public string Value
        {
            get => this.value;
            set => this.value = value;
        }
        private bool KeyInToString => keyInToString;
        private bool ValueInToString => valueInToString;

        public LookupTableEntryWithCustomToString(LookupTableEntry lookupTableEntry, bool showKeyInToString = false, bool showValueInToString = true)
        {
            key = lookupTableEntry.Key;
            value = lookupTableEntry.Value;

            this.keyInToString = showKeyInToString;
            this.valueInToString = showValueInToString;
        }

        /// <summary>
        /// Joins the enabled parts with " - ". Key "5" and value "Road" give "5 - Road" with both
        /// flags on, "Road" with the defaults, and an empty string with both flags off.
        /// </summary>
        public override string ToString()
        {
            var stringParts = new List<string>();

            if (KeyInToString)
            {
                stringParts.Add(key);
            }

            if (ValueInToString)
            {
                stringParts.Add(value);
            }

            return string.Join(" - ", stringParts);
        }
    }
}
