/*
 * Prism event carrying a MatchScore and a NewPoint flag. Both are fixed at construction and
 * read-only afterwards, so subscribers can't change them.
 */
using Prism.Events;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Events
{
    public class ScoreChangedEventData
    {
        public ScoreChangedEventData(MatchScore matchScore, bool newPoint)
        {
            MatchScore = matchScore;
            NewPoint = newPoint;
        }

        public MatchScore MatchScore { get; }

        public bool NewPoint { get; }
    }

    public class ScoreChangedEvent : PubSubEvent<ScoreChangedEventData>
    {
    }
}
