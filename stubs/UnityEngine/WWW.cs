// Headless stand-in for the Unity engine (see README): WWW and WWWForm (real HTTP GET/POST with HttpClient, in the background).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        /// <summary>
        /// Requests give up after 60 seconds with the error Request timeout; Unity's WWW sets no
        /// timeout of its own.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        readonly string m_Url;
        volatile bool m_IsDone;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Texture2D m_Texture;
        readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form?.data, form?.ContentType, form?.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, "application/x-www-form-urlencoded", null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, "application/x-www-form-urlencoded", headers) { }

        WWW(string url, byte[] postData, string contentType, Dictionary<string, string> headers)
        {
            m_Url = url;
            Task.Run(() => Fetch(postData, contentType, headers));
        }

        async Task Fetch(byte[] postData, string contentType, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
                if (postData != null)
                {
                    var content = new ByteArrayContent(postData);
                    content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    req.Content = content;
                }
                if (headers != null)
                    foreach (var kv in headers)
                        if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(kv.Key);
                            req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        }
                using (HttpResponseMessage resp = await s_Client.SendAsync(req).ConfigureAwait(false))
                {
                    byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    lock (m_ResponseHeaders)
                    {
                        m_ResponseHeaders["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        foreach (var h in resp.Headers) m_ResponseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) m_ResponseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    }
                    m_Bytes = body ?? new byte[0];
                    if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is TaskCanceledException ? "Request timeout" : (e.InnerException?.Message ?? e.Message);
            }
            finally
            {
                m_IsDone = true;
            }
        }

        public string url => m_Url;
        public bool isDone => m_IsDone;
        /// <summary>
        /// Jumps from 0 straight to 1 when the fetch ends, unlike Unity, which reports partial
        /// download progress in between.
        /// </summary>
        public float progress => m_IsDone ? 1f : 0f;
        public string error => m_IsDone ? m_Error : null;
        public byte[] bytes => m_IsDone ? m_Bytes : new byte[0];

        public string text
        {
            get
            {
                if (!m_IsDone) return "";
                byte[] b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { lock (m_ResponseHeaders) return new Dictionary<string, string>(m_ResponseHeaders); }
        }

        // The picture itself is not decoded (headless): a blank placeholder named after the URL.
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) m_Texture = (Texture2D)Resources.CreatePlaceholder(typeof(Texture2D), m_Url);
                return m_Texture;
            }
        }

        public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => s == null ? null : WebUtility.UrlDecode(s);

        /// <summary>
        /// Empty here, so the background fetch keeps running and its results stay readable, while
        /// Unity's Dispose releases the underlying request.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_Fields = new List<(string, byte[], string, string)>();
        bool m_Multipart;
        /// <summary>
        /// The same fixed boundary serves every form, unlike Unity, which builds a random boundary
        /// for each form.
        /// </summary>
        readonly string m_Boundary = "----HeadlessUnityBoundary7MA4YWxkTrZu0gW";

        public WWWForm() { }

        public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal string ContentType => m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";

        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", ContentType } };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!m_Multipart)
                {
                    var sb = new StringBuilder();
                    foreach (var f in m_Fields)
                    {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(WWW.EscapeURL(f.name)).Append('=').Append(WWW.EscapeURL(Encoding.UTF8.GetString(f.data)));
                    }
                    return Encoding.UTF8.GetBytes(sb.ToString());
                }
                void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in m_Fields)
                {
                    W("--" + m_Boundary + "\r\n");
                    if (f.fileName == null)
                        W("Content-Disposition: form-data; name=\"" + f.name + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    else
                        W("Content-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
