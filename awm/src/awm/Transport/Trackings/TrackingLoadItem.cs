using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using Zalnetec.Library.Data;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// The columns of a stored tracking that the load lists show and filter by; the tracking itself
    /// is loaded by id or name when chosen.
    /// </summary>
    public class TrackingLoadItem : PropertyChangedNotifier
    {
        private bool isChecked;

        public TrackingLoadItem(int id, string name, string description, BenchmarkState benchmarkState, EditState editState, Tour tour, DateTime recordedDate, Vehicle vehicle, List<TrackingOrigin> origins)
        {
            Id = id;
            Name = name;
            Description = description;
            BenchmarkState = benchmarkState;
            EditState = editState;
            Tour = tour;
            RecordedDate = recordedDate;
            Vehicle = vehicle;
            Origins = origins;
        }

        public int Id { get; }

        public string Name { get; }

        public string Description { get; }

        public BenchmarkState BenchmarkState { get; }

        public EditState EditState { get; }

        public Tour Tour { get; }

        /// <summary>
        /// DateTime.MinValue when the tracking has no recording time.
        /// </summary>
        public DateTime RecordedDate { get; }

        public Vehicle Vehicle { get; }

        public List<TrackingOrigin> Origins { get; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
