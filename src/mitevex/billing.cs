/*
 * Bridges in-app billing events to Lua. Each request (query, purchase or consume) registers one
 * Lua callback and sets running. The next success or failure event from GoogleIABManager delivers
 * its result to that callback and clears running. Only one request may be in flight at a time.
 * init must subscribe the handlers before any request is accepted, and deinit removes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using LuaInterface;

namespace mitevex {
public static class billing {
	static public bool inited = false;
	static public bool running;
	static public LuaFunction luaCallback;
	
	public static void init(string key) {
		GoogleIAB.init(key);
		
		// Listen to all events for illustration purposes
		GoogleIABManager.billingSupportedEvent += onBillingSupported_OK;
		GoogleIABManager.billingNotSupportedEvent += onBillingSupported_Failed;
		GoogleIABManager.queryInventorySucceededEvent += onQueryInventory_OK;
		GoogleIABManager.queryInventoryFailedEvent += onQueryInventory_Failed;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += onPurchaseCompleteAwaitingVerification;
		GoogleIABManager.purchaseSucceededEvent += onPurchase_OK;
		GoogleIABManager.purchaseFailedEvent += onPurchase_Failed;
		GoogleIABManager.consumePurchaseSucceededEvent += onConsumePurchase_OK;
		GoogleIABManager.consumePurchaseFailedEvent += onConsumePurchase_Failed;
		inited = true;
	}
	
	public static void deinit() {
		inited = false;
		GoogleIABManager.billingSupportedEvent -= onBillingSupported_OK;
		GoogleIABManager.billingNotSupportedEvent -= onBillingSupported_Failed;
		GoogleIABManager.queryInventorySucceededEvent -= onQueryInventory_OK;
		GoogleIABManager.queryInventoryFailedEvent -= onQueryInventory_Failed;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= onPurchaseCompleteAwaitingVerification;
		GoogleIABManager.purchaseSucceededEvent -= onPurchase_OK;
		GoogleIABManager.purchaseFailedEvent -= onPurchase_Failed;
		GoogleIABManager.consumePurchaseSucceededEvent -= onConsumePurchase_OK;
		GoogleIABManager.consumePurchaseFailedEvent -= onConsumePurchase_Failed;
	}
	
	public static void reset() {
		running = false;
		luaCallback = null;
	}
	
	static void msg(string s) {
     Debug.Log(s);
	}
	
	static void onBillingSupported_OK() {
		msg("billingSupportedEvent");
	}
	
	static void onBillingSupported_Failed(string error) {
		msg("billingNotSupportedEvent: " + error);
	}
	
	/// <summary>
	/// A result event that arrives with no request in flight is reported to the stored callback as
	/// "not running!" instead of being delivered.
	/// </summary>
	static void onLua(string error, params object[] objs) {
		if (!running) {
			if (luaCallback != null) {
				luaCallback.Call(new object[]{"not running!", null});
			}
			return;
		}
		
		// running is cleared before the Lua call, so the callback can start the next request from
		// inside it.
		running = false;
		if (luaCallback == null) {
			Debug.LogError( "onQueryInventory_OK error, luaCallback: " + luaCallback + ", running: " + running );
		} else {
			luaCallback.Call(utils.appendArgs(error, objs));
		}
	}
	
	static void onQueryInventory_OK(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
		msg("onQueryInventory_OK " + purchases + ", " + skus );

		onLua(null, purchases, skus);
	}
	
	static void onQueryInventory_Failed(string error) {
		Debug.Log("onQueryInventory_Failed: " + error);
		onLua(error, null, null);
	}
	
	static void onPurchase_OK(GooglePurchase purchase) {
		onLua(null, purchase);
	}
	
	static void onPurchase_Failed(String error, int response) {
		// The error text carries the response code first: response 7 with error "owned" gives
		// "7#owned".
		onLua( String.Format ( "{0}#{1}", response, error ), null );
	}
	
	/// <summary>
	/// Only logs; running stays set until a succeeded or failed event follows.
	/// </summary>
	static void onPurchaseCompleteAwaitingVerification(string purchaseData, string signature)
	{		
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}
	
	static void onConsumePurchase_OK(GooglePurchase purchase) {
		Debug.Log( "consumePurchaseSucceededEvent: " + purchase);
		onLua(null, purchase);
	}
	
	static void onConsumePurchase_Failed(string error) {
		Debug.Log( "consumePurchaseFailedEvent: " + error );
		// A lone null binds to the params array itself, so objs is null here, while
		// onQueryInventory_Failed's two nulls become a two-element array.
		onLua(error, null);
	}
	
	/// <summary>
	/// When a request is already pending, reports to the new callback and returns false; the
	/// message says query for every kind of request.
	/// </summary>
	static bool regLua(object fnLua) {
		if (!inited) {
			Debug.LogError("mitevex.billing not initialized!");
			return false;
		}
		
		LuaFunction lf = (LuaFunction)fnLua;

		if (running) {
			lf.Call(new object[]{"already running!(query)", null});
			return false;
		}
		
		running = true;
		luaCallback = lf;
		return true;
	}
	
	public static void queryByNames (string skuNames, object fnLua) {
		if (regLua(fnLua)) {
		    // Names are comma-separated, e.g. "gem_10,gem_50" queries two SKUs; spaces stay part
		    // of the names.
		    GoogleIAB.queryInventory(skuNames.Split(','));
		}
	}
	
	public static void query(LuaTable tb, object fnLua) {
		if (regLua(fnLua)) {
			string[] args = LuaUnity.tb2array<string>(tb);
		    GoogleIAB.queryInventory(args);
		}
	}
	
	public static void purchase(string skuName, string arg, object fnLua) {
		if (regLua(fnLua)) {
			GoogleIAB.purchaseProduct(skuName, arg);
		}
	}
	
	public static void consume(string skuName, object fnLua) {
		if (regLua(fnLua)) {
			GoogleIAB.consumeProduct(skuName);
		}
	}
}
}
