/*
 * Runs a separately built score server as a child process, shared by the whole test collection,
 * and exposes its address. The constructor reads the server's DLL path from assembly metadata,
 * picks a free loopback port, launches the server with dotnet, and blocks until an HTTP request to
 * its root gets any response. If that does not happen within 30 seconds, or the process exits, it
 * cleans up and throws. Dispose kills the whole process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TennisUmpire.Tests
{
    /// <summary>
    /// Starts the built score server stand-in (stubs/ScoreServer) once for the collection, on
    /// 127.0.0.1 and a free port, and kills it at the end.
    /// </summary>
    public sealed class ScoreServerFixture : IDisposable
    {
        readonly Process _process;

        public string Url { get; }

        public ScoreServerFixture()
        {
            var dll = typeof(ScoreServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "ScoreServerDll").Value;
            // Fails early, naming the path, when the DLL has not been built.
            if (!File.Exists(dll))
                throw new FileNotFoundException("The score server stand-in is not built", dll);
            Url = $"http://127.0.0.1:{AppHost.FreePort()}";
            // Uses the host named in DOTNET_HOST_PATH when set, otherwise dotnet from PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { dll, "--urls", Url },
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            _process = Process.Start(start);
            // Output is read and discarded so the redirected pipes keep draining and the child
            // cannot stall on a full buffer.
            _process.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            WaitUntilAnswering();
        }

        void WaitUntilAnswering()
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            // Any HTTP response, even an error status, counts as answering; connection failures
            // and 2-second timeouts are retried every 100 ms.
            for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline && !_process.HasExited; Thread.Sleep(100))
            {
                try
                {
                    http.GetAsync(Url + "/").GetAwaiter().GetResult();
                    return;
                }
                catch (HttpRequestException) { }
                catch (TaskCanceledException) { }
            }
            // Cleans up here because a failing constructor leaves xUnit no instance to dispose.
            Dispose();
            throw new InvalidOperationException("The score server stand-in did not answer at " + Url);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Passing true also kills the server's child processes.
                _process.Kill(true);
                _process.WaitForExit(5000);
            }
            _process.Dispose();
        }
    }

    /// <summary>
    /// Test classes join this collection by name to share one server instance.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ScoreServerCollection : ICollectionFixture<ScoreServerFixture>
    {
        public const string Name = "Score server";
    }
}
