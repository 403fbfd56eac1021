using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    ///     Basic information about scoring system
    /// </summary>
    [JsonObject]
    public class SetRules
    {
        /// <summary>
        /// Set type these rules apply to.
        /// </summary>
        public SetType SetType { get; set; }

        /// <summary>
        /// Games needed to win the set under these rules.
        /// </summary>
        public int WinningScore { get; set; }

        public bool HasAdvantagePoints { get; set; }

        public TieGame TieGame { get; set; }

        /// <summary>
        /// When true the tiebreaker comes one game before the usual point.
        /// </summary>
        public bool TiebreakerOneGameEarlier { get; set; }

        /// <summary>
        /// A count above zero turns on challenge tracking through MatchRules.TrackChallenges.
        /// </summary>
        public int Challenges { get; set; }

        public int TiebreakerChallenges { get; set; }

        /// <summary>
        /// Read-only with an initializer, so Newtonsoft.Json fills the existing instance instead of
        /// replacing it.
        /// </summary>
        public TiebreakerRules LastGameTibreaker { get; } = new TiebreakerRules();

        /// <summary>
        /// Typical is 6, but can be up to 10 in some special cases like junior games
        /// </summary>
        public int TiebreakerSwitchSidesPoints { get; set; } = 6;
    }

    /// <summary>
    /// Rules of the tiebreaker played in a set's last game.
    /// </summary>
    [JsonObject]
    public class TiebreakerRules
    {
        public int WinningScore { get; set; }

        /// <summary>
        /// This is a TiebreakerRules with "+2" condition. Not really a separete rules of a tiebreaker,
        /// but used by some tennis organizations.
        /// </summary>
        public bool WinByTwo { get; set; }

        /// <summary>
        /// Copies both fields into a new instance so later edits don't touch the source.
        /// </summary>
        public TiebreakerRules Clone()
        {
            return new TiebreakerRules
            {
                WinByTwo = WinByTwo,
                WinningScore = WinningScore
            };
        }
    }

    /// <summary>
    /// Rules used for the match
    /// </summary>
    [JsonObject]
    public class MatchRules
    {
        /// <summary>
        /// Compare against EngineVersion; a client that meets a higher value must stop scoring.
        /// </summary>
        public const int CurrentEngineVersion = 0;

        /// <summary>
        /// What implementation of the scoring engine of the given rules.
        /// </summary>
        /// <remarks>
        /// The client app must abort the score if it doesn't support the scoring engine version.
        /// The rules scheme itself shouldn't be modified, instead add a new field.
        /// The rule is that the caller should be able to either deserialize or ignore the value.
        /// </remarks>
        public int EngineVersion { get; set; }

        /// <summary>
        /// Sets needed to win the match.
        /// </summary>
        public int WinningScore { get; set; }

        /// <summary>
        /// Last set uses different rules, a tournament may not allow
        /// challenges for eaxample. This may also a major tournament like a Gran Slam
        /// event.
        /// </summary>
        public SetRules LastSetRules { get; set; }

        /// <summary>
        /// If true a challenge button will be available during the match scoring.
        /// </summary>
        public bool TrackChallenges => SetRules.Challenges > 0;

        /// <summary>
        /// Getter-only; deserialization fills this instance, so it is never null.
        /// </summary>
        public SetRules SetRules { get; } = new SetRules();

        /// <summary>
        /// Thresholds used by the break timers
        /// </summary>
        public TimerBreakThreasholds TimerBreakThreasholds { get; } = new TimerBreakThreasholds();

        /// <summary>
        /// Name/Category of this match. Sometimes it has a special rules and sometimes it doesn't.
        ///
        /// Non-functional purpose as of WL 3: used to display the name of this match in view-only modes 
        /// (match detials and home page). May be used to set the naming policies.
        /// </summary>
        public string Name { get; set; }
    }
}
