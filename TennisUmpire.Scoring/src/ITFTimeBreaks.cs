/*
 * Holds shared, reassignable TimeSpan values for pauses between points, at changeovers, between
 * sets, for rests and for medical timeouts.
 */
using System;

namespace TennisUmpire.Scoring
{
  public class ITFTimeBreaks
  {
    public static TimeSpan BetweenPoints = TimeSpan.FromSeconds(20);
    public static TimeSpan Changeover = TimeSpan.FromSeconds(90);
    public static TimeSpan BetweenSets = TimeSpan.FromSeconds(120);
    public static TimeSpan Rest = TimeSpan.FromMinutes(10);
    public static TimeSpan MedicalTimeout = TimeSpan.FromMinutes(3);
  }
}
