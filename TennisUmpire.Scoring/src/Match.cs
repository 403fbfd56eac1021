/*
 * Runs a whole match as a list of sets and routes each point or game to the current set. After
 * that it updates set counts, deciding-set rules, challenges and changeovers, then drops the
 * cached MatchScore so CurrentScore rebuilds it on the next read. The server is never stored per
 * point: it comes from a base flag XORed with every set's server-change parity. GetCurrentState
 * and RestoreFromState snapshot and rebuild the sets, counters and flags.
 */
using System;
using System.Collections.Generic;
using TennisUmpire.DTO;

namespace TennisUmpire.Scoring
{
  /// <summary>
  /// Pairs a set with whether it was created under the deciding-set rules, so a restore can rebuild
  /// it with the same rules.
  /// </summary>
  class SetRecord
  {
    public Set Set { get; set; }
    public bool LastSetRule { get; set; }
  }

  public class Match
  {
    private Match()
    {
    }

    /// <summary>
    /// Rejects rules from a newer engine version; the first set uses the normal set rules, and both
    /// players start with that set's challenge allowance.
    /// </summary>
    public Match(MatchRules matchRules)
    {
      if (matchRules.EngineVersion > MatchRules.CurrentEngineVersion)
      {
        throw new RulesVersionNotSupport(matchRules.EngineVersion);
      }
      Rules = matchRules;
      _currentSet = new Set(Rules.SetRules);
      _sets.Add(new SetRecord { Set = _currentSet, LastSetRule = false });
      _player1Challenges = Rules.SetRules.Challenges;
      _player2Challenges = Rules.SetRules.Challenges;
    }

    public MatchRules Rules { get; }


    public MatchState GetCurrentState()
    {
      var state = new MatchState();
      foreach (var setRecord in _sets)
      {
        var setState = new SetStateRecord 
        {
          State = setRecord.Set.GetCurrentState(),
          LastSetRule = setRecord.LastSetRule
        };
        state.SetStates.Add(setState);
      }

      state.BaseServingPlayer = _baseServingPlayer1;

      state.Player1Score = _player1Score;
      state.Player2Score = _player2Score;

      state.Winner = Winner;

      state.PlayersSwitched = _playersSwitched;
      state.IsChangeover = _isChangeover;
      state.Player1Challenges = _player1Challenges;
      state.Player2Challenges = _player2Challenges;
      return state;
    }

    /// <summary>
    /// Built on first read and cached until a scoring or challenge change clears it; SwitchPlayers
    /// and the ServingPlayer setter patch the cached copy instead.
    /// </summary>
    public MatchScore CurrentScore
    {
      get
      {
        if (_currentScore == null)
        {
          _currentScore = CalculateScore();
        }
        return _currentScore;
      }
    }

    private MatchScore CalculateScore()
    {
      var cs = new MatchScore();
      cs.Winner = Winner;
      cs.ServingPlayer = ServingPlayer;
      foreach (var setRecord in _sets)
      {
        var setScore = setRecord.Set.GetScore();
        cs.SetScores.Add(setScore);
      }

      // Once the match is won the current set is null, so the game score is blanked to empty
      // strings and zeros, and PlayerCanWinGame and IsTiebreaker stay unset.
      if (_currentSet == null || _currentSet.CurrentGame == null)
      {
        cs.CurrentGameScore.Player1Score = string.Empty;
        cs.CurrentGameScore.Player2Score = string.Empty;
        cs.CurrentGameScore.Player1ScoreInt = 0;
        cs.CurrentGameScore.Player2ScoreInt = 0;
      }
      else
      {

        cs.CurrentGameScore.Player1Score = _currentSet.CurrentGame.Player1DisplayScore;
        cs.CurrentGameScore.Player2Score = _currentSet.CurrentGame.Player2DisplayScore;
        cs.CurrentGameScore.Player1ScoreInt = _currentSet.CurrentGame.Player1Score;
        cs.CurrentGameScore.Player2ScoreInt = _currentSet.CurrentGame.Player2Score;
        cs.PlayerCanWinGame = _currentSet.CurrentGame.PlayerCanWinNextPoint;
        cs.IsTiebreaker = _currentSet.CurrentGame is Tiebreaker;
      }
      cs.IsChangeover = _isChangeover;
      cs.PlayersSwitched = _playersSwitched;
      cs.Player1Challenges = _player1Challenges;
      cs.Player2Challenges = _player2Challenges;
      return cs;
    }

    /// <summary>
    /// Runs after every point or game to decide whether players change ends, and flips the side
    /// flag when they do.
    /// </summary>
    private void CalculateChangeover()
    {
      _isChangeover = false;
      if (Winner == Winner.None || _currentSet != null)
      {
        if (_currentSet.Winner != Winner.None)
        {
          _isChangeover = _currentSet.GamesCount % 2 == 1;
        }
        else if (_currentSet.CurrentGame == null || _currentSet.CurrentGame.Winner != Winner.None)
        {
          _isChangeover = _currentSet.GamesCount % 2 == 1;
        }
        else if (_currentSet.CurrentGame != null)
        {
          // A game at 0-0 has just begun and the count includes it, so an even count means an odd
          // number of finished games, e.g. count 2 right after the first game.
          if (_currentSet.CurrentGame.Player1Score + _currentSet.CurrentGame.Player2Score == 0)
          {
            // The first game of a new set looks back at the previous set, so a 6-3 set (nine
            // games) gives a changeover before the new one.
            if (_currentSet.GamesCount == 1)
            {
              if (_sets.Count > 1)
              {
                var prev = _sets[_sets.Count - 2];
                _isChangeover = prev.Set.GamesCount % 2 == 1;
              }
            }
            else
            {
              _isChangeover = _currentSet.GamesCount % 2 == 0;
            }
          }
          else if (_currentSet.CurrentGame is Tiebreaker)
          {
            // Inside a tiebreaker ends change whenever the total points is a multiple of the rule
            // value; with 6 that is at 4-2, 7-5 and so on.
            _isChangeover = (_currentSet.CurrentGame.Player1Score + _currentSet.CurrentGame.Player2Score) % _currentSet.Rules.TiebreakerSwitchSidesPoints == 0;
          }
        }
      }
      if (_isChangeover)
      {
        _playersSwitched = !_playersSwitched;
      }
    }

    /// <summary>
    /// Replaces all sets from the snapshot, choosing normal or deciding-set rules per record before
    /// restoring each; the last restored set becomes the current set.
    /// </summary>
    public void RestoreFromState(MatchState state)
    {
      if (state == null)
      {
        throw new ArgumentNullException(nameof(state));
      }
      if (state.EngineVersion > MatchState.CurrentEntigneVersion)
      {
        throw new StateVersionNotSupport(state.EngineVersion);
      }

      _sets.Clear();

      foreach (var setStateRecord in state.SetStates)
      {
        if (setStateRecord.LastSetRule)
        {
          _currentSet = new Set(Rules.LastSetRules);
        }
        else 
        {
          _currentSet = new Set(Rules.SetRules);
        }
        _currentSet.RestoreState(setStateRecord.State);
        _sets.Add(new SetRecord { Set = _currentSet, LastSetRule = setStateRecord.LastSetRule });
      }
      Winner = state.Winner;

      _baseServingPlayer1 = state.BaseServingPlayer;

      _player1Score = state.Player1Score;

      _player2Score = state.Player2Score;


      _playersSwitched = state.PlayersSwitched;
      _isChangeover = state.IsChangeover;

      _player1Challenges = state.Player1Challenges;
      _player2Challenges = state.Player2Challenges;

      _currentScore = null;
    }

    /// <summary>
    /// XORs the parities of all sets, so only sets that moved the serve an odd number of times
    /// affect the result.
    /// </summary>
    private bool GetDidServerChanged()
    {
      var changed = false;
      foreach (var setRecord in _sets)
      {
        changed = changed ^ setRecord.Set.GetDidServerChanged();
      }
      return changed;
    }

    private Set _currentSet;

    private int _player1Score;
    private int _player2Score;

    /// <summary>
    /// Serving player when the overall parity is even; true means Player1.
    /// </summary>
    private bool _baseServingPlayer1 = true;

    private bool _playersSwitched;
    private bool _isChangeover;

    private int _player1Challenges;
    private int _player2Challenges;

    private MatchScore _currentScore;

    public Winner Winner { get; private set;	}

    /// <summary>
    /// CalculateChangeover must follow RecalculateSets, since it reads the new set that
    /// RecalculateSets may have started.
    /// </summary>
    public void PointWon(Player player)
    {
      if (Winner != Winner.None)
      {
        throw new ScoringEndedException("Match ended");
      }

      _currentSet.PointWon(player);
      RecalculateSets();
      CalculateChangeover();
      _currentScore = null;
    }

    public void GameWon(Player player)
    {
      if (Winner != Winner.None)
      {
        throw new ScoringEndedException("Match ended");
      }

      _currentSet.GameWon(player);
      RecalculateSets();
      CalculateChangeover();
      _currentScore = null;
    }

    /// <summary>
    /// Assigns the match winner directly without touching the current set; later points and games
    /// are then refused.
    /// </summary>
    public void SetWinner(Player player)
    {
      if (Winner != Winner.None)
      {
        throw new ScoringEndedException("Match ended");
      }
      if (player == Player.Player1)
      {
        Winner = Winner.Player1;
      }
      else
      {
        Winner = Winner.Player2;
      }
      _currentScore = null;
    }

    public Player ServingPlayer
    {
      get
      {
        var serverChanged = GetDidServerChanged();
        // For example, with a base of Player1 and one set that changed server, true XOR true is
        // false, so Player2 serves.
        return _baseServingPlayer1 ^ serverChanged ? Player.Player1 : Player.Player2;
      }
      set
      {
        // Only the base flag flips; the per-set parities stay intact, so the derived server
        // becomes the requested player.
        if (ServingPlayer != value)
        {
          _baseServingPlayer1 = !_baseServingPlayer1;
          if (_currentScore != null)
          {
            _currentScore.ServingPlayer = ServingPlayer;
          }
        }
      }
    }

    public void SwitchPlayers()
    {
      _playersSwitched = !_playersSwitched;
      if (_currentScore != null)
      {
        _currentScore.PlayersSwitched = _playersSwitched;
      }
    }

    private List<SetRecord> _sets = new List<SetRecord>();




    /// <summary>
    /// Credits a finished set to its winner and either ends the match at the target or opens the
    /// next set; otherwise it may grant tiebreak challenges.
    /// </summary>
    private void RecalculateSets()
    {
      var setCompleted = false;
      if (_currentSet.Winner == Winner.Player1)
      {
        _player1Score++;
        if (_player1Score >= Rules.WinningScore)
        {
          Winner = Winner.Player1;
        }
        setCompleted = true;
      }
      else if (_currentSet.Winner == Winner.Player2)
      {
        _player2Score++;
        if (_player2Score >= Rules.WinningScore)
        {
          Winner = Winner.Player2;
        }
        setCompleted = true;
      }
      if (setCompleted)
      {
        if (Winner != Winner.None)
        {
          _currentSet = null;
        }
        else
        {
          SetRules setRules;
          // Deciding-set rules apply only when defined and both players are one set from the
          // target, e.g. 2-2 with a target of 3.
          var useLastSetRules = Rules.LastSetRules != null && _player1Score == _player2Score && _player1Score == Rules.WinningScore - 1;
          if (useLastSetRules)
          {
            setRules = Rules.LastSetRules;
          }
          else
          {
            setRules = Rules.SetRules;
          }

          _currentSet = new Set(setRules);
          // Challenge counts reset to the new set's allowance instead of carrying over.
          _player1Challenges = setRules.Challenges;
          _player2Challenges = setRules.Challenges;
          _sets.Add(new SetRecord { Set = _currentSet, LastSetRule = useLastSetRules });
        }
      }
      else
      {
        if (_currentSet.Rules.SetType == SetType.Games && _currentSet.Rules.TiebreakerChallenges > 0)
        {
          if (_currentSet.CurrentGame is Tiebreaker currentGame)
          {
            // Extra challenges are added when the current game is a tiebreaker still at 0-0, which
            // is right after the game that created it.
            if (currentGame.Player1Score == 0 && currentGame.Player2Score == 0)
            {
              _player1Challenges += _currentSet.Rules.TiebreakerChallenges;
              _player2Challenges += _currentSet.Rules.TiebreakerChallenges;
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns false and changes nothing when delta is zero or the count would go negative, e.g. 1
    /// challenge with delta -2; any player other than Player1 uses the second counter.
    /// </summary>
    public bool ChangeChallenges(int delta, Player player)
    {
      if (delta != 0)
      {
        if (player == Player.Player1)
        {
          if (_player1Challenges + delta >= 0)
          {
            _player1Challenges += delta;
            _currentScore = null;
            return true;
          }
        }
        else if (_player2Challenges + delta >= 0)
        {
          _player2Challenges += delta;
          _currentScore = null;
          return true;
        }
      }

      return false;
    }
  }

}
