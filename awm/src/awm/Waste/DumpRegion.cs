/*
 * Pairs a dump location with a geographic region and a selection flag, and raises PropertyChanged
 * whenever one of these is set so that bound views can refresh. The setters raise the event on
 * every assignment, even when the new value equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Regions;

namespace zalnetec.awm.Waste
{
    public class DumpRegion : INotifyPropertyChanged
    {
        private bool isSelected;
        private Location dump;
        private GeographicRegion region;

        /// <summary>
        /// The two-argument form starts unselected. Both constructors assign through the
        /// properties, so events fire before any handler can have been attached.
        /// </summary>
        public DumpRegion(Location location, GeographicRegion region)
        {
            Dump = location;
            Region = region;
            IsSelected = false;
        }

        public DumpRegion(Location location, GeographicRegion region, bool isSelected)
        {
            Dump = location;
            Region = region;
            IsSelected = isSelected;
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public Location Dump
        {
            get => dump;
            set
            {
                dump = value;
                OnPropertyChanged(nameof(Dump));
            }
        }

        public GeographicRegion Region
        {
            get => region;
            set
            {
                region = value;
                OnPropertyChanged(nameof(Region));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property)
        {
            // Handlers run synchronously on the caller's thread. With no handler attached, nothing
            // happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
