// Stand-in for a server of the print agent (cloud, MPS, Blueprint, FendeNor service): keeps what it is sent, per base URL, in one file under the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ElteLix.PrintAgent.ServerStandIns
{
    public sealed class ServerStandIn
    {
        static readonly object Gate = new object();

        readonly string stateFile;

        ServerStandIn(string baseUrl)
        {
            BaseUrl = baseUrl;
            var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(baseUrl.ToLowerInvariant()))).Substring(0, 16);
            stateFile = Path.Combine(StateFolder, name + ".json");
        }

        /// <summary>Folder of the state files; one file per server.</summary>
        public static string StateFolder { get; set; } = Path.Combine(Path.GetTempPath(), "ElteLix.ServerStandIns");

        public string BaseUrl { get; }

        /// <summary>The server at the base URL; a URL that is not absolute http(s) cannot be reached (WebException).</summary>
        public static ServerStandIn For(string baseUrl)
        {
            if (!Uri.TryCreate(baseUrl ?? string.Empty, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new WebException("No server at '" + baseUrl + "'", WebExceptionStatus.NameResolutionFailure);
            return new ServerStandIn(uri.AbsoluteUri);
        }

        /// <summary>Keeps the content under the collection and id, replacing what was there.</summary>
        public void Put(string collection, string id, string content) => Change(state =>
        {
            if (!state.TryGetValue(collection, out var items))
                state[collection] = items = new Dictionary<string, string>();
            items[id] = content;
        });

        public bool Remove(string collection, string id)
        {
            var removed = false;
            Change(state => removed = state.TryGetValue(collection, out var items) && items.Remove(id));
            return removed;
        }

        /// <summary>The content kept under the collection and id, or null.</summary>
        public string Get(string collection, string id) =>
            Read().TryGetValue(collection, out var items) && items.TryGetValue(id, out var content) ? content : null;

        /// <summary>Everything kept under the collection, by id.</summary>
        public IReadOnlyDictionary<string, string> List(string collection) =>
            Read().TryGetValue(collection, out var items) ? items : new Dictionary<string, string>();

        Dictionary<string, Dictionary<string, string>> Read()
        {
            lock (Gate)
            {
                return File.Exists(stateFile)
                    ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(stateFile))
                    : new Dictionary<string, Dictionary<string, string>>();
            }
        }

        void Change(Action<Dictionary<string, Dictionary<string, string>>> change)
        {
            lock (Gate)
            {
                var state = Read();
                change(state);
                Directory.CreateDirectory(StateFolder);
                File.WriteAllText(stateFile, JsonSerializer.Serialize(state));
            }
        }
    }
}
