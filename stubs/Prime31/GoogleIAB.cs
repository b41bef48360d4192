// Stand-in for Prime31's Google in-app billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo,
// namespace p31.json). The billing service is not rebuilt: it answers unpaid, and knows no titles or prices. A purchase
// fails unless a test called GoogleIAB.testGrant(sku) for it (internal: the tests alone see it). Answers arrive on the
// next frame, raised by the GoogleIABManager object's Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace p31.json {
    // Only abPatchUI's `using p31.json;` needs this namespace; nothing in it is called.
    public static class JsonNamespace {}
}

public class GooglePurchase {
    public string productId, orderId, purchaseToken, developerPayload;
    public long purchaseTime;

    public override string ToString() {
        return "<GooglePurchase> productId: " + productId + ", orderId: " + orderId + ", developerPayload: " + developerPayload;
    }
}

public class GoogleSkuInfo {
    public string productId, title, price;
}

public class GoogleIABManager : MonoBehaviour {
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    // The billing state lives on the manager object, made when first needed (Host.Reset clears it with the scene).
    static GoogleIABManager mInst;
    internal static GoogleIABManager inst { get {
        if (mInst == null) {
            mInst = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
        }
        return mInst;
    }}
    internal bool inited;
    internal readonly HashSet<string> granted = new HashSet<string>();
    internal readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();
    List<Action> pending = new List<Action>();

    // Queues an answer for the next frame.
    static void post(Action a) {
        inst.pending.Add(a);
    }

    void Update() {
        var now = pending;
        pending = new List<Action>();
        foreach (var a in now) {
            a();
        }
    }

    internal static void supported() { post(() => { if (billingSupportedEvent != null) billingSupportedEvent(); }); }
    internal static void notSupported(string e) { post(() => { if (billingNotSupportedEvent != null) billingNotSupportedEvent(e); }); }
    internal static void queried(List<GooglePurchase> p, List<GoogleSkuInfo> s) {
        post(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); });
    }
    internal static void queryFailed(string e) { post(() => { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(e); }); }
    internal static void purchased(GooglePurchase p, string data) {
        post(() => {
            // The signature, the second argument, is always empty in this stub, whereas Google
            // Play signs each purchase's data so that it can be checked with the app's public key.
            if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(data, "");
            if (purchaseSucceededEvent != null) purchaseSucceededEvent(p);
        });
    }
    internal static void purchaseFailed(string e, int response) { post(() => { if (purchaseFailedEvent != null) purchaseFailedEvent(e, response); }); }
    internal static void consumed(GooglePurchase p) { post(() => { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }); }
    internal static void consumeFailed(string e) { post(() => { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(e); }); }
}

public static class GoogleIAB {
    static int orders;

    // Without a public key billing cannot be set up (billingNotSupportedEvent) and later calls are refused.
    public static void init(string publicKey) {
        if (string.IsNullOrEmpty(publicKey)) {
            GoogleIABManager.notSupported("no public key");
            return;
        }
        GoogleIABManager.inst.inited = true;
        GoogleIABManager.supported();
    }

    // Test-only: from now on a purchase of sku is paid.
    internal static void testGrant(string sku) {
        GoogleIABManager.inst.granted.Add(sku);
    }

    public static void queryInventory(string[] skus) {
        var m = GoogleIABManager.inst;
        if (!m.inited) {
            GoogleIABManager.queryFailed("billing not initialized");
            return;
        }
        var purchases = new List<GooglePurchase>();
        var infos = new List<GoogleSkuInfo>();
        foreach (string sku in skus) {
            GooglePurchase p;
            if (m.owned.TryGetValue(sku, out p)) {
                purchases.Add(p);
            }
            infos.Add(new GoogleSkuInfo { productId = sku, title = "", price = "" });
        }
        GoogleIABManager.queried(purchases, infos);
    }

    public static void purchaseProduct(string sku, string developerPayload = "") {
        var m = GoogleIABManager.inst;
        if (!m.inited) {
            GoogleIABManager.purchaseFailed("billing not initialized", 3);
        } else if (m.owned.ContainsKey(sku)) {
            GoogleIABManager.purchaseFailed("item already owned: " + sku, 7);
        } else if (!m.granted.Contains(sku)) {
            GoogleIABManager.purchaseFailed("purchase not paid: " + sku, 1);
        } else {
            var p = new GooglePurchase { productId = sku, orderId = "local-order-" + (++orders), purchaseToken = Guid.NewGuid().ToString("N"),
                developerPayload = developerPayload, purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            m.owned[sku] = p;
            GoogleIABManager.purchased(p, Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> {
                { "productId", p.productId }, { "orderId", p.orderId }, { "purchaseToken", p.purchaseToken },
                { "developerPayload", p.developerPayload }, { "purchaseTime", p.purchaseTime } }));
        }
    }

    public static void consumeProduct(string sku) {
        var m = GoogleIABManager.inst;
        GooglePurchase p;
        if (m.inited && m.owned.TryGetValue(sku, out p)) {
            m.owned.Remove(sku);
            GoogleIABManager.consumed(p);
        } else {
            GoogleIABManager.consumeFailed("item not owned: " + sku);
        }
    }
}
