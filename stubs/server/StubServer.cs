// Stand-in for the account/game/patch server (not part of the project): HTTP on 127.0.0.1.
// A POST whose form field `a` is X is answered with FOLDER/X.json (`{}` when absent) and logged
// with its fields; a GET of a path is answered with that file under FOLDER (404 when missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class StubServer {
    public class Request {
        public string method, path;
        public Dictionary<string, string> fields;
    }

    HttpListener listener;
    readonly List<Request> received = new List<Request>();
    public int Port { get; private set; }
    public string Folder { get; private set; }

    // Port 0 picks a free port.
    public static StubServer Start(int port, string folder) {
        if (port == 0) {
            var tl = new TcpListener(IPAddress.Loopback, 0);
            tl.Start();
            port = ((IPEndPoint)tl.LocalEndpoint).Port;
            tl.Stop();
        }
        var s = new StubServer { Port = port, Folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)), listener = new HttpListener() };
        s.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        s.listener.Start();
        new Thread(s.Loop) { IsBackground = true, Name = "StubServer" }.Start();
        return s;
    }

    public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

    // A copy of the requests received so far, oldest first.
    public List<Request> Requests { get { lock (received) return new List<Request>(received); } }

    public void Stop() {
        try { listener.Stop(); listener.Close(); } catch (Exception) {}
    }

    void Loop() {
        while (listener.IsListening) {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); } catch (Exception) { return; }
            ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
        }
    }

    void Answer(HttpListenerContext ctx) {
        var rq = ctx.Request;
        var r = new Request { method = rq.HttpMethod, path = rq.Url.AbsolutePath, fields = new Dictionary<string, string>() };
        int status = 200;
        byte[] body;
        try {
            if (r.method == "POST") {
                string text;
                using (var sr = new StreamReader(rq.InputStream, Encoding.UTF8)) text = sr.ReadToEnd();
                ParseForm(text, r.fields);
                string a, file = null;
                if (r.fields.TryGetValue("a", out a) && a.Length > 0) file = Under(a + ".json");
                body = file != null && File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("{}");
            } else {
                string file = Under(Uri.UnescapeDataString(r.path).TrimStart('/'));
                if (file != null && File.Exists(file)) {
                    body = File.ReadAllBytes(file);
                } else {
                    status = 404;
                    body = Encoding.UTF8.GetBytes("not found");
                }
            }
        } catch (Exception ex) {
            status = 500;
            body = Encoding.UTF8.GetBytes(ex.Message);
        }
        lock (received) received.Add(r);
        var sb = new StringBuilder(r.method + " " + r.path + " " + status);
        foreach (var kv in r.fields) sb.Append(" " + kv.Key + "=" + kv.Value);
        Console.WriteLine(sb.ToString());
        try {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        } catch (Exception) {}
    }

    // A path under Folder, or null when it would leave it.
    string Under(string rel) {
        string full = Path.GetFullPath(Path.Combine(Folder, rel));
        return full.StartsWith(Folder + Path.DirectorySeparatorChar) ? full : null;
    }

    // application/x-www-form-urlencoded, as WWWForm posts it.
    static void ParseForm(string text, Dictionary<string, string> fields) {
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
            int eq = pair.IndexOf('=');
            string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
            fields[WebUtility.UrlDecode(k)] = WebUtility.UrlDecode(v);
        }
    }
}
