/*
 * Checks that StatisticsCalculator.Calculate turns a list of match-history records into per-set
 * and whole-match figures for each player. Two helpers build the point records and their stat
 * facts, and one test checks the totals computed from a small hand-made history.
 */
using System.Collections.Generic;
using TennisUmpire.DTO;
using TennisUmpire.Statistics;
using Xunit;

namespace TennisUmpire.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// Every record built here has Player1 serving, so all serve figures in the test belong to
        /// p1.
        /// </summary>
        static MatchHistoryRecord Point(int set, Player winner, int rally, params PointStatRecord[] stats)
        {
            var record = new MatchHistoryRecord { ScoreType = ScoreType.Point, SetIndex = set, Winner = winner, ServingPlayer = Player.Player1, RallyLength = rally };
            record.PointStats.AddRange(stats);
            return record;
        }

        /// <summary>
        /// Hand and stroke are fixed, so each fact differs only by player and fact kind.
        /// </summary>
        static PointStatRecord Fact(Player player, PointStatFact fact) => new() { Player = player, StatFact = fact, Hand = Hand.Forehand, Stroke = StrokeType.Groundstroke };

        [Fact]
        public void FiguresAreComputedFromPointRecords()
        {
            var points = new List<MatchHistoryRecord>
            {
                Point(0, Player.Player1, 1, Fact(Player.Player1, PointStatFact.Ace)),
                Point(0, Player.Player2, 1, Fact(Player.Player1, PointStatFact.DoubleFault)),
                Point(0, Player.Player1, 5, Fact(Player.Player2, PointStatFact.UnforcedError)),
                Point(0, Player.Player1, 2, Fact(Player.Player2, PointStatFact.ForcedError)),
                Point(1, Player.Player2, 6, Fact(Player.Player1, PointStatFact.FirstServeFail), Fact(Player.Player1, PointStatFact.NetPlay)),
                new MatchHistoryRecord { ScoreType = ScoreType.Game, SetIndex = 1, Winner = Player.Player1 },
            };

            var statistics = StatisticsCalculator.Calculate(points);

            // Set indexes 0 and 1 appear in the records, so two sets are expected.
            Assert.Equal(2, statistics.Sets.Count);
            var p1 = statistics.Total.Player1Statistics;
            var p2 = statistics.Total.Player2Statistics;
            Assert.Equal(1, p1.Aces);
            Assert.Equal(1, p1.DoubleFaults);
            Assert.Equal(1, p1.ServeWinners);
            Assert.Equal(1, p2.UnforcedErrors.Total.Total);
            Assert.Equal(1, p2.ForcedErrors.Total.Total);
            Assert.Equal((0, 1), (p1.NetPointsWon.Value, p1.NetPointsWon.Total));
            // Of p1's five serves, the double fault and the FirstServeFail point miss the first
            // serve, which leaves 3 of 5 in.
            Assert.Equal((3, 5), (p1.FirstServesIn.Value, p1.FirstServesIn.Total));
            // The three points where the first serve went in were all won by p1, giving 3 of 3.
            Assert.Equal((3, 3), (p1.FirstServesWon.Value, p1.FirstServesWon.Total));
            Assert.Equal((0, 2), (p1.SecondServesWon.Value, p1.SecondServesWon.Total));
            // The Game record is not a point, so only the five point records count: p1 wins three
            // of them and p2 wins two.
            Assert.Equal(3, p1.TotalPointsWon);
            Assert.Equal(2, p2.TotalPointsWon);
        }
    }
}
