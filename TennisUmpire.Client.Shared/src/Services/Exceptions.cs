/*
 * Declares exception types for client outcomes: missing matches, players, player links or
 * tournaments, authorization and availability failures, network problems, bad requests and
 * conflicting player states. Each carries a fixed message unless a constructor takes one.
 */
using System;

namespace TennisUmpire.Client.Shared.Services
{
    public class MatchNotFoundException : Exception
    {
        public MatchNotFoundException() : base( "Match not found" )
        {
        }
    }

    public class UnauthorizedException : Exception
    {
        public UnauthorizedException() : base( "Not authorized" )
        {
        }
    }

    public class NetworkConnectionException : Exception
    {
        /// <summary>
        /// Keeps the underlying failure as InnerException so the original cause stays available to
        /// handlers.
        /// </summary>
        public NetworkConnectionException(Exception innerException) : base( "Network connection issues.", innerException )
        {
        }
    }

    public class BadRequestException : Exception
    {
        public BadRequestException() : base( "Bad request." )
        {
        }

        /// <summary>
        /// Lets the thrower replace the default text with a specific message.
        /// </summary>
        public BadRequestException( String message ) : base( message )
        {
        }
    }

    public class ServiceNotAvailableException : Exception
    {
        public ServiceNotAvailableException() : base( "Service not available" )
        {
        }
    }

    public class PlayerNotFoundException : Exception
    {
        public PlayerNotFoundException() : base( "Player not found" )
        {
        }
    }

    /// <summary>
    /// Signals that a player cannot be deleted while matches still refer to them.
    /// </summary>
    public class PlayerHasMatches : Exception
    {
        public PlayerHasMatches() : base( "Player has matches and cannot be deleted" )
        {
        }
    }

    public class SelfPlayerExists : Exception
    {
        public SelfPlayerExists() : base( "Player defined as 'Self' aready exists for this user" )
        {
        }
    }

    public class LoginLinkConflictException : Exception
    {
        /// <summary>
        /// Has no default text; the thrower must supply the message.
        /// </summary>
        public LoginLinkConflictException( string message ) : base( message )
        {
        }
    }

    public class PlayerLinkNotFoundException : Exception
    {
        public PlayerLinkNotFoundException() : base( "Player link not found" )
        {
        }
    }

    public class TournamentNotFoundException : Exception
    {
        public TournamentNotFoundException() : base( "Tournament not found" )
        {
        }
    }
}
