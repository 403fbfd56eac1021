/*
 * String error codes kept as constants so every comparison uses one literal.
 */
namespace TennisUmpire.DTO
{
	public class ErrorCodes
	{
		/// <summary>
		/// Two codes are digit strings, the rest are words.
		/// </summary>
		public const string PlayerHasMatches = "1";
		public const string PlayerLinkNotFound = "2";
		public const string GoogleIdIsUsed = "googleId_is_used";
		public const string FacebookIdIsUsed = "facebookId_is_used";
		public const string AppleIdIsUsed = "appleId_is_used";
		public const string UsersExist = "users_exist";
		public const string SelfPlayerExists = "self_player_exists";
	}
}
