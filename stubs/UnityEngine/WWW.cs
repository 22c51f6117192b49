// Stands in for UnityEngine.WWW: a real HTTP GET on a background task, after
// StandIn.Settings.MapUrl has pointed outside host names (the nutrition API) at this machine. A
// file:// address reads the local file. A coroutine that yields it waits until it is done.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;

        public WWW(string url)
        {
            Task.Run(() => Fetch(url));
        }

        public bool isDone { get { return m_Done; } }

        public override bool keepWaiting { get { return !m_Done; } }

        // Null on success; otherwise the failure, or the HTTP status such as "404 Not Found".
        public string error { get; private set; }

        public byte[] bytes { get; private set; } = new byte[0];

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        // Spaces become '+', as in Unity.
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void Dispose()
        {
            m_Cancel.Cancel();
        }

        async Task Fetch(string url)
        {
            try
            {
                Uri uri = new Uri(Settings.MapUrl(url));
                if (uri.IsFile)
                {
                    bytes = await File.ReadAllBytesAsync(uri.LocalPath, m_Cancel.Token);
                }
                else
                {
                    using (HttpResponseMessage response = await s_Client.GetAsync(uri, m_Cancel.Token))
                    {
                        bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
                        if (!response.IsSuccessStatusCode)
                            error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure (bad address, refused connection, missing file, cancelled) ends the
                // request with an error instead of leaving the coroutine waiting.
                error = e.Message;
            }
            m_Done = true;
        }
    }
}
