/*
 * Exception raised when a saved match state has an unsupported engine version.
 */
using System;

namespace TennisUmpire.Scoring
{
  public class StateVersionNotSupport : Exception
  {
    public StateVersionNotSupport(int version) : base($"Rules version {version} not supported")
    {

    }
  }
}
