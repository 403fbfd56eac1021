/*
 * Exception raised when match rules carry a newer, unsupported engine version.
 */
using System;

namespace TennisUmpire.Scoring
{
  public class RulesVersionNotSupport : Exception
  {
    public RulesVersionNotSupport(int version) : base($"Rules version {version} not supported")
    {

    }
  }
}
