/*
 * Exception thrown when a point or result arrives after scoring has finished.
 */
using System;

namespace TennisUmpire.Scoring
{
  public class ScoringEndedException : Exception
  {
    public ScoringEndedException(string message) : base(message)
    {

    }
  }
}
