using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Structure to calculate an average of any value (and tracks count)
    /// </summary>
    [JsonObject]
    public struct AverageValue
    {
        /// <summary>
        /// Adds two averages, preserving correct count and values
        /// </summary>
        /// <param name="a">First avarage</param>
        /// <param name="b">Second avarage</param>
        /// <returns>Combined average</returns>
        public static AverageValue operator +(AverageValue a, AverageValue b)
        {
            // Counts and totals are summed separately, so the combined average is weighted by
            // count, not a mean of the two averages. Example: 2 values totalling 10 plus 1 value
            // totalling 1 give 11/3, not (5+1)/2.
            return new AverageValue
            {
                Count = a.Count + b.Count,
                Total = a.Total + b.Total
            };
        }

        //
        // Raw values used to calculate the average
        //

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Count { get; set; }

        /// <summary>
        /// Both raw fields are ignored in JSON when zero, so an empty average serializes to
        /// nothing.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Total { get; set; }

        //
        // Human-friendly read-only value
        //

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double Average
        {
            get
            {
                // An empty average reads as 0 rather than dividing by zero.
                if (Count == 0)
                    return 0d;

                // The cast makes this floating-point division; 7 over 2 gives 3.5, not 3.
                return (double)Total / Count;
            }
        }

        /// <summary>
        /// Adds a new value
        /// </summary>
        /// <param name="value">Value to add to the total</param>
        public void AddValue(int value)
        {
            // Total and Count must move together or Average drifts. The struct is a value type, so
            // this only changes the copy it is called on.
            Total += value;
            Count++;
        }
    }
}
