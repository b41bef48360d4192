using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace mitevex
{
    /// <summary>
    /// Posts form fields to one URL; the WWW runs in a coroutine on the GameObject given to createHttp.
    /// </summary>
    public class http
    {
        public delegate void onResultDelegate(WWW www);

        class Runner : MonoBehaviour
        {
        }

        string mUrl;
        MonoBehaviour mRunner;

        public string url
        {
            get { return mUrl; }
        }

        public static http createHttp(string url, GameObject go)
        {
            http h = new http();
            h.mUrl = url;
            h.mRunner = utils.tryComponent<Runner>(go);
            return h;
        }

        /// Each entry of fields becomes a form field; cb gets the finished WWW.
        public void post(Hashtable fields, onResultDelegate cb = null)
        {
            WWWForm form = new WWWForm();
            foreach (DictionaryEntry kv in fields) {
                form.AddField(kv.Key.ToString(), Convert.ToString(kv.Value, CultureInfo.InvariantCulture) ?? "");
            }
            mRunner.StartCoroutine(doPost(form, cb));
        }

        IEnumerator doPost(WWWForm form, onResultDelegate cb)
        {
            WWW www = new WWW(mUrl, form);
            yield return www;
            if (cb != null) cb(www);
        }
    }
}
