/*
 * Holds geocoding and fuzzy-matching results. GeocodeResult pairs a location with the search mode
 * that produced it, and derives emptiness, street-level status and a confidence grade from those
 * two values. MatchScore turns a rank and an edit distance into a numeric weight. FuzzyMatch
 * records one candidate item with its distances and matched text. The three types share no state,
 * and each compares by its field values.
 */
#pragma warning disable 1591

namespace NativeInterop {

internal class GeocodeResult
{
	public global::Zennetia.SyraLor.LatLon Location;
	/// <summary>
	/// Read only by IsStreetLevel and Confidence, and fixed at construction.
	/// </summary>
	private SearchModeKind searchMode;

	public GeocodeResult(global::Zennetia.SyraLor.LatLon location, SearchModeKind mode)
	{
		this.Location = location;
		this.searchMode = mode;
	}
	/// <summary>
	/// Holds the modes for which IsStreetLevel returns true, checked with ArrayUtils.Contains.
	/// </summary>
	private static readonly SearchModeKind[] StreetLevelModes =
		new SearchModeKind[]{SearchModeKind.Fuzzy, SearchModeKind.Ranked, SearchModeKind.Phonetic, SearchModeKind.Soundex, SearchModeKind.Wildcard};
	public static GeocodeResult Empty
	{
		get
		{
			// Builds a new instance on each read, so callers should test IsEmpty rather than
			// compare references.
			return new GeocodeResult(global::Zennetia.SyraLor.LatLon.Empty, SearchModeKind.None);
		}
	}
	public bool IsEmpty
	{
		get
		{
			// Only the location decides emptiness; the mode is not consulted.
			return this.Location == global::Zennetia.SyraLor.LatLon.Empty;
		}
	}
	public bool IsStreetLevel
	{
		get
		{
			return global::Zennetia.SyraLor.ArrayUtils.Contains<SearchModeKind>(GeocodeResult.StreetLevelModes, this.searchMode);
		}
	}
	public MatchQuality Confidence
	{
		get
		{
			switch (this.searchMode)
			{
			// SearchModeKind.None, and any mode not listed below, gives MatchQuality.None.
			default:
				return MatchQuality.None;
			case SearchModeKind.Exact:
			case SearchModeKind.Prefix:
			case SearchModeKind.Suffix:
				return MatchQuality.Exact;
			case SearchModeKind.Contains:
				return MatchQuality.Partial;
			case SearchModeKind.Phonetic:
			case SearchModeKind.Fuzzy:
			case SearchModeKind.Wildcard:
				return MatchQuality.Fuzzy;
			case SearchModeKind.Regex:
				return MatchQuality.Weak;
			case SearchModeKind.Soundex:
			case SearchModeKind.Ranked:
				return MatchQuality.Rejected;
			}
		}
	}
}

internal class MatchScore
{
	public int Length;
	public Rank Method;
	public int Distance;
	internal const double UnitWeight = 1.0;
	internal const double DoubleWeight = 2.0;
	internal const double FuzzyWeight = 0.05;
	internal const double PartialWeight = 0.95;
	internal const double ApproximateSubstituteWeight = 1.2;
	internal const double DuplicateWeight = 1.4;
	internal const double SkipWeight = 1.5;
	internal const int MaxComparedChars = 8;
	internal const int MaxPrefixChars = 8;
	public MatchScore(Rank method, int distance)
	{
		// The two-argument form assumes a length of 8 characters.
		this.Length = 8;
		// A zero distance forces Rank0 whatever rank was passed, and Rank0 falls to the default
		// branch of Weight, so a perfect match weighs 0.0.
		this.Method = ((distance == 0) ? Rank.Rank0 : method);
		this.Distance = distance;
	}
	public MatchScore(int length, Rank method, int distance)
	{
		this.Length = length;
		this.Method = ((distance == 0) ? Rank.Rank0 : method);
		this.Distance = distance;
	}
	public double Weight
	{
		get
		{
			switch (this.Method)
			{
			default:
				return 0.0;
			case Rank.Rank2:
				return this.Distance * UnitWeight;
			case Rank.Rank1:
			{
				// Each of the first 8 distance units costs 0.05, and the extra beyond that grows
				// toward another 0.05 but never reaches it. For distance 10 the weight is 8 × 0.05
				// = 0.4, plus (1 − 1/2) × 0.05 = 0.025, giving 0.425. Distance 9 adds nothing and
				// stays at 0.4.
				double weight = System.Math.Min(MaxComparedChars, this.Distance) * FuzzyWeight;
				if (this.Distance > MaxComparedChars)
				{
					weight += (1.0 - 1.0 / (this.Distance - MaxComparedChars)) * FuzzyWeight;
				}
				return weight;
			}
			case Rank.Rank3:
				return this.Distance * PartialWeight;
			case Rank.Rank4:
				return this.Distance * DoubleWeight;
			case Rank.Rank6:
				return this.Distance * ApproximateSubstituteWeight;
			case Rank.Rank7:
				return this.Distance * DuplicateWeight;
			case Rank.Rank8:
				return this.Distance * SkipWeight;
			}
		}
	}
	public override bool Equals(object obj)
	{
		MatchScore other = obj as MatchScore;
		return other != null && (this.Length == other.Length && this.Method == other.Method) && this.Distance == other.Distance;
	}
	public override int GetHashCode()
	{
		// Equal scores hash equally because the same three fields feed both this hash and Equals.
		return this.Length + 16 * (int)this.Method + 256 * this.Distance;
	}
}

internal class FuzzyMatch<T> where T : class
{
	public T Item;
	public int FuzzyDistance;
	public int PrefixDistance;
	public string Matched;
	public int MinMatchedLength;
	public int MaxMatchedLength;
	public FuzzyMatch()
	{
	}
	public override bool Equals(object obj)
	{
		FuzzyMatch<T> other = obj as FuzzyMatch<T>;
		// All six fields must match, and Matched is compared by string value.
		return other != null && (this.Item.Equals(other.Item) && this.FuzzyDistance == other.FuzzyDistance) && this.PrefixDistance == other.PrefixDistance && this.Matched == other.Matched && this.MinMatchedLength == other.MinMatchedLength && this.MaxMatchedLength == other.MaxMatchedLength;
	}
	public override int GetHashCode()
	{
		return this.Item.GetHashCode() ^ this.FuzzyDistance.GetHashCode() ^ this.PrefixDistance.GetHashCode() ^ this.Matched.GetHashCode() ^ this.MinMatchedLength.GetHashCode() ^ this.MaxMatchedLength.GetHashCode();
	}
	public override string ToString()
	{
		// Shows one number when both lengths agree and a range otherwise, so lengths 3 and 5 give
		// "3 - 5".
		string text = (this.MinMatchedLength == this.MaxMatchedLength) ? this.MinMatchedLength.ToString() : (this.MinMatchedLength.ToString() + " - " + this.MaxMatchedLength.ToString());
		return string.Concat(new object[]
		{
			this.Item.ToString(),
			" (fuzzy distance: ",
			this.FuzzyDistance,
			", prefix distance: ",
			this.PrefixDistance,
			", matched: ",
			this.Matched,
			", matched length: ",
			text,
			")"
		});
	}
}
}

#pragma warning restore 1591
