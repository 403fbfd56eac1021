// Stand-in for Prism's logging abstractions (Prism is not served): only the members this project calls.
using System;
using System.Collections.Generic;

namespace Prism.Logging
{
    public interface ICrashesService
    {
        void Report(Exception ex, IDictionary<string, string> properties = null);
    }

    public interface ILogger : ICrashesService
    {
        void TrackEvent(string name, IDictionary<string, string> properties = null);
        void Warn(string message, IDictionary<string, string> properties = null);
    }
}
