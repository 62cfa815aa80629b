using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The start's scene, stepped with a fixed frame, against the server stand-in run in this process.
/// Console output (toasts, sounds, URLs, the server's received messages) is kept in Out.
/// </summary>
public sealed class Harness : IDisposable
{
    static readonly StringBuilder log = new StringBuilder();
    internal static GameServer server;
    internal static int port;
    readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    public readonly string Name = "u" + Guid.NewGuid().ToString("N")[..8];

    public Harness()
    {
        if (server == null)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Console.SetOut(TextWriter.Synchronized(new StringWriter(log)));
            server = GameServer.Start(port);
        }
        server.Countdown = 1;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Restart();
    }

    public static string Out { get { lock (log) return log.ToString(); } }
    public static void ClearOut() { lock (log) log.Clear(); }

    /// <summary>Builds the scene anew, with the same PlayerPrefs file.</summary>
    public void Restart()
    {
        ClearOut();
        Scene.Build(port, prefs);
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefs);
    }

    public static void Do(params string[] lines)
    {
        foreach (var line in lines) Program.Command(line);
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1 / 30f) Engine.Frame(1 / 30f);
    }

    /// <summary>Steps frames until cond holds, giving the sockets real time.</summary>
    public static void Until(Func<bool> cond, string what = "condition")
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!cond())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what + "\n" + Out);
            Engine.Frame(1 / 30f);
            Thread.Sleep(2);
        }
    }

    public static bool Open(Component panel) => panel.transform.localScale.x == 1;

    /// <summary>The server's dice give these values, in order.</summary>
    public static void Rolls(params int[] values)
    {
        var q = new ConcurrentQueue<int>(values);
        server.Roll = () => q.TryDequeue(out var v) ? v : 1;
    }

    /// <summary>Logs in from the login panel as a new user (or the saved one) and waits for the dashboard.</summary>
    public void Login(bool typed = true)
    {
        Until(() => Open(LoginUI.Inst) && SocketHandler.Inst.isConnected, "login panel");
        if (typed) Do($"type userName {Name}", "type password pw", "send LoginUI OnLoginUIBtnCLick termsclick");
        Do("send LoginUI OnLoginUIBtnCLick login");
        Until(() => Open(DashboardUI.Inst), "dashboard");
    }

    /// <summary>The user and a peer at one table (the user in seat 0, Red), up to the user's first turn.</summary>
    public Peer StartGame(int wt)
    {
        Login();
        Do("send DashboardUI OnDashboardBtnClick play", $"send WinTypeUI OnChooseBtnClick {wt}", "send TableUI OnTableBtnClick 0");
        Run(0.6f);
        Do("send ChoosePinUI OnChooseBtnClick play");
        Until(() => Open(PlayUI.Inst) && GS.Inst.playerArr.Count == 1, "board");
        var peer = new Peer();
        peer.Send("JT", "{\"bv\":100,\"wt\":" + wt + ",\"kt\":0}");
        Until(() => PlayUI.Inst.isMyTurn, "first turn");
        return peer;
    }

    public static void TapPin(PinCell pin) => Do($"tap {pin.transform.position.x} {pin.transform.position.y}");

    public static PinCell Pin(UserType type, int number) =>
        PlayUI.Inst.allPin.Find(p => p._pin.pinType == type && p._pin.pinNumber == number);
}

/// <summary>A second player: a plain WebSocket client speaking ../shared/PROTOCOL.md.</summary>
public sealed class Peer
{
    readonly ClientWebSocket ws = new ClientWebSocket();
    readonly BlockingCollection<JsonNode> inbox = new BlockingCollection<JsonNode>();
    public readonly string Name = "p" + Guid.NewGuid().ToString("N")[..8];

    public Peer()
    {
        ws.ConnectAsync(new Uri($"ws://127.0.0.1:{Harness.port}/"), CancellationToken.None).Wait();
        new Thread(() =>
        {
            var buf = new byte[65536];
            try
            {
                while (true)
                {
                    var r = ws.ReceiveAsync(buf, CancellationToken.None).Result;
                    inbox.Add(JsonNode.Parse(Encoding.UTF8.GetString(buf, 0, r.Count)));
                }
            }
            catch (AggregateException) { } // closed with the server
        }) { IsBackground = true }.Start();
        Send("userLogin", "{\"uname\":\"" + Name + "\",\"pwd\":\"pw\"}");
        Next("userLogin");
    }

    public void Send(string en, string data) =>
        ws.SendAsync(Encoding.UTF8.GetBytes("{\"en\":\"" + en + "\",\"data\":" + data + "}"), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

    /// <summary>The data of the next message named en, skipping others.</summary>
    public JsonNode Next(string en)
    {
        while (true)
        {
            Assert.True(inbox.TryTake(out var m, 10000), "peer timed out waiting for " + en);
            if ((string)m["en"] == en) return m["data"];
        }
    }
}
