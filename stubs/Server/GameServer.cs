// A plain stand-in for the game's server (the real one is not here), following ../shared/PROTOCOL.md.
// One HttpListener: WebSocket messages {"en","data"}, POST /upload and GET /<picture>. All in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
    public Func<int> Roll = () => Random.Shared.Next(1, 7);
    public int Countdown = 5;
    public int TurnSeconds = 30;

    class Conn { public WebSocket Ws; public User U; public Task Out = Task.CompletedTask; }
    class User { public string Id, Name, Pp = ""; public long Chips = 10000; public Conn C; public Table T; }
    class Seat { public User U; public int Kt; public int[] P = { -1, -1, -1, -1 }; }
    class Table
    {
        public int Bv, Wt, Turn, Dv;
        public bool Run, Wait, Rolled;
        public DateTime Due;
        public List<Seat> S = new List<Seat>();
    }

    static readonly int[] Stakes = { 100, 500, 1000 };
    readonly object L = new object();
    readonly Dictionary<string, User> users = new Dictionary<string, User>();
    readonly List<Table> tables = new List<Table>();
    readonly List<Conn> conns = new List<Conn>();
    readonly string dir = Path.Combine(Path.GetTempPath(), "ludo-uploads-" + Guid.NewGuid().ToString("N"));
    HttpListener http;
    Timer timer;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
        Thread.Sleep(Timeout.Infinite);
    }

    public static GameServer Start(int port)
    {
        var g = new GameServer();
        Directory.CreateDirectory(g.dir);
        g.http = new HttpListener();
        g.http.Prefixes.Add($"http://127.0.0.1:{port}/");
        g.http.Start();
        g.timer = new Timer(_ => g.Tick(), null, 100, 100);
        Task.Run(g.Accept);
        Console.WriteLine($"Server listening on http://127.0.0.1:{port}/");
        return g;
    }

    public void Stop()
    {
        timer.Dispose();
        http.Close();
        lock (L) foreach (var c in conns) c.Ws.Abort();
    }

    async Task Accept()
    {
        try
        {
            while (true)
            {
                var x = await http.GetContextAsync();
                _ = Task.Run(() => Handle(x));
            }
        }
        catch { } // listener stopped
    }

    async Task Handle(HttpListenerContext x)
    {
        var q = x.Request;
        var r = x.Response;
        try
        {
            if (q.IsWebSocketRequest)
            {
                await Talk((await x.AcceptWebSocketAsync(null)).WebSocket);
                return;
            }
            if (q.HttpMethod == "POST" && q.Url.AbsolutePath == "/upload")
            {
                var ms = new MemoryStream();
                q.InputStream.CopyTo(ms);
                var file = SampleFile(ms.ToArray(), q.ContentType ?? "");
                if (file == null) r.StatusCode = 400;
                else
                {
                    var name = Guid.NewGuid().ToString("N") + ".png";
                    File.WriteAllBytes(Path.Combine(dir, name), file);
                    r.ContentType = "application/json";
                    var b = Encoding.UTF8.GetBytes(new JsonObject { ["image"] = name }.ToJsonString());
                    r.OutputStream.Write(b);
                }
            }
            else
            {
                var path = Path.Combine(dir, Path.GetFileName(Uri.UnescapeDataString(q.Url.AbsolutePath)));
                if (q.HttpMethod == "GET" && File.Exists(path))
                {
                    r.ContentType = "image/png";
                    r.OutputStream.Write(File.ReadAllBytes(path));
                }
                else r.StatusCode = 404;
            }
            r.Close();
        }
        catch { r.Abort(); }
    }

    // The bytes of the multipart part named "sampleFile", or null.
    static byte[] SampleFile(byte[] a, string type)
    {
        int k = type.IndexOf("boundary=");
        if (k < 0) return null;
        var bnd = Encoding.ASCII.GetBytes("\r\n--" + type.Substring(k + 9).Split(';')[0].Trim('"', ' '));
        var crlf2 = Encoding.ASCII.GetBytes("\r\n\r\n");
        int i = Find(a, bnd[2..], 0);
        while (i >= 0)
        {
            int h = Find(a, crlf2, i);
            if (h < 0) return null;
            int end = Find(a, bnd, h + 4);
            if (end < 0) return null;
            var head = Encoding.UTF8.GetString(a, i, h - i);
            if (head.Contains("name=\"sampleFile\"") || head.Contains("name=sampleFile;")) return a[(h + 4)..end];
            i = end + 2;
        }
        return null;
    }

    static int Find(byte[] a, byte[] b, int from)
    {
        int i = a.AsSpan(from).IndexOf(b);
        return i < 0 ? -1 : i + from;
    }

    async Task Talk(WebSocket ws)
    {
        var c = new Conn { Ws = ws };
        lock (L) conns.Add(c);
        var buf = new byte[8192];
        var ms = new MemoryStream();
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var res = await ws.ReceiveAsync(buf, CancellationToken.None);
                if (res.MessageType == WebSocketMessageType.Close) break;
                ms.Write(buf, 0, res.Count);
                if (!res.EndOfMessage) continue;
                var text = Encoding.UTF8.GetString(ms.ToArray());
                ms.SetLength(0);
                lock (L)
                {
                    try { OnMessage(c, text); }
                    catch (Exception e) { Console.WriteLine("bad message: " + e.Message); }
                }
            }
            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch { }
        lock (L)
        {
            conns.Remove(c);
            Logout(c);
        }
    }

    void Send(Conn c, string en, JsonNode d)
    {
        if (c == null) return;
        var b = Encoding.UTF8.GetBytes("{\"en\":\"" + en + "\",\"data\":" + (d?.ToJsonString() ?? "{}") + "}");
        // Chained so one socket never has two sends at once, in the order they were made.
        c.Out = c.Out.ContinueWith(_ => c.Ws.SendAsync(b, WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
    }

    void ToAll(Table t, string en, Func<JsonNode> d, User but = null)
    {
        foreach (var s in t.S) if (s.U != but) Send(s.U.C, en, d());
    }

    static JsonObject Si(int si) => new JsonObject { ["si"] = si };
    static int Int(JsonNode d, string k) => (int)(d?[k]?.GetValue<double>() ?? 0);
    static string Str(JsonNode d, string k) => d?[k]?.GetValue<string>() ?? "";

    void OnMessage(Conn c, string text)
    {
        var n = JsonNode.Parse(text);
        var en = n["en"].GetValue<string>();
        var d = n["data"];
        Console.WriteLine($"recv {c.U?.Name ?? "?"} {en} {d?.ToJsonString()}");
        var u = c.U;
        if (en == "userLogin") { Login(c, Str(d, "uname")); return; }
        if (u == null) return;
        var t = u.T;
        int si = t == null ? -1 : t.S.FindIndex(s => s.U == u);
        switch (en)
        {
            case "EP":
                u.Name = Str(d, "name");
                u.Pp = Str(d, "pp");
                Send(c, "EP", new JsonObject { ["name"] = u.Name, ["pp"] = u.Pp });
                break;
            case "ULT":
                Send(c, "ULT", new JsonObject());
                Logout(c);
                break;
            case "LB":
                Send(c, "LB", new JsonArray(users.Values.OrderByDescending(x => x.Chips)
                    .Select(x => (JsonNode)new JsonObject { ["name"] = x.Name, ["chips"] = x.Chips }).ToArray()));
                break;
            case "JT":
                Leave(u, false);
                Join(u, Int(d, "bv"), Int(d, "wt"), Int(d, "kt"));
                break;
            case "LVT":
                Leave(u, false);
                break;
            case "RD":
                if (t == null || !t.Run || t.Wait || t.Turn != si || t.Rolled) return;
                t.Dv = Roll();
                t.Rolled = true;
                t.Due = DateTime.UtcNow.AddSeconds(TurnSeconds);
                ToAll(t, "RD", () => new JsonObject { ["si"] = si, ["dv"] = t.Dv });
                if (!t.S[si].P.Any(p => Target(p, t.Dv) >= 0)) NextTurn(t, (si + 1) % t.S.Count);
                break;
            case "MUK":
                if (t == null || !t.Run || t.Turn != si || !t.Rolled) return;
                int k = Int(d, "kukari"), to = Target(t.S[si].P[k], t.Dv);
                if (to < 0) return;
                var pins = t.S[si].P;
                pins[k] = to;
                if (d?["wk"]?.GetValue<bool>() == true) t.S[Int(d, "osi")].P[Int(d, "okukari")] = -1;
                ToAll(t, "MUK", () => new JsonObject { ["si"] = si, ["kukari"] = k }, u);
                if (t.Wt == 0 ? to == 56 : pins.All(p => p == 56)) Win(t, si);
                else NextTurn(t, t.Dv == 6 ? si : (si + 1) % t.S.Count);
                break;
        }
    }

    // Where a token at p lands with dv, or -1 when it cannot move.
    static int Target(int p, int dv) => p == -1 ? (dv == 6 ? 0 : -1) : (p + dv <= 56 ? p + dv : -1);

    void Login(Conn c, string uname)
    {
        if (c.U != null) Logout(c);
        if (!users.TryGetValue(uname, out var u))
            users[uname] = u = new User { Id = Guid.NewGuid().ToString("N"), Name = uname };
        u.C = c;
        c.U = u;
        Send(c, "userLogin", new JsonObject
        {
            ["_id"] = u.Id, ["name"] = u.Name, ["chips"] = u.Chips, ["pp"] = u.Pp,
            ["tables"] = new JsonArray(Stakes.Select(v => (JsonNode)new JsonObject
                { ["_id"] = "t" + v, ["_name"] = v + " Coins", ["_coin"] = v }).ToArray())
        });
        var t = u.T;
        if (t == null || !t.Run) return;
        Send(c, "JT", Players(t));
        Send(c, "GST", new JsonObject { ["t"] = 0 });
        if (!t.Wait) Send(c, "TRN", Si(t.Turn));
    }

    // Socket closed or ULT: the seat is freed before the start, kept in a running game.
    void Logout(Conn c)
    {
        var u = c.U;
        if (u == null || u.C != c) return;
        Leave(u, true);
        u.C = null;
        c.U = null;
    }

    void Join(User u, int bv, int wt, int kt)
    {
        var t = tables.FirstOrDefault(x => x.Bv == bv && x.Wt == wt && !x.Run && x.S.Count < 2);
        if (t == null) tables.Add(t = new Table { Bv = bv, Wt = wt });
        t.S.Add(new Seat { U = u, Kt = t.S.Count == 0 ? kt : (t.S[0].Kt + 2) % 4 });
        u.T = t;
        ToAll(t, "JT", () => Players(t));
        if (t.S.Count < 2) return;
        foreach (var s in t.S) s.U.Chips -= bv;
        t.Run = t.Wait = true;
        t.Due = DateTime.UtcNow.AddSeconds(Countdown);
        ToAll(t, "GST", () => new JsonObject { ["t"] = Countdown });
    }

    static JsonObject Players(Table t) => new JsonObject
    {
        ["pi"] = new JsonArray(t.S.Select((s, i) => (JsonNode)new JsonObject
        {
            ["_id"] = s.U.Id, ["si"] = i, ["name"] = s.U.Name, ["pp"] = s.U.Pp, ["kt"] = s.Kt,
            ["dvp"] = new JsonArray(s.P.Select(p => (JsonNode)p).ToArray())
        }).ToArray())
    };

    void Leave(User u, bool closing)
    {
        var t = u.T;
        if (t == null || (closing && t.Run)) return;
        int si = t.S.FindIndex(s => s.U == u);
        ToAll(t, "LT", () => Si(si), u);
        if (t.Run) End(t); // two seats: one player left, the game ends
        else
        {
            t.S.RemoveAt(si);
            u.T = null;
            if (t.S.Count == 0) tables.Remove(t);
        }
    }

    void End(Table t)
    {
        foreach (var s in t.S) s.U.T = null;
        tables.Remove(t);
    }

    void Win(Table t, int si)
    {
        long wc = (long)t.Bv * t.S.Count;
        t.S[si].U.Chips += wc;
        foreach (var s in t.S)
            Send(s.U.C, "WIN", new JsonObject { ["si"] = si, ["wc"] = wc, ["chips"] = s.U.Chips });
        End(t);
    }

    void NextTurn(Table t, int si)
    {
        t.Turn = si;
        t.Rolled = false;
        t.Due = DateTime.UtcNow.AddSeconds(TurnSeconds);
        ToAll(t, "TRN", () => Si(si));
    }

    // The countdown's end starts the first turn; a turn with no RD/MUK for TurnSeconds passes.
    void Tick()
    {
        lock (L)
            foreach (var t in tables.Where(x => x.Run && DateTime.UtcNow >= x.Due).ToList())
            {
                bool first = t.Wait;
                t.Wait = false;
                NextTurn(t, first ? 0 : (t.Turn + 1) % t.S.Count);
            }
    }
}
