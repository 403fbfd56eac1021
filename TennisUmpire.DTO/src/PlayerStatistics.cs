/*
 * Per-player counters made of plain ints plus PercentValue, AverageValue, RallyValues and
 * RallyValue structs. Callers update the struct fields in place. The + operator merges two records
 * by adding every field, so separate records, such as one per set, can be combined into a larger
 * total. The structs keep raw counts rather than ratios, so the percentages and averages after a
 * merge are worked out from the summed counts.
 */
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Precise metrics for a single player and a single set match. 
	/// </summary>
	[JsonObject]
	public class PlayerStatistics
	{
		/// <summary>
		/// The fields are public so struct members can be changed in place; with a property,
		/// FirstServesIn.AddAttempt would change a copy.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int Aces;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int DoubleFaults;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int ServeWinners;

		/// <summary>
		/// Like every field here, it is left out of the JSON when it equals its default. For a
		/// struct that means all counts are zero, and a missing field reads back as an all-zero
		/// struct.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue FirstServesIn;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue FirstServesWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue SecondServesWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue NetPointsWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue BreakPointsWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue ServingForGameWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue BigPointsWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue ReceivingPointsWon;

		/// <summary>
		/// RallyValues splits counts by stroke type. Its AddShot also adds to Total for every shot,
		/// so Total includes shots whose stroke type is unknown.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValues Winners;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue ReturnWinners;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValues PointsWon; 

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValues UnforcedErrors;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue ReturnErrors;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue UnforcedErrorsWideLeft;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue UnforcedErrorsWideRight;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue UnforcedErrorsWide;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue UnforcedErrorsLong;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue UnforcedErrorsInNet;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PercentValue ReturnedServes;  

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValues ForcedErrors;

		/// <summary>
		/// A plain count kept apart from PointsWon; nothing in this type derives one from the
		/// other.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int TotalPointsWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int ServiceGames;

		/// <summary>
		/// Merging two AverageValue values adds counts and totals: rallies of 4 and 6 (Count 2,
		/// Total 10) plus 1, 1 and 3 (Count 3, Total 5) give an average of 15/5 = 3.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public AverageValue RallyLengthWon;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public AverageValue UnforcedErrorsRallyLength;

		/// <summary>
		/// Both operands must be non-null, because every field is read from each. The result is a
		/// new object, and neither input is changed.
		/// </summary>
		public static PlayerStatistics operator +(PlayerStatistics a, PlayerStatistics b)
		{
			// Adding raw counts keeps the ratios exact: FirstServesIn of 3/4 (75%) plus 1/4 (25%)
			// gives 4/8, so Percents is 50, taken from the totals rather than from an average of
			// the two percentages.
			return new PlayerStatistics
			{
				Aces = a.Aces + b.Aces,
				DoubleFaults = a.DoubleFaults + b.DoubleFaults,
				ServeWinners = a.ServeWinners + b.ServeWinners,
				FirstServesIn = a.FirstServesIn + b.FirstServesIn,
				FirstServesWon = a.FirstServesWon + b.FirstServesWon,
				SecondServesWon = a.SecondServesWon + b.SecondServesWon,
				NetPointsWon = a.NetPointsWon + b.NetPointsWon,
				BreakPointsWon = a.BreakPointsWon + b.BreakPointsWon,
				ServingForGameWon = a.ServingForGameWon + b.ServingForGameWon,
				BigPointsWon = a.BigPointsWon + b.BigPointsWon,
				ReceivingPointsWon = a.ReceivingPointsWon + b.ReceivingPointsWon,
				Winners = a.Winners + b.Winners,
				ReturnWinners = a.ReturnWinners + b.ReturnWinners,
				PointsWon = a.PointsWon + b.PointsWon,
				UnforcedErrors = a.UnforcedErrors + b.UnforcedErrors,
				ReturnErrors = a.ReturnErrors + b.ReturnErrors,
				ReturnedServes = a.ReturnedServes + b.ReturnedServes,
				ForcedErrors = a.ForcedErrors + b.ForcedErrors,
				TotalPointsWon = a.TotalPointsWon + b.TotalPointsWon,
				ServiceGames = a.ServiceGames + b.ServiceGames,
				RallyLengthWon = a.RallyLengthWon + b.RallyLengthWon,
				UnforcedErrorsRallyLength = a.UnforcedErrorsRallyLength + b.UnforcedErrorsRallyLength,
				UnforcedErrorsInNet = a.UnforcedErrorsInNet + b.UnforcedErrorsInNet,
				UnforcedErrorsLong = a.UnforcedErrorsLong + b.UnforcedErrorsLong,
				UnforcedErrorsWideLeft = a.UnforcedErrorsWideLeft + b.UnforcedErrorsWideLeft,
				UnforcedErrorsWideRight = a.UnforcedErrorsWideRight + b.UnforcedErrorsWideRight,
				UnforcedErrorsWide = a.UnforcedErrorsWide + b.UnforcedErrorsWide
			};
		}
	}
}
