// Stand-in for UnityEngine (the Unity engine): WWW — real HTTP GET, or POST of a WWWForm (urlencoded), and file://
// reads, done off the main thread; WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { mFields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient sClient = new HttpClient();
        internal readonly Task mTask;
        volatile bool mDone;
        byte[] mBytes = new byte[0];
        string mError;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            lock (Host.sInFlight) Host.sInFlight.Add(this);
            mTask = Task.Run(() => Fetch(url, form));
        }

        async Task Fetch(string url, WWWForm form)
        {
            try {
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) {
                    mBytes = File.ReadAllBytes(new Uri(url).LocalPath);
                } else {
                    var resp = form == null ? await sClient.GetAsync(url) : await sClient.PostAsync(url, new FormUrlEncodedContent(form.mFields));
                    mBytes = await resp.Content.ReadAsByteArrayAsync();
                    if (!resp.IsSuccessStatusCode) mError = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            } catch (Exception e) {
                mError = e.Message;
            } finally {
                mDone = true;
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return mDone; } }
        /// <summary>
        /// Progress jumps from 0 straight to 1 when the fetch ends in this stub, where Unity
        /// reports the fraction downloaded as it goes.
        /// </summary>
        public float progress { get { return mDone ? 1f : 0f; } }
        public string error { get { return mDone ? mError : null; } }
        public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }
        public string text { get { return mDone ? Encoding.UTF8.GetString(mBytes).TrimStart('\uFEFF') : ""; } }
        public Texture2D texture { get { return Texture2D.FromBytes(bytes); } }
        /// <summary>
        /// Dispose does nothing here, while Unity's aborts a download still running.
        /// </summary>
        public void Dispose() { }
    }
}
