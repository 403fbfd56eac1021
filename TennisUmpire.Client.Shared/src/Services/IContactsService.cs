/*
 * Reads contact names, either all of them or those matching search text, and requests contacts
 * permission with a bool result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IContactsService
    {
        Task<List<string>> FindContactsAsync(string searchText);
        Task<List<string>> GetContactsAsync();
        bool RequestContactsPermission();
    }
}
