/*
 * Wraps the http helper so each call posts the class name as "a", the method as "m" and the
 * arguments as "args".
 */
using UnityEngine;
using System.Collections;
using Facebook.MiniJSON;
using mitevex;

public class GameHttp
{
    http http;

    public GameHttp(string url, GameObject obj)
    {
        http = http.createHttp(url, obj);
    }

    public string url
    {
        get
        {
            return http.url;
        }
    }

    public void send(string className, string method, Hashtable args, http.onResultDelegate cb = null)
    {
        var h = new Hashtable();
        h["a"] = className;
        h["m"] = method;
        // All arguments travel together as one JSON string field.
        h["args"] = Json.Serialize(args);
        http.post(h, cb);
    }
}
