// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseClient, the SDK's entry point.
// Initialize keeps the configuration; every Parse call then runs on another thread against the
// in-process server stand-in (Parse.Server.LocalServer), which answers only an address on this
// machine (host "localhost" or this machine's name).
using System;
using System.Threading.Tasks;
using Parse.Server;
using UnityEngine;

namespace Parse
{
    public static class ParseClient
    {
        public struct Configuration
        {
            public string ApplicationId { get; set; }
            public string Server { get; set; }
            public string WindowsKey { get; set; }
        }

        private static readonly object mutex = new object();
        private static Configuration? current;

        static ParseClient()
        {
            Engine.ResetHook += () => { lock (mutex) current = null; };
        }

        public static Configuration CurrentConfiguration
        {
            get { lock (mutex) return current ?? default(Configuration); }
        }

        public static void Initialize(Configuration configuration)
        {
            lock (mutex)
            {
                current = configuration;
            }
        }

        /// <summary>Runs one request to the server on another thread, as the SDK's HTTP client does.</summary>
        internal static Task<T> Run<T>(Func<string, T> request)
        {
            return Task.Run(() =>
            {
                string sessionToken = ParseUser.CurrentSessionToken;
                CheckServer();
                return request(sessionToken);
            });
        }

        internal static Task Run(Action<string> request)
        {
            return Run<object>(token => { request(token); return null; });
        }

        private static void CheckServer()
        {
            Configuration? configuration;
            lock (mutex)
                configuration = current;
            if (configuration == null)
                throw new InvalidOperationException("ParseClient.Initialize has not been called yet");

            string server = configuration.Value.Server;
            Uri uri;
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "Invalid server address: " + server);
            if (!LocalServer.Serves(uri.Host))
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed,
                    string.Format("Connection refused ({0}:{1})", uri.Host, uri.Port));
        }
    }
}
