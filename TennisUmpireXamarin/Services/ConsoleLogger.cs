/*
 * Each of the three logging methods passes a label and a text to Write, which prints one console
 * line with any properties appended. For example, Warn("x", {a=1, b=2}) prints "Warning: x a=1,
 * b=2".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Logging;

namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// Writes reports, events and warnings to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void Report(Exception ex, IDictionary<string, string> properties = null)
        {
            // The exception's ToString includes its type, message and stack trace.
            Write("Error", ex.ToString(), properties);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Write("Event", name, properties);
        }

        public void Warn(string message, IDictionary<string, string> properties = null)
        {
            Write("Warning", message, properties);
        }

        private static void Write(string kind, string text, IDictionary<string, string> properties)
        {
            // Null properties add nothing, while an empty dictionary leaves a single trailing
            // space.
            var details = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine($"{kind}: {text}{details}");
        }
    }
}
