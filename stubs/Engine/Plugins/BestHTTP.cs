// Stand-in for BestHTTP over HttpClient: requests run in the background and their progress and
// completion callbacks run on the main thread during a frame. Zlib hands on to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);

    /// <summary>
    /// This stub never sets Aborted, ConnectionTimedOut or TimedOut because it has no abort or
    /// timeout; BestHTTP uses those states for those cases.
    /// </summary>
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public static class HTTPManager
    {
        internal static readonly HttpClient client = new HttpClient();

        public static HTTPRequest SendRequest(string url, OnRequestFinishedDelegate callback)
        {
            return new HTTPRequest(new Uri(url), callback).Send();
        }
    }

    public class HTTPResponse
    {
        readonly List<byte[]> _fragments = new List<byte[]>();

        public bool IsSuccess { get; internal set; }
        public byte[] Data { get; internal set; }

        public string DataAsText
        {
            get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
        }

        internal void AddFragment(byte[] fragment)
        {
            lock (_fragments)
            {
                _fragments.Add(fragment);
            }
        }

        public List<byte[]> GetStreamedFragments()
        {
            lock (_fragments)
            {
                if (_fragments.Count == 0)
                {
                    return null;
                }
                List<byte[]> result = new List<byte[]>(_fragments);
                _fragments.Clear();
                return result;
            }
        }
    }

    public class HTTPRequest
    {
        readonly Uri _uri;
        readonly OnRequestFinishedDelegate _callback;
        /// <summary>
        /// This field and IsKeepAlive are never read here, whereas BestHTTP uses them to apply its
        /// timeout to streamed requests and to keep the connection open.
        /// </summary>
        public bool EnableTimoutForStreaming;
        public bool UseStreaming;
        public bool IsKeepAlive;
        public OnDownloadProgressDelegate OnProgress;

        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }

        public HTTPRequest(Uri uri) : this(uri, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _callback = callback;
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            Task.Run(Download);
            return this;
        }

        async Task Download()
        {
            try
            {
                using HttpResponseMessage message = await HTTPManager.client.GetAsync(_uri, HttpCompletionOption.ResponseHeadersRead);
                HTTPResponse response = new HTTPResponse { IsSuccess = message.IsSuccessStatusCode };
                int length = (int)(message.Content.Headers.ContentLength ?? 0);
                PlayerLoop.Post(() =>
                {
                    Response = response;
                    State = HTTPRequestStates.Processing;
                });
                using Stream stream = await message.Content.ReadAsStreamAsync();
                MemoryStream data = new MemoryStream();
                byte[] buffer = new byte[16 * 1024];
                int read;
                while ((read = await stream.ReadAsync(buffer)) > 0)
                {
                    data.Write(buffer, 0, read);
                    if (UseStreaming)
                    {
                        // Fragments pile up until they are read, and the finish callback runs only
                        // once, at the end; BestHTTP also calls it while streaming, as batches of
                        // fragments arrive.
                        response.AddFragment(buffer[..read]);
                    }
                    int downloaded = (int)data.Length;
                    PlayerLoop.Post(() => OnProgress?.Invoke(this, downloaded, Math.Max(length, downloaded)));
                }
                response.Data = UseStreaming ? null : data.ToArray();
                Finish(HTTPRequestStates.Finished, response);
            }
            catch (Exception)
            {
                Finish(HTTPRequestStates.Error, null);
            }
        }

        void Finish(HTTPRequestStates state, HTTPResponse response)
        {
            PlayerLoop.Post(() =>
            {
                State = state;
                _callback?.Invoke(this, response);
            });
        }
    }
}

namespace BestHTTP.Decompression.Zlib
{
    public static class DeflateStream
    {
        public static byte[] CompressBuffer(byte[] b)
        {
            MemoryStream output = new MemoryStream();
            using (System.IO.Compression.DeflateStream zlib = new System.IO.Compression.DeflateStream(output, System.IO.Compression.CompressionLevel.Optimal))
            {
                zlib.Write(b, 0, b.Length);
            }
            return output.ToArray();
        }

        public static byte[] UncompressBuffer(byte[] compressed)
        {
            MemoryStream output = new MemoryStream();
            using (System.IO.Compression.DeflateStream zlib = new System.IO.Compression.DeflateStream(new MemoryStream(compressed), System.IO.Compression.CompressionMode.Decompress))
            {
                zlib.CopyTo(output);
            }
            return output.ToArray();
        }
    }
}
