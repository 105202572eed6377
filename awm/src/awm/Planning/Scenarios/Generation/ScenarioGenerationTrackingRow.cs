using System;
using System.ComponentModel;
using System.Linq;

using Zalnetec.Library.Extensions;

using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Planning.Scenarios.Generation
{
	/// <summary>
	/// Represents a tracking for the learning scenario generation wizard where the user
	/// selects the trackings from which the solution rules are learned.
	/// </summary>
	public class ScenarioGenerationTrackingRow : INotifyPropertyChanged
	{
		/// <summary>
		/// Fields
		/// </summary>
		private bool _isSelected;
		private bool _isSelectable = true;

		/// <summary>
		/// Initializes the row for a specific tracking.
		/// </summary>
		/// <param name="tracking"></param>
		public ScenarioGenerationTrackingRow(Tracking tracking)
		{
			Tracking = tracking;

			// All counts and durations are computed once here from the waypoints and are never
			// refreshed afterwards. The tracking is dereferenced directly here.
			TwoWheelCount = SumMetaTag(tracking, MetaTag.TWO_WHEEL_COUNT);
			FourWheelCount = SumMetaTag(tracking, MetaTag.FOUR_WHEEL_COUNT);

			DumpCount = tracking.Count(w => w.Type == PointBaseType.ENTLADESTELLE);

			// Waypoints without a time (DateTime.MinValue) are left out so they cannot stretch the
			// span. At least two timed waypoints are needed, e.g. 07:10 and 12:40 give 05:30.
			var times = tracking.Select(w => w.Time).Where(t => t > DateTime.MinValue).ToList();
			Duration = times.Count > 1 ? times.Max() - times.Min() : TimeSpan.Zero;
			CollectionDurationHours = CalculateCollectionDurationHours(tracking);
		}

		/// <summary>
		/// Properties
		/// </summary>
		public Tracking Tracking { get; }

		public string TrackingName => Tracking?.Name ?? string.Empty;
		public DateTime Recorded => Tracking?.Recorded ?? DateTime.MinValue;
		public EditState EditState => Tracking?.EditState ?? EditState.New;

		public string VehicleName => Tracking?.Vehicle?.Name ?? string.Empty;
		public string TourName => Tracking?.Tour?.Name ?? string.Empty;

		public double FirstFractionWeight => Tracking?.FirstFractionWeight ?? 0;
		public string FirstFractionWeightDisplay => HasFirstFractionWeight
			? FirstFractionWeight.ToString(System.Globalization.CultureInfo.CurrentCulture)
			: "----";
		public int TwoWheelCount { get; }
		public int FourWheelCount { get; }
		public TimeSpan Duration { get; }
		/// <summary>
		/// The "hh" format drops whole days, so a span of 25 hours is shown as 01:00.
		/// </summary>
		public string DurationDisplay => Duration.ToString(@"hh\:mm");
		public int DumpCount { get; }
		public string CollectionTimeDisplay => TimeSpan.FromHours(CollectionDurationHours).ToString(@"hh\:mm");
		public double CollectionDurationHours { get; }
		/// <summary>
		/// The weight counts only when weighing events exist and the weight is positive. Otherwise
		/// the display shows "----".
		/// </summary>
		public bool HasFirstFractionWeight => (Tracking?.WeighingEvents?.Any() ?? false) && FirstFractionWeight > 0;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if(_isSelected == value)
					return;
				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		public bool IsSelectable
		{
			get { return _isSelectable; }
			set
			{
				if(_isSelectable == value)
					return;
				_isSelectable = value;
				OnPropertyChanged(nameof(IsSelectable));
			}
		}

		/// <summary>
		/// Sums the int values of the same meta tag from all tracking waypoints.
		/// </summary>
		/// <param name="tracking"></param>
		/// <param name="metaTag"></param>
		/// <returns></returns>
		private static int SumMetaTag(Tracking tracking, MetaTag metaTag)
		{
			// Values that do not parse count as 0, so one bad entry does not stop the sum. For
			// example "3", "x" and "2" give 5.
			return tracking.Where(w => w.MetaTag == metaTag).Sum(
				w => int.TryParse(w.MetaValue, out int v) ? v : 0);
		}

		/// <summary>
		/// Gets the estimated collection duration in hours
		/// from the tracking waypoints of a tracking.
		/// </summary>
		/// <param name="tracking"></param>
		/// <returns></returns>
		private static double CalculateCollectionDurationHours(Tracking tracking)
		{
			// An empty or null tracking yields 0 without building blocks.
			if(tracking == null || tracking.Count == 0)
				return 0;
			try
			{
				// Build tracking blocks, calculate duration values and extract collection duration.
				TrackingBlockSet block = TrackingBlockSet.From(tracking);
				block.CalculateDurations();
				return block.ConvertToDurationValues().Collection;
			}
			catch
			{
				// Any failure while building or evaluating blocks gives 0, so the row still
				// appears and shows 00:00.
				return 0;
			}
		}

		/// <summary>
		/// Implementation of INotifyPropertyChanged
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName"></param>
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
