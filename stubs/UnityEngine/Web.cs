// Stand-in for the Unity engine: WWW downloads (sent to WWW_BASE_URL when it is set) and PlayerPrefs,
// kept in a file in the working directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Downloads in the background; a coroutine that yields it resumes once it is done.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;

        public string url { get; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }
        public bool isDone { get { return done; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() => Download(Target(url)));
        }

        // With WWW_BASE_URL set, scheme://host/path goes to that base with the same path.
        static string Target(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("WWW_BASE_URL");
            if (string.IsNullOrEmpty(baseUrl)) return url;
            return baseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        async Task Download(string target)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(target))
                {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
        }

        // Lets go of the downloaded data.
        public void Dispose() { bytes = new byte[0]; }
    }

    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.txt";

        public static string GetString(string key)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Each call rewrites the file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in prefs) lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(file, lines);
        }

        static Dictionary<string, string> Load()
        {
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) prefs[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            return prefs;
        }
    }
}
