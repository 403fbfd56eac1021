/*
 * Sign-in providers are numbered from 1, so the default value 0 names none.
 */
namespace TennisUmpire.Client.Shared.Services
{
    public enum ProviderEnum
    {
        Facebook = 1,
        Google = 2,
        Apple = 3,
    }

    /// <summary>
    /// Const aliases of the enum values, usable wherever a constant is required.
    /// </summary>
    public static class Providers
    {
        public const ProviderEnum Facebook = ProviderEnum.Facebook;
        public const ProviderEnum Google = ProviderEnum.Google;
        public const ProviderEnum Apple = ProviderEnum.Apple;
    }
}
