/*
 * Scores one set, either as a run of games tallied by a second point counter or as a single
 * whole-set tiebreaker. Points go to the current game; when that game ends in a games set,
 * RecalculateGames updates the tally and opens a plain game, a tiebreaker or nothing once the set
 * is won. A finished set clears its current game, so a whole-set tiebreaker keeps its points in
 * saved fields. The games list feeds serve parity, the score view and the saved state.
 */
using System;
using System.Collections.Generic;
using TennisUmpire.DTO;

namespace TennisUmpire.Scoring
{

  public class Set
  {
    private readonly SetRules _setRules;

    public Set(SetRules setRules)
    {
      if (setRules == null)
      {
        throw new ArgumentNullException("Set Rules cannot be null");
      }
      _setRules = setRules;
      if (_setRules.SetType == SetType.Games)
      {
        _currentGame = new Game(_setRules.HasAdvantagePoints);
        // The tally wins by two only when a tie game is used and the tiebreak does not start a
        // game early, e.g. target 6 with a tiebreak at 6-6.
        _gamesScoring = new Scoring(_setRules.TieGame != TieGame.None && !_setRules.TiebreakerOneGameEarlier, _setRules.WinningScore);
      }
      else
      {
        // A whole-set tiebreaker has no game tally, so the tally stays null for this set type.
        _currentGame = new Tiebreaker(_setRules.HasAdvantagePoints, _setRules.WinningScore);
      }
      _games.Add(_currentGame);
    }

    public SetState GetCurrentState()
    {
      var state = new SetState();
      foreach (var scoring in _games)
      {
        var setGameState = new SetGameState 
        {
          GameState = scoring.GetCurrentState(),
          IsTiebreaker = scoring is Tiebreaker
        };
        state.GameStates.Add(setGameState);
      }
      if (_gamesScoring != null)
      {
        state.GamesScoringState = _gamesScoring.GetCurrentState();
      }
      // Marks a finished set, because restore otherwise treats the last game as current.
      state.CurrentGameIsNull = _currentGame == null;
      state.SavedPlayer1DisplayScore = _savedPlayer1DisplayScore;
      state.SavedPlayer2DisplayScore = _savedPlayer2DisplayScore;
      state.Winner = _winner;
      return state;
    }

    /// <summary>
    /// Expects a set built with matching rules, since the set type decides whether a game tally is
    /// required.
    /// </summary>
    public void RestoreState(SetState state)
    {
      _games.Clear();
      if (_setRules.SetType == SetType.Games)
      {
        if (state.GamesScoringState == null)
        {
          throw new ArgumentException("SetState.GamesScoringState should be not null");

        }
        _gamesScoring = new Scoring(state.GamesScoringState);
      }

      // Each restored game becomes current in turn, so the last one stays current unless the
      // snapshot marks the set finished.
      foreach (var setGameState in state.GameStates)
      {
        if (setGameState.IsTiebreaker)
        {
          _currentGame = new Tiebreaker(setGameState.GameState);
        }
        else
        {
          _currentGame = new Game(setGameState.GameState);
        }
        _games.Add(_currentGame);
      }

      if (state.CurrentGameIsNull)
      {
        _currentGame = null;
      }

      _winner = state.Winner;
      _savedPlayer1DisplayScore = state.SavedPlayer1DisplayScore;
      _savedPlayer2DisplayScore = state.SavedPlayer2DisplayScore;
      // The int scores are parsed back from the saved strings; a null or non-numeric string leaves
      // them at zero.
      int.TryParse(_savedPlayer1DisplayScore, out _savedPlayer1IntScore);
      int.TryParse(_savedPlayer2DisplayScore, out _savedPlayer2IntScore);
    }

    /// <summary>
    /// A whole-set tiebreaker ends the set at once, while a games set marks the game won and
    /// updates the tally.
    /// </summary>
    public void GameWon(Player player)
    {
      if (_winner != Winner.None)
      {
        throw new ScoringEndedException("Set already ended");
      }

      if (_setRules.SetType == SetType.Tiebreaker)
      {
        _currentGame.SetWinner(player);
        if (player == Player.Player1)
        {
          _winner = Winner.Player1;
        }
        else
        {
          _winner = Winner.Player2;
        }
      }
      else
      {
        _currentGame.SetWinner(player);
        RecalculateGames();
      }
    }

    /// <summary>
    /// Runs once the current game has a winner, whose game goes onto the tally.
    /// </summary>
    private void RecalculateGames()
    {
      if (_currentGame.Winner == Winner.Player1)
      {
        _gamesScoring.PointWon(Player.Player1);
      }
      else
      {
        _gamesScoring.PointWon(Player.Player2);
      }
      if (_gamesScoring.Winner != Winner.None)
      {
        _winner = _gamesScoring.Winner;
      }
      else
      {
        if (_setRules.TieGame == TieGame.Tiebreaker)
        {
          // With the early option the tiebreak starts one game sooner, e.g. at 5-5 instead of 6-6
          // for a target of 6, and the tally then wins at 6 without a margin.
          int tiebreakLimit;
          if (_setRules.TiebreakerOneGameEarlier)
          {
            tiebreakLimit = _setRules.WinningScore - 1;
          }
          else
          {
            tiebreakLimit = _setRules.WinningScore;
          }

          if (_gamesScoring.Player1Score == tiebreakLimit && _gamesScoring.Player2Score == tiebreakLimit &&
            _setRules.TieGame == TieGame.Tiebreaker)
          {
            // The tiebreaker takes its own rule entry; returning here keeps the plain game below
            // from being added too.
            _currentGame = new Tiebreaker(_setRules.LastGameTibreaker.WinByTwo,
                                          _setRules.LastGameTibreaker.WinningScore);
            _games.Add(_currentGame);
            return;
          }
        }
        else if (_setRules.TieGame == TieGame.Game)
        {
          if (_gamesScoring.Player1Score == _setRules.WinningScore && _gamesScoring.Player2Score == _setRules.WinningScore)
          {
            _currentGame = new Game(_setRules.HasAdvantagePoints);
            _games.Add(_currentGame);
            return;
          }
        }
        // Outside GameByTwo, going past the target wins, e.g. 7-6 after a 6-6 tiebreak with target
        // 6, since the raised tally target is 8.
        if (_setRules.TieGame != TieGame.GameByTwo)
        {
          if (_gamesScoring.Player1Score > _setRules.WinningScore)
          {
            _winner = Winner.Player1;
          }
          else if (_gamesScoring.Player2Score > _setRules.WinningScore)
          {
            _winner = Winner.Player2;
          }
        }
      }

      if (_winner != Winner.None)
      {
        _currentGame = null;
      }
      else
      {
        _currentGame = new Game(_setRules.HasAdvantagePoints);
        _games.Add(_currentGame);
      }
    }

    /// <summary>
    /// Only a whole-set tiebreaker ends the set straight from a point; in a games set a finished
    /// game goes through RecalculateGames.
    /// </summary>
    public void PointWon(Player player)
    {
      if (_winner != Winner.None)
      {
        throw new ScoringEndedException("Set already ended");
      }
      _currentGame.PointWon(player);
      if (_currentGame.Winner != Winner.None && _setRules.SetType == SetType.Games)
      {
        RecalculateGames();
      }
      else
      {
        if (_currentGame.Winner != Winner.None)
        {
          _winner = _currentGame.Winner;
          // A whole-set tiebreaker keeps its final points, because the current game is cleared.
          _savedPlayer1DisplayScore = _currentGame.Player1Score.ToString();
          _savedPlayer2DisplayScore = _currentGame.Player2Score.ToString();
          _savedPlayer1IntScore = _currentGame.Player1Score;
          _savedPlayer2IntScore = _currentGame.Player2Score;
          _currentGame = null;
        }
      }
    }

    public Scoring CurrentGame
    {
      get
      {
        return _currentGame;
      }
    }

    /// <summary>
    /// Every game of the set in order, tiebreakers included; its count is GamesCount and drives
    /// changeovers and serve parity.
    /// </summary>
    private readonly List<Scoring> _games = new List<Scoring>();
    private Scoring _currentGame;
    private Scoring _gamesScoring;
    private Winner _winner;


    /// <summary>
    /// Cache of the whole-set tiebreaker's points, refreshed by the score getters while a game is
    /// live and restored from state.
    /// </summary>
    private string _savedPlayer1DisplayScore;
    private int _savedPlayer1IntScore;
    private int _savedPlayer2IntScore;
    private string _savedPlayer2DisplayScore;

    /// <summary>
    /// A games set shows its game tally; a tiebreaker set shows tiebreak points and writes them to
    /// the cache as a side effect of reading.
    /// </summary>
    public string Player1DisplayScore
    {
      get
      {
        if (_setRules.SetType == SetType.Games)
        {
          return _gamesScoring.Player1Score.ToString();
        }
        if (_currentGame != null)
        {
          _savedPlayer1DisplayScore = CurrentGame.Player1Score.ToString();
        }
        return _savedPlayer1DisplayScore;
      }
    }

    public int Player1IntScore
    {
      get
      {
        if (_setRules.SetType == SetType.Games)
        {
          return _gamesScoring.Player1Score;
        }
        if (_currentGame != null)
        {
          _savedPlayer1IntScore = CurrentGame.Player1Score;
        }
        return _savedPlayer1IntScore;
      }
    }

    public int Player2IntScore
    {
      get
      {
        if (_setRules.SetType == SetType.Games)
        {
          return _gamesScoring.Player2Score;
        }
        if (_currentGame != null)
        {
          _savedPlayer2IntScore = CurrentGame.Player2Score;
        }
        return _savedPlayer2IntScore;
      }
    }
    public string Player2DisplayScore
    {
      get
      {
        if (_setRules.SetType == SetType.Games)
        {
          return _gamesScoring.Player2Score.ToString();
        }
        if (_currentGame != null)
        {
          _savedPlayer2DisplayScore = CurrentGame.Player2Score.ToString();
        }
        return _savedPlayer2DisplayScore;
      }
    }


    public Winner Winner { get { return _winner; } }

    /// <summary>
    /// A tiebreaker set takes parity from its live tiebreaker and reports false once it is cleared;
    /// in a games set each finished game flips the server and a live tiebreaker adds its own
    /// parity.
    /// </summary>
    internal bool GetDidServerChanged()
    {
      bool changed = false;
      if (_setRules.SetType == SetType.Tiebreaker)
      {
        if (_currentGame is Tiebreaker currentGame)
        {
          changed = currentGame.GetDidServerChanged();
        }
      }
      else
      {
        foreach (var game in _games)
        {
          if (game is Tiebreaker && game.Winner == Winner.None)
          {
            if (_currentGame is Tiebreaker currentGame)
            {
              changed = changed ^ currentGame.GetDidServerChanged();
            }
          }
          else if(game.Winner != Winner.None)
          {
            changed = !changed;
          }
        }
      }

      return changed;
    }

    /// <summary>
    /// IsTie and LastGame describe the final entry of the games list, finished or not, e.g. the 7-5
    /// points of a set's tiebreaker.
    /// </summary>
    public SetScore GetScore()
    {
      var setScore = new SetScore(_setRules.SetType);
      setScore.Score.Player1Score = Player1DisplayScore;
      setScore.Score.Player2Score = Player2DisplayScore;
      setScore.Score.Player1ScoreInt = Player1IntScore;
      setScore.Score.Player2ScoreInt = Player2IntScore;
      setScore.GamesCount = _games.Count;
      if (_games.Count > 0)
      {
        var lastGame = _games[_games.Count - 1];
        setScore.IsTie = lastGame is Tiebreaker;
        setScore.Winner = _winner;
        setScore.LastGame.Player1Score = lastGame.Player1DisplayScore;
        setScore.LastGame.Player2Score = lastGame.Player2DisplayScore;
        setScore.LastGame.Player1ScoreInt = lastGame.Player1Score;
        setScore.LastGame.Player2ScoreInt = lastGame.Player2Score;
      }
      return setScore;
    }

    public int GamesCount { get { return _games.Count; } }

    public SetRules Rules { get { return _setRules; } }
  }

}
