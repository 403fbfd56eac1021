/*
 * Holds a score pair as display strings plus integer forms; equality and text use only the
 * strings.
 */
using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class ScoreItem : IEquatable<ScoreItem>
    {
        public string Player1Score { get; set; }

        public string Player2Score { get; set; }

        public int Player1ScoreInt { get; set; }

        public int Player2ScoreInt { get; set; }

        /// <summary>
        /// Only the two string scores are compared, so items whose integer scores differ can still
        /// be equal.
        /// </summary>
        public bool Equals(ScoreItem other)
        {
            return other != null &&
                Player1Score == other.Player1Score &&
                Player2Score == other.Player2Score;
        }

        /// <summary>
        /// Scores "30" and "15" give "30:15"; a null score contributes an empty string.
        /// </summary>
        public override string ToString()
        {
            return Player1Score + ":" + Player2Score;
        }
    }
}
