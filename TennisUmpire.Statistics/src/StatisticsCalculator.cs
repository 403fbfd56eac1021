/*
 * Builds per-set and whole-match tennis statistics from match history records, either in one pass
 * over a full history or one record at a time into an existing result. Both entry points keep only
 * Point records and hand each one to AddPointToSetStatistics. That method reads the record's
 * serving player, winner, rally length, game-point marker and per-shot facts, and updates both
 * players' counters for that set. Afterwards each entry point rebuilds Total by summing the player
 * figures of every set. Calculate packs sets densely, while AddPoint treats SetIndex as a position
 * in Sets and fills any gap with empty sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TennisUmpire.DTO;

namespace TennisUmpire.Statistics
{
    public static class StatisticsCalculator
    {
        public static MatchStatistics Calculate(IEnumerable<MatchHistoryRecord> points)
        {
            // -1 is below any SetIndex of zero or more, so the first Point record at set 0 or
            // above opens a set.
            int setIndex = -1;
            SetStatistics currentSetStatistics = null;
            MatchStatistics statistics = new MatchStatistics();

            // Only ScoreType.Point records feed the figures. OrderBy is stable, so points within
            // a set keep their recorded order. Sorting by set lets a rising SetIndex start a new
            // SetStatistics.
            foreach (MatchHistoryRecord point in points.OrderBy((p) => p.SetIndex).Where((p) => p.ScoreType == ScoreType.Point))
            {
                // A set with no Point records gets no entry, so Sets is dense and its position
                // can differ from SetIndex; e.g. points in sets 0 and 2 give two entries.
                if (point.SetIndex > setIndex)
                {
                    currentSetStatistics = new SetStatistics();
                    statistics.Sets.Add(currentSetStatistics);
                    setIndex = point.SetIndex;
                }

                AddPointToSetStatistics(currentSetStatistics, point);
            }

            // Totals are summed only after every point has been placed, so each set is added
            // exactly once.
            foreach (SetStatistics setStatistics in statistics.Sets)
            {
                statistics.Total.Player1Statistics += setStatistics.Player1Statistics;
                statistics.Total.Player2Statistics += setStatistics.Player2Statistics;
            }

            return statistics;
        }

        /// <summary>
        /// Updates an existing MatchStatistics in place with one more record. Other score types
        /// return before the SetIndex check, so a non-point record with a negative SetIndex does
        /// not throw.
        /// </summary>
        public static void AddPoint(MatchStatistics statistics, MatchHistoryRecord point)
        {
            if (point.ScoreType != ScoreType.Point) return;
            if (point.SetIndex < 0) throw new ArgumentException("SetIndex cannot be negative");

            SetStatistics setStatistics = null;

            // SetIndex is used directly as a position in Sets. For example, with one set stored
            // and SetIndex 3, the loop appends entries 1, 2 and 3, and the point lands in entry 3
            // while 1 and 2 stay empty.
            if (point.SetIndex < statistics.Sets.Count)
                setStatistics = statistics.Sets[point.SetIndex];
            else
                while (point.SetIndex >= statistics.Sets.Count)
                {
                    setStatistics = new SetStatistics();
                    statistics.Sets.Add(setStatistics);
                }

            AddPointToSetStatistics(setStatistics, point);
            // Total is replaced and summed again from every set rather than adding just this
            // point, so after the call it always equals the sum of Sets.
            statistics.Total = new SetStatistics();
            foreach (SetStatistics set in statistics.Sets)
            {
                statistics.Total.Player1Statistics += set.Player1Statistics;
                statistics.Total.Player2Statistics += set.Player2Statistics;
            }
        }
        
        /// <summary>
        /// Updates one set's figures from one record. Shot facts go to whichever player the fact
        /// names, while serve, return and pressure-point figures go to the server or receiver.
        /// serveReturned starts true and is cleared by any fact showing the serve never came back.
        /// </summary>
        private static void AddPointToSetStatistics(SetStatistics setStatistics, MatchHistoryRecord point)
        {
            // Assumed true unless a DoubleFault or FirstServeFail fact marks the first serve as missed.
            bool firstServeIn = true;

            PlayerStatistics serving, returning;

            // Any Winner other than ServingPlayer counts as a receiver win, so the two flags are
            // always opposite.
            bool serverWon = point.ServingPlayer == point.Winner;
            bool returnerWon = point.ServingPlayer != point.Winner;
            bool serveReturned = true;

            if (point.ServingPlayer == Player.Player1)
            {
                serving = setStatistics.Player1Statistics;
                returning = setStatistics.Player2Statistics;
            }
            else
            {
                serving = setStatistics.Player2Statistics;
                returning = setStatistics.Player1Statistics;
            }

            PlayerStatistics winning;

            // Any value other than Player1 maps to Player2, here and for each fact's player below.
            if (point.Winner == Player.Player1)
            {
                winning = setStatistics.Player1Statistics;
            }
            else
            {
                winning = setStatistics.Player2Statistics;
            }

            foreach (PointStatRecord pointStat in point.PointStats)
            {
                PlayerStatistics currentStats;
                if (pointStat.Player == Player.Player1)
                {
                    currentStats = setStatistics.Player1Statistics;
                }
                else
                {
                    currentStats = setStatistics.Player2Statistics;
                }

                switch (pointStat.StatFact)
                {
                    case PointStatFact.ForcedError:
                        currentStats.ForcedErrors.AddShot(pointStat.Hand, pointStat.Stroke);
                        if (point.RallyLength != null)
                        {
                            if (point.RallyLength == 2 || point.RallyLength == 1)
                            {
                                // In a rally of one or two shots, a forced error by the losing
                                // non-server is treated as a missed return and credited to the
                                // server as a serve winner.
                                if (point.Winner != pointStat.Player && pointStat.Player != point.ServingPlayer)
                                {
                                    serving.ServeWinners++;
                                    serveReturned = false;
                                }
                            }
                        }
                        break;
                    case PointStatFact.UnforcedError:
                        currentStats.UnforcedErrors.AddShot(pointStat.Hand, pointStat.Stroke);
                        // WideLeft and WideRight also count toward plain Wide, so
                        // UnforcedErrorsWide covers all three. The other miss types only feed
                        // their own counter.
                        if (pointStat.Miss != null)
                        {
                            switch (pointStat.Miss.Value)
                            {
                                case MissType.WideLeft:
                                    currentStats.UnforcedErrorsWideLeft.AddPoint(pointStat.Hand);
                                    currentStats.UnforcedErrorsWide.AddPoint(pointStat.Hand);
                                    break;
                                case MissType.WideRight:
                                    currentStats.UnforcedErrorsWideRight.AddPoint(pointStat.Hand);
                                    currentStats.UnforcedErrorsWide.AddPoint(pointStat.Hand);
                                    break;
                                case MissType.Wide:
                                    currentStats.UnforcedErrorsWide.AddPoint(pointStat.Hand);
                                    break;
                                case MissType.Long:
                                    currentStats.UnforcedErrorsLong.AddPoint(pointStat.Hand);
                                    break;
                                case MissType.InNet:
                                    currentStats.UnforcedErrorsInNet.AddPoint(pointStat.Hand);
                                    break;
                                default:
                                    break;
                            }
                        }


                        if (point.RallyLength != null)
                        {
                            currentStats.UnforcedErrorsRallyLength.AddValue(point.RallyLength.Value);
                            if (point.RallyLength == 2 || point.RallyLength == 1)
                            {
                                // Only the losing side is checked here, not who served, so any
                                // player who loses a one- or two-shot rally on an unforced error
                                // gets a return error.
                                if (point.Winner != pointStat.Player)
                                {
                                    currentStats.ReturnErrors.AddPoint(pointStat.Hand);
                                    serveReturned = false;
                                }
                            }
                        }

                        break;
                    case PointStatFact.Winner:
                        currentStats.Winners.AddShot(pointStat.Hand, pointStat.Stroke);
                        if (point.RallyLength != null)
                        {
                            if (point.RallyLength == 2 || point.RallyLength == 1)
                            {
                                // A winner counts as a return winner only when it comes from the
                                // receiver within a one- or two-shot rally.
                                if (point.Winner == pointStat.Player && pointStat.Player != point.ServingPlayer)
                                {
                                    currentStats.ReturnWinners.AddPoint(pointStat.Hand);
                                }
                            }
                        }

                        // A winner also counts as a point won by that shot, as a PointWon fact does.
                        currentStats.PointsWon.AddShot(pointStat.Hand, pointStat.Stroke);

                        break;
                    case PointStatFact.Ace:
                        currentStats.Aces++;
                        // An ace is also logged as a serve-stroke winner, but it does not add to
                        // PointsWon.
                        currentStats.Winners.AddShot(pointStat.Hand, StrokeType.Serve);
                        serveReturned = false;
                        break;
                    case PointStatFact.DoubleFault:
                        firstServeIn = false;
                        currentStats.DoubleFaults++;
                        // A double fault also counts as a serve-stroke unforced error, and the
                        // point is scored as played on a second serve.
                        currentStats.UnforcedErrors.AddShot(pointStat.Hand, StrokeType.Serve);
                        serveReturned = false;
                        break;
                    case PointStatFact.PointWon:
                        currentStats.PointsWon.AddShot(pointStat.Hand, pointStat.Stroke);

                        break;
                    case PointStatFact.NetPlay:
                        // The attempt succeeds when the player named in the fact won the point.
                        currentStats.NetPointsWon.AddAttempt(pointStat.Player == point.Winner);
                        break;
                    case PointStatFact.FirstServeFail:
                        firstServeIn = false;
                        break;
                    default:
                        break;
                }
            }

            // Every point adds one first-serve attempt for the server. The serve counts as in
            // unless a DoubleFault or FirstServeFail fact was seen.
            serving.FirstServesIn.AddAttempt(firstServeIn);

            if (firstServeIn)
                serving.FirstServesWon.AddAttempt(serverWon);
            else
                serving.SecondServesWon.AddAttempt(serverWon);

            returning.ReceivingPointsWon.AddAttempt(returnerWon);

            // A non-null PlayerCouldWinGame marks a game point, and both players log a big point.
            // If the server could win the game it counts as serving for the game, otherwise as a
            // break point for the receiver.
            if (point.PlayerCouldWinGame != null)
            {

                serving.BigPointsWon.AddAttempt(serverWon);
                returning.BigPointsWon.AddAttempt(returnerWon);

                if (point.PlayerCouldWinGame == point.ServingPlayer)
                    serving.ServingForGameWon.AddAttempt(serverWon);
                else
                    returning.BreakPointsWon.AddAttempt(returnerWon);
            }

            // A one-shot rally means the serve was not returned, even when no fact said so. For
            // example, RallyLength 1 with only a PointWon fact still counts as an unreturned
            // serve.
            if (serveReturned && point.RallyLength != null && point.RallyLength == 1)
                serveReturned = false;

            returning.ReturnedServes.AddAttempt(serveReturned);

            // Rally length is recorded for the winner only when the ball came back at least once,
            // meaning a length of 2 or more.
            if (point.RallyLength != null && point.RallyLength > 1)
            {
                winning.RallyLengthWon.AddValue(point.RallyLength.Value);
            }

            // This is counted for every Point record, whatever facts it carries.
            winning.TotalPointsWon++;
        }
    }
}
