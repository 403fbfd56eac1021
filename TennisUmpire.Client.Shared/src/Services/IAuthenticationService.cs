/*
 * Signs a user in through a chosen provider and out again, and exposes the user's name and id.
 */
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IAuthenticationService
    {
        Task SignOutAsync();

        bool IsAuthenticated { get; }
        string UserName { get; }
        string UserId { get; }

        Task SignInAsync(ProviderEnum provider);
    }
}
