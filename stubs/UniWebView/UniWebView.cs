// Stand-in for UniWebView (an in-game web view plug-in, namespace UT): nothing is drawn. Load fetches the url over
// HTTP with WWW and reports the outcome; RequestClose stands for the user's close button.
using System.Collections;
using UnityEngine;

namespace UT {
    public class UniWebView : MonoBehaviour {
        public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
        public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

        public event LoadCompleteDelegate OnLoadComplete;
        public event WebViewShouldCloseDelegate OnWebViewShouldClose;

        public string url;
        public bool visible { get; private set; }
        public bool toolBarShown { get; private set; }

        public void Load() {
            StartCoroutine(load(url));
        }

        IEnumerator load(string u) {
            WWW www = new WWW(u);
            yield return www;
            if (OnLoadComplete != null) {
                OnLoadComplete(this, www.error == null, www.error);
            }
        }

        public void Show() {
            visible = true;
        }

        public void Hide() {
            visible = false;
        }

        public void ShowToolBar(bool animate) {
            toolBarShown = true;
        }

        public void HideToolBar(bool animate) {
            toolBarShown = false;
        }

        // Host/test: the user pressed close. The view closes (hidden, then destroyed) when a handler answers true.
        public void RequestClose() {
            bool close = false;
            if (OnWebViewShouldClose != null) {
                foreach (WebViewShouldCloseDelegate d in OnWebViewShouldClose.GetInvocationList()) {
                    close |= d(this);
                }
            }
            if (close) {
                Hide();
                Destroy(this);
            }
        }
    }
}
