using System.Collections.Generic;
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Display score sent to clients; the internal engine state is kept in MatchState.
    /// </summary>
    [JsonObject]
    public class MatchScore
    {
        public Winner Winner { get; set; }

        public Player ServingPlayer { get; set; }

        /// <summary>
        /// The player who could win the current game
        /// </summary>
        public Player? PlayerCanWinGame { get; set; }

        public bool IsTiebreaker { get; set; }

        /// <summary>
        /// True if the players are switching sides on current game and/or tie-breaker
        /// </summary>
        public bool IsChangeover { get; set; }

        /// <summary>
        /// True if the players have switched sides
        /// </summary>
        public bool PlayersSwitched { get; set; }

        /// <summary>
        /// List of the previous sets in the match
        /// </summary>
        public List<SetScore> SetScores { get; } = new List<SetScore>();

        /// <summary>
        /// Getter-only, so it always exists and JSON populates it in place.
        /// </summary>
        public ScoreItem CurrentGameScore { get; } = new ScoreItem();

        /// <summary>
        /// Challenges used by player 1, ever if challenges are disabled here
        /// </summary>
        public int Player1Challenges { get; set; }

        /// <summary>
        /// Challenges used by player 2, ever if challenges are disabled here
        /// </summary>
        public int Player2Challenges { get; set; }
    }


    /// <summary>
    /// Score of one finished set.
    /// </summary>
    [JsonObject]
    public class SetScore
    {
        public ScoreItem Score { get; } = new ScoreItem();

        public ScoreItem LastGame { get; } = new ScoreItem();

        /// <summary>
        /// Fixes the set type at creation.
        /// </summary>
        public SetScore(SetType type)
        {
            Type = type;
        }

        /// <summary>
        /// Parameterless constructor kept for JSON deserialization.
        /// </summary>
        public SetScore()
        {
        }

        public Winner Winner { get; set; }

        public bool IsTie { get; set; }

        /// <summary>
        /// Does this set complette a match and a subject to the last set rules
        /// </summary>
        public SetType Type { get; set; }

        /// <summary>
        /// Total number of games played in this sets
        /// </summary>
        public int GamesCount { get; set; }
    }
}
