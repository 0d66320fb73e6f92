/*
 * Starts the backend process once per test run and gives tests HTTP access to it. The module
 * initializer runs when the assembly loads: it picks a free loopback port and publishes the URL
 * through the environment. EnsureStarted launches the backend on that URL and waits until it
 * answers. Get and GetFile log in through the private LoggedIn helper, then download data as a
 * separate client would.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core;
using Newtonsoft.Json.Linq;

namespace MisaNor.Tests.Session
{
    /// <summary>
    /// The backend stand-in (stubs/Backend), started once for the test run as a process of its
    /// own on a free port of 127.0.0.1. The program is pointed at it through MISANOR_BACKEND_URL,
    /// which is set when this assembly loads, before GlobalConstants is read.
    /// </summary>
    public static class BackendStandIn
    {
        private static readonly object Gate = new object();
        private static Process _process;

        public static string Url { get; private set; }

        [ModuleInitializer]
        internal static void PointTheProgramAtTheStandIn()
        {
            // Binding port 0 lets the operating system choose a free port. The listener is stopped
            // straight away so that the backend process can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            Environment.SetEnvironmentVariable(GlobalConstants.BackendUrlVariable, Url);
            // Trace is read only once, here, so the program's log is hooked up only if the
            // variable is set before the assembly loads.
            if (Trace)
            {
                Prinonor.Common.Debugging.Logger.ReceivedLogMessage += (message, severity, caller, line, path) =>
                    Console.WriteLine($"[{severity}] {caller}: {message}");
            }
        }

        /// <summary>
        /// MISANOR_TEST_TRACE=1 writes the program's log and the stand-in's requests to the console.
        /// </summary>
        private static bool Trace => Environment.GetEnvironmentVariable("MISANOR_TEST_TRACE") == "1";

        public static void EnsureStarted()
        {
            lock (Gate)
            {
                // _process is set under the lock before the wait below. Concurrent or later
                // callers therefore never start a second process.
                if (_process != null) return;

                // The backend folder is derived from the test output path, for example
                // …/tests/MisaNor.Tests/bin/Debug becomes …/stubs/Backend/bin/Debug.
                var folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "MisaNor.Tests"), Path.Combine("stubs", "Backend"));
                var info = new ProcessStartInfo("dotnet")
                {
                    WorkingDirectory = folder,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                info.ArgumentList.Add(Path.Combine(folder, "MisaNor.Backend.dll"));
                info.ArgumentList.Add("--urls");
                info.ArgumentList.Add(Url);
                _process = Process.Start(info);
                _process.OutputDataReceived += (sender, args) => { if (Trace) Console.WriteLine("[backend] " + args.Data); };
                _process.ErrorDataReceived += (sender, args) => { if (Trace) Console.WriteLine("[backend] " + args.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                // Kill(true) ends the whole process tree when the test host exits.
                AppDomain.CurrentDomain.ProcessExit += (sender, args) => _process.Kill(true);

                using var client = new HttpClient();
                var until = DateTime.UtcNow.AddSeconds(30);
                // Polls every 200 ms. A non-success status simply retries. Connection errors are
                // swallowed only until the 30-second deadline, after which the AggregateException
                // propagates. An exited process fails at once.
                while (true)
                {
                    if (_process.HasExited) throw new InvalidOperationException($"The backend stand-in ended at start on {Url}.");
                    try
                    {
                        if (client.GetAsync(Url + "/app/updates/").Result.IsSuccessStatusCode) return;
                    }
                    catch (AggregateException) when (DateTime.UtcNow < until)
                    {
                    }
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// What the stand-in now holds under a list's root key, all pages of it, downloaded as
        /// another client would.
        /// </summary>
        public static async Task<JArray> Get(string user, string password, string path, string rootKey)
        {
            using var client = await LoggedIn(user, password);
            var items = new JArray();
            // Follows next_page links until one is null or empty, appending each page's rootKey
            // items in order.
            for (var next = "/index.php/" + path; !string.IsNullOrEmpty(next);)
            {
                var page = JObject.Parse(await client.GetStringAsync(next));
                foreach (var item in page[rootKey]) items.Add(item);
                next = (string)page["next_page"];
            }
            return items;
        }

        /// <summary>
        /// A file the stand-in serves (a PDF), downloaded as another client would.
        /// </summary>
        public static async Task<byte[]> GetFile(string user, string password, string path)
        {
            using var client = await LoggedIn(user, password);
            return await client.GetByteArrayAsync("/index.php/" + path);
        }

        /// <summary>
        /// Calls EnsureStarted itself, so the helpers work without an AppSession. The caller owns
        /// and disposes the returned client.
        /// </summary>
        private static async Task<HttpClient> LoggedIn(string user, string password)
        {
            EnsureStarted();
            var client = new HttpClient { BaseAddress = new Uri(Url) };
            var login = await client.PostAsync("/index.php/auth/login",
                new StringContent(new JObject { ["username"] = user, ["password"] = password }.ToString(), System.Text.Encoding.UTF8, "application/json"));
            var token = JObject.Parse(await login.Content.ReadAsStringAsync())["accesstoken"].ToString();
            // The token from the login reply's "accesstoken" field is sent with the custom
            // "Accesstoken" scheme on every later request.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Accesstoken", $"token=\"{token}\"");
            return client;
        }
    }
}
