using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Structure to calculate percentage of successful attempts of a certain metric in a match set or
	/// a scoring file
	/// </summary>
	[JsonObject]
	public struct PercentValue
	{
        /// <summary>
        /// Adds all attempts together
        /// </summary>
        /// <param name="a">First value</param>
        /// <param name="b">Second value</param>
        /// <returns>Resulting value</returns>
        public static PercentValue operator +(PercentValue a, PercentValue b)
        {
            // Attempt and success counts are summed separately, so the result is weighted.
            // Example: 1 of 2 plus 3 of 3 gives 4 of 5, which is 80%.
            return new PercentValue
            {
                Value = a.Value + b.Value,
                Total = a.Total + b.Total
            };
        }

        //
        // Raw values used to calculate the percentage
        //

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Total { get; set; }

        /// <summary>
        /// Number of successful attempts; at most Total when filled only through AddAttempt.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Value { get; set; }

        /// <summary>
        /// Register an attempt
        /// </summary>
        /// <param name="succeed">Pass true to treat as successful attempt</param>
        public void AddAttempt(bool succeed)
        {
            // Every attempt adds to Total, and only successes add to Value.
            if (succeed)
                Value++;

            Total++;
        }

        //
        // Human-friendly read-only value
        //

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double Percents
        {
            get
            {
                // No attempts reads as 0% rather than dividing by zero.
                if (Total == 0)
                    return 0d;

                // The result is in the range 0 to 100, not a fraction; 1 of 4 gives 25.
                return (Value / (double)Total) * 100;
            }
        }
	}
}
