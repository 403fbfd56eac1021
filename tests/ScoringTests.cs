/*
 * Unit tests that drive the scoring engine directly: each builds a Match from rules, either a
 * hand-made single six-game set or a preset, feeds it points or whole games, and checks the
 * winner, the tiebreak flag and the set scores. The helpers give each game to one player with four
 * straight points, so a run of games is only valid while no tiebreak is in play. Two tests
 * round-trip the match state through JSON into a fresh Match built from the same rules.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TennisUmpire.DTO;
using TennisUmpire.Scoring;
using Xunit;

namespace TennisUmpire.Tests
{
    public class ScoringTests
    {
        /// <summary>
        /// One set decides the match (match WinningScore 1). The set is six games with advantage
        /// points, and its final-game tiebreak goes to 7, win by two; only the tie-game handling at
        /// six-all varies between tests.
        /// </summary>
        static MatchRules SixGameSets(TieGame tieGame) => new MatchRules
        {
            WinningScore = 1,
            SetRules = { SetType = SetType.Games, WinningScore = 6, HasAdvantagePoints = true, TieGame = tieGame, LastGameTibreaker = { WinByTwo = true, WinningScore = 7 } }
        };

        static void Points(Match match, Player player, int count)
        {
            for (var i = 0; i < count; i++)
                match.PointWon(player);
        }

        /// <summary>
        /// Four straight points win a game from love with advantage scoring, so count games cost 4
        /// * count points. This holds only when the current game starts at 0-0 and is not a
        /// tiebreak, where four points would not finish it.
        /// </summary>
        static void Games(Match match, Player player, int count) => Points(match, player, 4 * count);

        /// <summary>
        /// The games go 5-0, 5-6, 6-6. With TieGame.None the set would already end at 5-6, as the
        /// no-tie-game test shows, so this helper is only used with the other tie-game kinds.
        /// </summary>
        static Match AtSixAll(TieGame tieGame)
        {
            var match = new Match(SixGameSets(tieGame));
            Games(match, Player.Player1, 5);
            Games(match, Player.Player2, 6);
            Games(match, Player.Player1, 1);
            return match;
        }

        [Fact]
        public async Task PresetMatchIsScoredToWinner()
        {
            var presets = await Presets.AllAsync();
            var match = new Match(presets.Single(p => p.Id == -1).Rules);

            Games(match, Player.Player1, 6);
            Assert.Equal(Winner.None, match.Winner);
            Games(match, Player.Player2, 6);
            Assert.Equal(Winner.None, match.Winner);
            // the third set goes to a tiebreak at 6-6, won 7-0
            Games(match, Player.Player1, 5);
            Games(match, Player.Player2, 6);
            Games(match, Player.Player1, 1);
            Assert.True(match.CurrentScore.IsTiebreaker);
            // Seven straight points take the tiebreak 7-0, which gives the third set 6-7 and the
            // match to Player2.
            Points(match, Player.Player2, 7);

            Assert.Equal(Winner.Player2, match.Winner);
            Assert.Equal(new[] { "6-0", "0-6", "6-7" }, match.CurrentScore.SetScores.Select(s => $"{s.Score.Player1Score}-{s.Score.Player2Score}"));
            Assert.Throws<ScoringEndedException>(() => match.PointWon(Player.Player1));
            Assert.Throws<ScoringEndedException>(() => match.GameWon(Player.Player1));
        }

        [Fact]
        public void NoTieGameEndsAtTargetGames()
        {
            var match = new Match(SixGameSets(TieGame.None));
            Games(match, Player.Player1, 5);
            Games(match, Player.Player2, 5);
            // The games reach 5-5, then 6-5: without a tie game the set ends at six games even
            // when only one game clear.
            Games(match, Player.Player1, 1);
            Assert.Equal(Winner.Player1, match.Winner);
        }

        [Fact]
        public void TiebreakerTieGamePlaysTiebreakAtSixAll()
        {
            var match = AtSixAll(TieGame.Tiebreaker);
            Assert.True(match.CurrentScore.IsTiebreaker);
            // Tiebreak points count singly. At 6-6, a 7-6 lead is not enough because the
            // final-game tiebreak is win by two; 8-6 ends it.
            Points(match, Player.Player2, 6);
            Points(match, Player.Player1, 6);
            Points(match, Player.Player2, 1);
            Assert.Equal(Winner.None, match.Winner);
            Points(match, Player.Player2, 1);
            Assert.Equal(Winner.Player2, match.Winner);
        }

        [Fact]
        public void GameTieGamePlaysOneDecidingGame()
        {
            var match = AtSixAll(TieGame.Game);
            // TieGame.Game plays an ordinary game at 6-6, so one love game decides the set 6-7 and
            // the match.
            Assert.False(match.CurrentScore.IsTiebreaker);
            Games(match, Player.Player2, 1);
            Assert.Equal(Winner.Player2, match.Winner);
            Assert.Equal("6-7", $"{match.CurrentScore.SetScores[0].Score.Player1Score}-{match.CurrentScore.SetScores[0].Score.Player2Score}");
        }

        [Fact]
        public void GameByTwoTieGamePlaysOnUntilTwoClear()
        {
            var match = AtSixAll(TieGame.GameByTwo);
            // The games go 6-7, 7-7 and 8-7 with no winner, because this kind needs two clear
            // games; 9-7 ends it.
            Games(match, Player.Player2, 1);
            Games(match, Player.Player1, 1);
            Games(match, Player.Player1, 1);
            Assert.Equal(Winner.None, match.Winner);
            Games(match, Player.Player1, 1);
            Assert.Equal(Winner.Player1, match.Winner);
        }

        [Fact]
        public async Task LastSetIsWholeSetTiebreakerToTen()
        {
            var rules = (await Presets.AllAsync()).Single(p => p.Id == -3).Rules;
            var match = new Match(rules);
            Games(match, Player.Player1, 6);
            Games(match, Player.Player2, 6);

            Assert.Equal(SetType.Tiebreaker, match.CurrentScore.SetScores.Last().Type);
            // The points reach 9-9; 10-9 does not end the tiebreak, and 11-9, two clear, does.
            Points(match, Player.Player1, 9);
            Points(match, Player.Player2, 9);
            Points(match, Player.Player1, 1);
            Assert.Equal(Winner.None, match.Winner);
            Points(match, Player.Player1, 1);
            Assert.Equal(Winner.Player1, match.Winner);
            // the won tiebreak keeps its final points, also after a restore
            var restored = new Match(rules);
            // The state passes through Json.NET serialization before the restore, so the check
            // covers what survives as text.
            restored.RestoreFromState(JsonConvert.DeserializeObject<MatchState>(JsonConvert.SerializeObject(match.GetCurrentState())));
            foreach (var score in new[] { match.CurrentScore.SetScores.Last().Score, restored.CurrentScore.SetScores.Last().Score })
                Assert.Equal((11, 9), (score.Player1ScoreInt, score.Player2ScoreInt));
        }

        [Fact]
        public async Task StateSavedMidMatchIsRestored()
        {
            var rules = (await Presets.AllAsync()).Single(p => p.Id == -1).Rules;
            var match = new Match(rules);
            // Seven love games make 6-0 in set one and 1-0 in set two, then Player2 takes two
            // points of the current game before the players are switched.
            Games(match, Player.Player1, 7);
            Points(match, Player.Player2, 2);
            match.SwitchPlayers();

            var json = JsonConvert.SerializeObject(match.GetCurrentState());
            var restored = new Match(rules);
            restored.RestoreFromState(JsonConvert.DeserializeObject<MatchState>(json));

            // Comparing the serialized scores checks every score field at once.
            Assert.Equal(JsonConvert.SerializeObject(match.CurrentScore), JsonConvert.SerializeObject(restored.CurrentScore));
            Games(restored, Player.Player1, 5);
            Assert.Equal(Winner.Player1, restored.Winner);
        }

        [Fact]
        public void UnsupportedRulesAndStateVersionsAreRefused()
        {
            var rules = SixGameSets(TieGame.None);
            rules.EngineVersion = 1;
            Assert.Throws<RulesVersionNotSupport>(() => new Match(rules));

            rules.EngineVersion = 0;
            // With version 0 the constructor succeeds, so this throw comes from RestoreFromState
            // refusing state version 1.
            Assert.Throws<StateVersionNotSupport>(() => new Match(rules).RestoreFromState(new MatchState { EngineVersion = 1 }));
        }
    }
}
