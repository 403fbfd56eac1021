/*
 * Scores a tiebreaker and works out whether its points have moved the serve: the server changes
 * after the first point, then every two, so 1, 2, 5 or 6 points give true and 0, 3 or 4 give
 * false.
 */
using TennisUmpire.DTO;

namespace TennisUmpire.Scoring
{
  public class Tiebreaker : Scoring
  {
    public Tiebreaker(ScoringState state) : base(state)
    {

    }

    public Tiebreaker(bool winByTwo, int winningScore) : base(winByTwo, winningScore)
    {
    }

    public bool GetDidServerChanged()
    {
      var changed = false;
      var first = true;
      for (var i = 0; i < Player1Score + Player2Score; i++)
      {
        if (first)
        {
          changed = !changed;
        }
        first = !first;
      }
      return changed;
    }
  }
}
