/*
 * Gives the app's version as a string.
 */
using System;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IAppVersion
    {
        string Version { get; }
    }
}
