using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// A structure to hold metric for a similar same basic battery of playing fundamentals
	/// </summary>
	[JsonObject]
	public struct RallyValues
	{
        /// <summary>
        /// Adds all attempts together
        /// </summary>
        /// <param name="a">First value</param>
        /// <param name="b">Second value</param>
        /// <returns>Resulting value</returns>
        public static RallyValues operator +(RallyValues a, RallyValues b)
        {
            // Adds each category one by one; Total is added too, not recomputed.
            return new RallyValues
            {
                Groundstrokes = a.Groundstrokes + b.Groundstrokes,
                Volleys = a.Volleys + b.Volleys,
                Approaches = a.Approaches + b.Approaches,
                PassingShots = a.PassingShots + b.PassingShots,
                Lobs = a.Lobs + b.Lobs,
                Overheads = a.Overheads + b.Overheads,
                DropShots = a.DropShots + b.DropShots,
                Serves = a.Serves + b.Serves,
                Returns = a.Returns + b.Returns,
                Total = a.Total + b.Total
            };
        }

        /// <summary>
        /// Public fields, so AddPoint calls change this struct's data rather than a copy.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Groundstrokes;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Volleys;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Approaches;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue PassingShots;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Lobs;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Overheads;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue DropShots;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Serves;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Returns;

		/// <summary>
		/// Counts every shot, including shots with no stroke type.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public RallyValue Total;

        /// <summary>
        /// Registers a shot with a basic metrics. May be used to calculate the number of winners. Can't bee
        /// used to filter by the observed point-end results, so the additional logic is required.
        /// </summary>
        /// <param name="hand">Null if unknown. Skips it</param>
        /// <param name="strokeType">The unknown will be registered only for the total stats</param>
        public void AddShot(Hand? hand, StrokeType? strokeType)
        {
            // With no stroke type the shot goes only into Total.
            if (strokeType.HasValue)
            {
                // Stroke types with no case here fall through with no category, so they count only
                // in Total.
                switch (strokeType.Value)
                {
                    case StrokeType.Groundstroke:
                        Groundstrokes.AddPoint(hand);
                        break;

                    case StrokeType.Approach:
                        Approaches.AddPoint(hand);
                        break;

                    case StrokeType.Volley:
                        Volleys.AddPoint(hand);
                        break;

                    case StrokeType.Passing:
                        PassingShots.AddPoint(hand);
                        break;

                    case StrokeType.Overhead:
                        Overheads.AddPoint(hand);
                        break;

                    case StrokeType.Lob:
                        Lobs.AddPoint(hand);
                        break;

                    case StrokeType.Drop:
                        DropShots.AddPoint(hand);
                        break;

                    case StrokeType.Serve:
                        Serves.AddPoint(hand);
                        break;

                    case StrokeType.Return:
                        Returns.AddPoint(hand);
                        break;
                }
            }

            // Runs for every shot, so Total is never less than any one category. AddShot changes
            // this struct; calling it on a copy, such as one returned by a property, has no
            // effect.
            Total.AddPoint(hand);
        }
	}
}
