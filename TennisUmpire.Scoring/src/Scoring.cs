/*
 * Counts points for two players up to a target and reports the winner, the player one point away
 * and a state snapshot. Games, tiebreakers and a set's game tally all build on it.
 */
using TennisUmpire.DTO;

namespace TennisUmpire.Scoring
{
  public class Scoring
  {

    public Scoring(ScoringState state)
    {
      Player1Score = state.Player1Score;
      Player2Score = state.Player2Score;
      WinByTwo = state.WinByTwo;
      WinningScore = state.WinningScore;
    }

    public Scoring(bool winByTwo, int winningScore)
    {
      WinByTwo = winByTwo;
      WinningScore = winningScore;
    }


    public int Player1Score { get; private set; }

    public int Player2Score { get; private set; }


    public virtual string Player1DisplayScore
    {
      get
      {
        return Player1Score.ToString();
      }
    }

    public virtual string Player2DisplayScore
    {
      get
      {
        return Player2Score.ToString();
      }
    }

    public bool WinByTwo { get; }
    public int WinningScore { get; private set; }

    /// <summary>
    /// With win-by-two, a tie one point below the target raises it: target 4 becomes 5 at 3-3, 4-3
    /// has no winner, 4-4 makes it 6, and 6-4 wins.
    /// </summary>
    public void PointWon(Player player)
    {
      if (Winner != Winner.None)
      {
        throw new ScoringEndedException("Game already ended");
      }

      if (player == Player.Player1)
      {
        Player1Score++;
      }
      else
      {
        Player2Score++;
      }
      if (WinByTwo && Player1Score == Player2Score && WinningScore - Player1Score <= 1)
      {
        WinningScore++;
      }
    }

    /// <summary>
    /// Jumps the chosen player's count straight to the target so Winner reports them; the other
    /// count is left as it was.
    /// </summary>
    public void SetWinner(Player player)
    {
      if (Winner != Winner.None)
      {
        throw new ScoringEndedException("Game already ended");
      }

      if (player == Player.Player1)
      {
        Player1Score = WinningScore;
      }
      else
      {
        Player2Score = WinningScore;
      }
    }

    public Winner Winner
    {
      get
      {
        // Equality is enough because PointWon stops at the target and SetWinner lands exactly on
        // it.
        if (Player1Score == WinningScore)
        {
          return Winner.Player1;
        }
        if (Player2Score == WinningScore)
        {
          return Winner.Player2;
        }
        return Winner.None;
      }
    }

    public Player? PlayerCanWinNextPoint
    {
      get
      {
        if (Player1Score == WinningScore - 1)
        {
          return Player.Player1;
        }
        if (Player2Score == WinningScore - 1)
        {
          return Player.Player2;
        }
        return null;
      }
    }

    public ScoringState GetCurrentState()
    {
      return new ScoringState
      {
        Player1Score = Player1Score,
        Player2Score = Player2Score,
        WinByTwo = WinByTwo,
        WinningScore = WinningScore
      };
    }

  }

}
