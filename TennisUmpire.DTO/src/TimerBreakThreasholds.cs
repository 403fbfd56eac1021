/*
 * Holds one time limit for each kind of break: between points, at a changeover, between sets, for
 * rest, and for a medical break.
 */
using System;

namespace TennisUmpire.DTO
{
    public class TimerBreakThreasholds
    {
        public TimeSpan Point { get; set; }
        
        public TimeSpan GameChangeover { get; set; }
        
        public TimeSpan Set { get; set; }

        public TimeSpan Rest { get; set; }

        public TimeSpan Medical { get; set; }
    }
}
