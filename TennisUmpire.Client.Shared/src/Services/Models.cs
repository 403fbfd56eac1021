/*
 * Defines the client's data shapes: log payloads with exception details, paged results, provider
 * access tokens, a match timer snapshot, doubles player info, match rules, invite links,
 * tournament models for editing, listing and reading, and upgrade prices. It also holds the base
 * match exception and its not-started subclass. Most models are settable property bags;
 * MatchTimerData instead fixes every value in its constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Services
{
    [ JsonObject ]
    public class LogModel
    {
        public string Message { get; set; }
        /// <summary>
        /// A public field rather than a property; with JsonObject's default opt-out member
        /// serialization Newtonsoft still writes it.
        /// </summary>
        public List<ExceptionDetails> Exceptions;
        public DateTimeOffset LoggedTime { get; set; }
        public string AppVersion { get; set; }
    }

    [ JsonObject ]
    public class PagedResponse<T>
    {
        public List<T> Records { get; set; }
        public string ContinuationToken { get; set; }
    }

    [ JsonObject ]
    public class ExceptionDetails
    {
        public string Message { get; set; }
        public string Type { get; set; }
        public string StackTrace { get; set; }
    }

    /// <summary>
    /// Pairs an access token with the provider enum it belongs to.
    /// </summary>
    public class TokenData
    {
        public ProviderEnum Provider { get; set; }
        public string AccessToken { get; set; }
    }

    public class MatchTimerData
    {
        /// <summary>
        /// Parameter order differs from assignment order: breakType sits between breakTime and
        /// gameStartTimerUtc, so positional callers must follow this list. The properties are
        /// get-only, so these values cannot change afterwards.
        /// </summary>
        public MatchTimerData
        (
            MatchStatus matchStatus,
            bool isTimerRunning,
            DateTime? playedTimerStartUtc,
            TimeSpan playedTime,
            DateTime? breakStartTimerUtc,
            TimeSpan breakTime,
            MatchBreakType breakType,
            DateTime? gameStartTimerUtc,
            TimeSpan gameTime
        )
        {
            MatchStatus = matchStatus;
            IsTimerRunning = isTimerRunning;
            PlayedTimerStartUtc = playedTimerStartUtc;
            PlayedTime = playedTime;
            BreakStartTimerUtc = breakStartTimerUtc;
            BreakTime = breakTime;
            GameStartTimerUtc = gameStartTimerUtc;
            GameTime = gameTime;
            BreakType = breakType;
        }

        public MatchStatus MatchStatus { get; }
        public bool IsTimerRunning { get; }
        public DateTime? PlayedTimerStartUtc { get; }
        public TimeSpan PlayedTime { get; }
        public DateTime? BreakStartTimerUtc { get; }
        public TimeSpan BreakTime { get; }
        public DateTime? GameStartTimerUtc { get; }
        public TimeSpan GameTime { get; }
        public MatchBreakType BreakType { get; }
    }

    /// <summary>
    /// Holds an id and a name for four players, A and B on each of sides 1 and 2, as plain strings
    /// with no checks.
    /// </summary>
    public class DoublesInfo
    {
        public string Player1AId { get; set; }
        public string Player1AName { get; set; }
        public string Player1BId { get; set; }
        public string Player1BName { get; set; }
        public string Player2AId { get; set; }
        public string Player2AName { get; set; }
        public string Player2BId { get; set; }
        public string Player2BName { get; set; }
    }

    public class MatchException : Exception
    {
        /// <summary>
        /// Internal, so code outside the assembly cannot create or derive from MatchException
        /// through it; MatchNotStartedException offers a public parameterless constructor instead.
        /// </summary>
        internal MatchException( string message ) : base( message )
        {
        }
    }

    public class MatchNotStartedException : MatchException
    {
        public MatchNotStartedException() : base( "Match not started" )
        {
        }
    }

    /// <summary>
    /// Wraps a rules set with its Id and an IsCustom flag.
    /// </summary>
    public class MatchRulesModel
    {
        public int Id { get; set; }
        public bool IsCustom { get; set; }
        public MatchRules Rules { get; set; }
    }

    /// <summary>
    /// Describes an invite link and whether it allows entering scores.
    /// </summary>
    public class InviteLinkData
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public bool AllowEnterScore { get; set; }
    }

    /// <summary>
    /// Common tournament fields shared by the update and read models, which each add their own
    /// Courts list.
    /// </summary>
    public class TournamentBaseModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
    }

    public class TournamentUpdateModel : TournamentBaseModel
    {
        public DateTimeOffset CreatedTime { get; set; }
        /// <summary>
        /// Courts is get-only and starts empty, so callers fill it with Add rather than assigning a
        /// new list.
        /// </summary>
        public List<TournamentCourtUpdateModel> Courts { get; } = [];
    }

    public class TournamentCourtUpdateModel
    {
        public string CourtId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A slimmer shape for lists, with no location or courts.
    /// </summary>
    public class TournamentListItemModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
    }

    public class TournamentReadModel : TournamentBaseModel
    {
        public DateTime SortTime { get; set; }
        public string Code { get; set; }
        public bool IsUltimate { get; set; }
        /// <summary>
        /// Same get-only, start-empty pattern as the update model, but each court also carries its
        /// match id, player names and score.
        /// </summary>
        public List<TournamentCourtReadModel> Courts { get; } = [];
    }

    public class TournamentCourtReadModel
    {
        public string CourtId { get; set; }
        public string MatchId { get; set; }
        public string Name { get; set; }
        public string Player1Name { get; set; }
        public string Player2Name { get; set; }
        public MatchScore Score { get; set; }
    }

    /// <summary>
    /// Holds each price as a string with a separate currency code and an owned flag, for six
    /// products: individual lifetime, individual annual and monthly subscriptions, chair umpire,
    /// tournament admin and tournament admin ultimate.
    /// </summary>
    public class UpgradePrices
    {
        public string IndividualLifetimePrice { get; set; }
        public string IndividualLifetimeCurrencyCode { get; set; }
        public bool IsIndividualLifetimeOwned { get; set; }
        public string SubscriptionIndividualAnnualPrice { get; set; }
        public string SubscriptionIndividualAnnualCurrencyCode { get; set; }
        public bool IsIndividualAnnualSubscriptionOwned { get; set; }
        public string SubscriptionIndividualMonthlyPrice { get; set; }
        public string SubscriptionIndividualMonthlyCurrencyCode { get; set; }
        public bool IsIndividualMonthlySubscriptionOwned { get; set; }
        public string SubscriptionChairUmpirePrice { get; set; }
        public string SubscriptionChairUmpireCurrencyCode { get; set; }
        public bool IsChairUmpireSubscriptionOwned { get; set; }
        public string SubscriptionTournamentAdminPrice { get; set; }
        public string SubscriptionTournamentAdminCurrencyCode { get; set; }
        public bool IsTournamentAdminSubscriptionOwned { get; set; }
        public string SubscriptionTournamentAdminUltimatePrice { get; set; }
        public string SubscriptionTournamentAdminUltimateCurrencyCode { get; set; }
        public bool IsTournamentAdminUltimateSubscriptionOwned { get; set; }
    }
}
