/*
 * Wraps the Facebook SDK for Lua callers: login and logout, an app-request friend selector, and
 * profile-picture loading with a short-lived texture cache. Picture loading is a chain. getPic
 * checks picCaches and builds a Graph picture path. loadPicture asks the Graph API for JSON that
 * holds the image URL. A coroutine then downloads the texture, caches it and calls Lua. Coroutines
 * need a live component, so the static methods go through the lazily created inst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using Facebook.MiniJSON;

using UnityEngine;
using LuaInterface;

namespace mitevex {
public class fb : MonoBehaviour {
	public class PicCache {
		public Texture2D tex;
		public float lastUpdate;
		
		public PicCache () {
		}
	}
	
	public static GameObject sParent; 
	private static fb sInst = null;
	/// <summary>
	/// Created on first use by adding a component to sParent; if init has not set sParent, the
	/// first GameObject found in the scene is used.
	/// </summary>
	public static fb inst {get {
		if (sInst == null) {
			if (sParent == null) {
				sParent = (GameObject)FindObjectOfType(typeof(GameObject));
			}
			sInst = sParent.AddComponent<fb>();
		}
		return sInst;
	}}
	static Dictionary<string, PicCache> picCaches = new Dictionary<string, PicCache>();
	/// <summary>
	/// Seconds that a cached picture is reused before getPic fetches it again.
	/// </summary>
	public static float picUpdatePeriod = 5f;
	
	#region init
	public static bool isLogin { get{ return FB.IsLoggedIn; } }
	public static string userid { get{ return FB.UserId; } }
	public static string token { get{ return FB.AccessToken; } }

	private static Facebook.InitDelegate mInitFunc;
	private static Facebook.HideUnityDelegate mHideUnityFunc;
	public static void init (GameObject parent, Facebook.InitDelegate fnInit, Facebook.HideUnityDelegate fnHideUnity) {
		sParent = parent;
		mInitFunc = fnInit;
		mHideUnityFunc = fnHideUnity;
		FB.Init(fnInit, fnHideUnity);
	}
	
	public static void logout () {
		FB.Logout();
	}
	
	public static void login (object fnLua, string perm = null) {
		if (String.IsNullOrEmpty(perm)) {
			// A null or empty perm requests this default permission list.
			perm = "public_profile,email,user_friends,publish_actions";
		}
		
		FB.Login(perm, (FBResult result) => {
			Debug.LogWarning("onLogin(): text:" + result.Text + ", error: " + result.Error);
			if (result.Error != null) {
				Debug.Log("Receive callback login error :: " + result.Error.ToString());
			} else {
				if (FB.IsLoggedIn) {
					Debug.LogWarning("UserID: " + FB.UserId);
					Debug.LogWarning("AccessToken ExpireAt: " + FB.AccessTokenExpiresAt);
				} else {
					Debug.LogWarning("LOGIN FAILED!!!!!!!!!!!!!!");
				}
			}

			// The Lua callback gets (isLoggedIn, userId) whether or not the login returned an
			// error.
			if (fnLua != null) {
				LuaFunction lf = (LuaFunction)fnLua;
				lf.Call(FB.IsLoggedIn, FB.UserId);
			}
		});
	}
	
	public static void setEditorAccessToken (string token) {}
	
	#endregion
	
	#region querys
	public static string SELECTOR_TITLE = string.Empty;
	public static string SELECTOR_MSG = "Select Friends:";
	public static string SELECTOR_FILTERS = "[\"app_non_users\"]";
	public static string SELECTOR_DATA = "{}";
	public static string SELECTOR_EXCLUDEIDS = string.Empty;
	public static string SELECTOR_MAXNUM = string.Empty;
	#endregion
	
	#region loadpic
	public string getPictureURL (string facebookID, int? width = null, int? height = null, string type = null ) {
		string arguments = string.Empty;   
		if (width != null)
		{   
			arguments += "&width=" + width.ToString();
		}   
		if (height != null)
		{   
			arguments += "&height=" + height.ToString();
		}   
		if (type != null)
		{   
			arguments += "&type=" + type;
		}
		arguments += "&redirect=false";

		// Example: id "42", width 50 and height 50 give
		// "/42/picture?g&width=50&height=50&redirect=false"; with redirect=false the Graph API
		// answers with JSON holding data.url instead of the image.
		string query = string.Format("?g{0}", arguments );
		return string.Format("/{0}/picture", facebookID) + query;
	}

	IEnumerator loadPictureEnumerator (string facebookID, string url, object fnLua) {
		WWW www = new WWW(url);
		
		yield return www;
		
		LuaFunction func = (LuaFunction)fnLua;
		if (www.error != null) {
			Debug.LogError("texture == null url:" + url + " error: " + www.error); 
			func.Call(false, www.error);
		} else {
			PicCache pc = new PicCache();
			pc.tex = www.texture;
			pc.lastUpdate = Time.time;
			// The entry is keyed by id and stamped with the download time; getPic reuses it for
			// picUpdatePeriod seconds.
			picCaches[facebookID] = pc;
			
			func.Call(true, www.texture);
		}
	}
	
	public static string DeserializePictureURLString(string response)
	{
	    return DeserializePictureURLObject(Json.Deserialize(response));
	}

	public static string DeserializePictureURLObject(object pictureObj)
	{
	    var picture = (Dictionary<string, object>)pictureObj;
	    // A response without a data object throws; one with data but no url returns null.
	    var data = (Dictionary<string, object>)picture["data"];

	    object url = null;
	    if (data.TryGetValue("url", out url))
	    {
	        return (string)url;
	    }
	    return null;
	}
	
	public void loadPicture (string facebookID, string url, object fnLua) {
		FB.API(url, Facebook.HttpMethod.GET, (FBResult result) => {
			if (result.Error != null)
			{
	    		LuaFunction lf = (LuaFunction)fnLua;
				lf.Call(false, result.Error);
				return;
			}

			string pictureUrl = DeserializePictureURLString(result.Text);
	        StartCoroutine(loadPictureEnumerator(facebookID, pictureUrl, fnLua));
	    }, null);
	}

	public static void getPic(string facebookID, object fnLua, int width, int height) {
		PicCache pc;
		// A cached texture younger than picUpdatePeriod is handed back within this call; otherwise
		// the callback fires later from the request chain.
		if (picCaches.TryGetValue(facebookID, out pc) && (Time.time - pc.lastUpdate) < picUpdatePeriod) {
    		LuaFunction lf = (LuaFunction)fnLua;
    		lf.Call(true, pc.tex);
    		return;
		}
		
		string url = inst.getPictureURL(facebookID, width, height, null);
		inst.loadPicture(facebookID, url, fnLua);
	}
	#endregion
	
	public static void friendSelector(LuaTable args, object fnLua = null) {
		// Each missing table field falls back to the matching SELECTOR_ default.
		string title = args["title"] == null ? SELECTOR_TITLE : (string)args["title"];
		string msg = args["msg"] == null ? SELECTOR_MSG : (string)args["msg"];
		string filters = args["filters"] == null ? SELECTOR_FILTERS : (string)args["filters"];
		string data = args["data"] == null ? SELECTOR_DATA : (string)args["data"];
		string excludeIDs = args["excludeIDs"] == null ? SELECTOR_EXCLUDEIDS : (string)args["excludeIDs"];
		string maxnum = args["maxnum"] == null ? SELECTOR_MAXNUM : (string)args["maxnum"];
		
		int? iMaxNum = null;
		// A maxnum that is not an integer is logged and left null, so null is passed on.
		if (maxnum != string.Empty) {
			try {
				iMaxNum = int.Parse(maxnum);
			} catch (Exception ex) {
				Debug.LogWarning(ex.Message);
			}
		}

		// Comma lists become arrays and empty strings become null; the default filters string has
		// no comma, so it stays a single element.
		string[] excludeIDsA = excludeIDs == string.Empty ? null : excludeIDs.Split(',');
		string[] filterA = filters == string.Empty ? null : filters.Split(',');
		
		var filterStrings = filterA == null ? null : filterA.ToList<object>();
		
		FB.AppRequest (
		    msg,
		    null,
		    filterStrings,
		    excludeIDsA,
		    iMaxNum,
		    data,
		    title,
		    delegate (FBResult result) {
		        if (result.Error != null)
		        {
		            Debug.LogWarning("onFriendSelector() - Receive callback login error: " + result.Error.ToString());
		        }
		        
		        if (fnLua != null) {
		        	LuaFunction lf = (LuaFunction)fnLua;
		        	// The first argument is true when the request failed, paired with the error,
		        	// and false on success, paired with the response text.
		        	if (result.Error != null) {
		        		lf.Call(true, result.Error);
		        	} else {
		        		lf.Call(false, result.Text);
		        	}
		        }
		    }
		);
	}
}
}
