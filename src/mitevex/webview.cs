/*
 * Hosts a UniWebView on a GameObject so Lua can open a URL, show or hide the page, and get load,
 * error and close callbacks. create attaches the component, and open reuses or adds the
 * UniWebView, replaces the earlier close and load delegates, applies the toolbar option and starts
 * the load.
 */
using UnityEngine;
using UT;
using LuaInterface;

namespace mitevex {
	public class webview:MonoBehaviour {
		//webview-------------------------------------
		public UniWebView view;
		UniWebView.WebViewShouldCloseDelegate mOnClose;
		UniWebView.LoadCompleteDelegate mOnLoad;

		void Start() {}
		public static webview create(GameObject parent = null) {
			if (null == parent) {
				// With no parent, whatever GameObject FindObjectOfType returns hosts the
				// component.
				parent = (GameObject)GameObject.FindObjectOfType(typeof(GameObject));
			}
			return utils.tryComponent<webview>(parent);
		}

		public void show(bool b) {
			if (view != null) {
				if (b) {
					view.Show();
				} else {
					view.Hide();
				}
			}
		}

		public void open(string url, LuaTable options = null, object fnLuaOnLoad = null, object fnLuaOnClose = null, object fnLuaOnError = null) {
			view = this.GetComponent<UniWebView>();
			if (null == view) {
				view = this.gameObject.AddComponent<UniWebView>();
			}

			// The previous delegate is removed before the new one is stored and added, so repeated
			// open calls keep one handler each.
			view.OnWebViewShouldClose -= mOnClose;
			view.OnWebViewShouldClose += mOnClose = delegate(UniWebView webView) {
				if (webView == view) {
					// Clearing view turns show into a no-op until open runs again, and returning
					// true lets this view close.
					view = null;
					if (fnLuaOnClose != null) {
						LuaFunction fn = (LuaFunction)fnLuaOnClose;
						fn.Call();
					}
					return true;
				} else {
					return false;
				}
			};

			view.OnLoadComplete -= mOnLoad;
			view.OnLoadComplete += mOnLoad = delegate(UniWebView webView, bool success, string errorMessage) {
				if (success) {
					webView.Show();
					if (fnLuaOnLoad != null) {
						LuaFunction fn = (LuaFunction)fnLuaOnLoad;
						fn.Call();
					}
				} else {
					if (fnLuaOnError != null) {
						LuaFunction fn = (LuaFunction)fnLuaOnError;
						fn.Call(errorMessage);
					} else {
						Debug.LogWarning("WebView load failed: " + url + ", msg: " + errorMessage);
					}
				}
			};
	
			view.url = url;
			// The toolbar entry must hold a bool; when it is absent, the toolbar is left as it is.
			if (options != null && options["toolbar"] != null) {
				if ((bool)options["toolbar"]) {
					this.view.ShowToolBar(true);
				} else {
					this.view.HideToolBar(true);
				}
			}
			this.view.Load();
		}
	}
}
