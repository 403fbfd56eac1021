/*
 * Scores one standard game on the shared point counter, aiming at four points and passing the
 * advantage setting as win-by-two; counts of 0 to 3 show as 0, 15, 30 and 40.
 */
using TennisUmpire.DTO;

namespace TennisUmpire.Scoring
{
  public class Game : Scoring
  {
    public Game(ScoringState state) : base(state)
    {

    }

    public Game(bool hasAdvantagePoints) : base(hasAdvantagePoints, 4)
    {
    }


    public static string ScoreToString(int score)
    {
      switch (score)
      {
        case 0:
          return "0";
        case 1:
          return "15";
        case 2:
          return "30";
        case 3:
          return "40";
        default:
          return null;
      }
    }

    public override string Player1DisplayScore
    {
      get
      {
        var res = ScoreToString(Player1Score);
        if (res == null)
        {
          // Past three points the leader shows Ad; e.g. 4-3 gives Ad against 40, and 4-4 shows 40
          // for both.
          res = Player1Score > Player2Score ? "Ad" : "40";
        }
        return res;
      }
    }

    public override string Player2DisplayScore
    {
      get
      {
        var res = ScoreToString(Player2Score);
        if (res == null)
        {
          res = Player2Score > Player1Score ? "Ad" : "40";
        }
        return res;
      }
    }
  }
}
