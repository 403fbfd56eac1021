/*
 * Counts rally shots split into forehand, backhand and unknown side; counts add together with +
 * and serialize through Json.NET, which leaves out zero counts.
 */
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public struct RallyValue
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Forehands;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Backhands;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Unknown;

        public static RallyValue operator + (RallyValue a, RallyValue b)
        {
            return new RallyValue { Forehands = a.Forehands + b.Forehands, Backhands = a.Backhands + b.Backhands, Unknown = a.Unknown + b.Unknown };
        }

        /// <summary>
        /// Total has only a getter, so it is written to JSON when nonzero but cannot be set when
        /// reading; for example, 2 forehands and 1 unknown write a Total of 3.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Total
        {
            get { return Forehands + Backhands + Unknown; }
        }

        /// <summary>
        /// A null hand counts as Unknown. Because this is a struct, the call must be made on a
        /// variable, since calling it on a copy leaves the original unchanged.
        /// </summary>
        public void AddPoint(Hand? hand)
        {
            if (hand.HasValue)
            {
                if (hand.Value == Hand.Forehand)
                    Forehands++;
                else
                    Backhands++;
            }
            else
                Unknown++;
        }
    }
}
