/*
 * Empty dialog service; each resolve builds a new instance.
 */
using TennisUmpire.Client.Dialogs;

namespace TennisUmpireXamarin.Services
{
    public class AppDialogService : IAppDialogService
    {
    }
}
