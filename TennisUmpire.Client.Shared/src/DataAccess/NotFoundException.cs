/*
 * Signals that a requested row does not exist; it carries only a message.
 */
using System;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
