/*
 * Test screen for billing and login calls. Start initializes billing with a public key, hides the
 * main game object and creates an HTTP client. The button handlers then make native calls through
 * GameMain.javaCallcs, query inventory, start purchases, or request a reload whose response is run
 * as Lua. Results are only logged, or shown in the msg label through msg.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using mitevex;

public class testIAP : MonoBehaviour
{
    private UILabel lblMsg;
    private GameHttp http;

    void Start ()
    {
        lblMsg = utils.findChild<UILabel>(transform, "msg");

        string pkStr = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

        billing.init(pkStr);

        GameMain main = GameMain.inst;
        main.gameObject.SetActive(false);

        http = new GameHttp("http://192.168.1.18:8000", gameObject);
    }

    public void msg(string s)
    {
        lblMsg.text = s;
    }

    public void onLogin()
    {
        GameMain.javaCallcs("nsNewActivity_AuthClient"
        , (error, ret) => {
            Debug.Log("===================>" + error + " - " + ret);
            return;
        });
    }

    public void onTest()
    {
        Hashtable ht = new Hashtable();
        http.send("Sandbox", "reload", ht
        , (www) =>
        {
            // The response body is executed directly as Lua code.
            LuaUnity.doString(www.text);
        });
    }

    public void btnQuery()
    {
        string[] skus = { "com.rs.cdw.shop10", "com.rs.cdw.shop13" };
        GoogleIAB.queryInventory(skus);
    }

    //please run: btnQuery then btnPurchase
    public void btnPurchase()
    {
        GoogleIAB.purchaseProduct("com.rs.cdw.shop10");
    }

    //-----------------------------------------------------------------------
    public void onTest9sBilling()
    {
        // The trailing strings are passed as extra arguments after the callback.
        GameMain.javaCallcs("nsBilling_NewTradeID"
        , (error, ret) => {
            Debug.Log("===================>" + error + " - " + ret);
            return;
        }, "7387080", "com.rs.cdw.shop10");
    }

    public void onTest9sMycard()
    {
        GameMain.javaCallcs("nsNewActivity_Mycard"
        , (error, ret) => {
            Debug.Log("===================>" + error + " - " + ret);
            return;
        }, "7387080", "0");
    }

    public void onTest9sMycard2()
    {
        GameMain.javaCallcs("nsNewActivity_Mycard"
        , (error, ret) => {
            Debug.Log("===================>" + error + " - " + ret);
            return;
        }, "7387080", "1");
    }

    IEnumerator billingRoutine()
    {
        // Cleared by the callback. The loop below yields one frame at a time until then, so the
        // purchase starts only after the trade id reply arrives.
        bool bWait = true;
        GameMain.javaCallcs("nsBilling_NewTradeID"
        , (error, ret) => {
            Debug.Log("===================>" + error + " - " + ret);
            bWait = false;
            return;
        }, "7387080", "com.rs.cdw.shop10");
        while (bWait)
        {
            yield return 0;
        }

        GoogleIAB.purchaseProduct("com.rs.cdw.shop10", "com.rs.cdw.shop10 argument");
        yield return 0;
    }
}
