/*
 * Exception type carrying only a message, for reporting an inconsistent match state.
 */
using System;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class InconsitentMatchState : Exception
    {
        public InconsitentMatchState(string message)
            : base(message)
        {
        }
    }
}
