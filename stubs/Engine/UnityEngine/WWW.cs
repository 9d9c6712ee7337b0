// Stand-in for the engine's WWW and WWWForm, over real HTTP (HttpClient).
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value)
        {
            // Always multipart here, whereas Unity's WWWForm sends URL-encoded data unless binary
            // data is added.
            content.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            content.Add(new ByteArrayContent(contents), fieldName, fileName);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _client = new HttpClient();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        volatile bool _done;

        public byte[] bytes { get; private set; } = Array.Empty<byte>();
        public string error { get; private set; }

        public bool isDone
        {
            get { return _done; }
        }

        public float progress
        {
            // Only 0 or 1 here, unlike Unity's WWW, which reports partial download progress.
            get { return _done ? 1f : 0f; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public override bool keepWaiting
        {
            get { return !_done; }
        }

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            Task.Run(async () =>
            {
                try
                {
                    using HttpResponseMessage response = form == null ? await _client.GetAsync(url, _cancel.Token) : await _client.PostAsync(url, form.content, _cancel.Token);
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                _done = true;
            });
        }

        public void Dispose()
        {
            _cancel.Cancel();
        }
    }
}
