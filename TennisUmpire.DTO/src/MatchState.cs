using System.Collections.Generic;
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Engine snapshot, detailed enough to replay a match; check EngineVersion before reading it.
    /// </summary>
    [JsonObject]
    public class MatchState
    {
        /// <summary>
        /// Separate from MatchRules.CurrentEngineVersion; both are 0 now and must be compared
        /// separately.
        /// </summary>
        public const int CurrentEntigneVersion = 0;

        public int EngineVersion { get; set; }

        /// <summary>
        /// Stored as a bool rather than a Player value.
        /// </summary>
        public bool BaseServingPlayer { get; set; }
        public int Player1Score { get; set; }
        public int Player2Score { get; set; }
        public Winner Winner { get; set; }
        public bool PlayersSwitched { get; set; }
        public bool IsChangeover { get; set; }

        public int Player1Challenges { get; set; }
        public int Player2Challenges { get; set; }

        /// <summary>
        /// A public field, not a property; Newtonsoft.Json still serializes it. One entry per set
        /// in play order.
        /// </summary>
        public List<SetStateRecord> SetStates = new List<SetStateRecord>();
    }

    /// <summary>
    /// Represents engine state of the set in a match.
    /// </summary>
    [JsonObject]
    public class SetStateRecord
    {
        /// <summary>
        /// Engine state in effect now.
        /// </summary>
        public SetState State { get; set; }

        /// <summary>
        /// Engine configuration in effect now.
        /// </summary>
        public bool LastSetRule { get; set; }
    }

    /// <summary>
    /// Engine state of one set.
    /// </summary>
    [JsonObject]
    public class SetState
    {

        /// <summary>
        /// Marks that no game is in progress, since the list cannot hold a null current game.
        /// </summary>
        public bool CurrentGameIsNull { get; set; }

        public ScoringState GamesScoringState { get; set; }

        /// <summary>
        /// Set to winner <c>None</c> if the set is incomplete (in progress). If there is a winner,
        /// the finished scores could be taken from the last game item (as before).
        /// </summary>
        public Winner Winner { get; set; }

        /// <summary>
        /// A value of reported player 1 score saved when the final display score
        /// has been calculated. Used for competition, so the score will not change.
        /// Rationale: this information should not be lost after restoring state from disk.
        /// </summary>
        public string SavedPlayer1DisplayScore { get; set; }

        /// <summary>
        /// See <c>SavedPlayer1DisplayScore</c>
        /// </summary>
        public string SavedPlayer2DisplayScore { get; set; }

        /// <summary>
        /// Public field with an empty default; holds game states in order.
        /// </summary>
        public List<SetGameState> GameStates = new List<SetGameState>();
    }

    /// <summary>
    /// State of one game in a set.
    /// </summary>
    [JsonObject]
    public class SetGameState
    {
        public ScoringState GameState { get; set; }

        public bool IsTiebreaker { get; set; }
    }

    /// <summary>
    /// Raw counters with the win condition that ends them.
    /// </summary>
    [JsonObject]
    public class ScoringState
    {
        public int Player1Score { get; set; }
        public int Player2Score { get; set; }
        public bool WinByTwo { get; set; }
        public int WinningScore { get; set; }
    }
}
