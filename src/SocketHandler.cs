/*
 * Keeps a WebSocket to the game server and turns its JSON messages, each holding en and data, into
 * calls on the panels. A background task connects and reads whole text messages into a thread-safe
 * inbox. Update drains that inbox on the main thread, so handlers run in frame order. Update also
 * reconnects 3 seconds after a failure or close. Sends are chained one after another. A seat
 * number maps to a colour through the kt field of the matching entry in GS.playerArr.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class SocketHandler : MonoBehaviour
{
    public static SocketHandler Inst;
    public string serverURL;
    internal bool isConnected;

    ClientWebSocket ws;
    Task connectTask, sendTask = Task.CompletedTask;
    float retryAt;
    readonly ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();
    readonly CancellationTokenSource cts = new CancellationTokenSource();

    void Awake()
    {
        Inst = this;
    }

    void Start()
    {
        retryAt = Time.realtimeSinceStartup + 3;
        connectTask = Connect();
    }

    // Connects, then reads whole text messages into inbox until the socket closes.
    async Task Connect()
    {
        // Each attempt disposes the old socket. ws points at the new one at once, so Update and
        // Emit see it while it connects.
        ws?.Dispose();
        ClientWebSocket s = ws = new ClientWebSocket();
        try
        {
            await s.ConnectAsync(new Uri(serverURL), cts.Token);
            byte[] buf = new byte[8192];
            // Parts of one message collect in the stream until EndOfMessage. A 20000-byte message
            // takes at least three reads of up to 8192 bytes.
            MemoryStream ms = new MemoryStream();
            while (s.State == WebSocketState.Open)
            {
                WebSocketReceiveResult r = await s.ReceiveAsync(new ArraySegment<byte>(buf), cts.Token);
                if (r.MessageType == WebSocketMessageType.Close)
                    break;
                ms.Write(buf, 0, r.Count);
                if (r.EndOfMessage)
                {
                    inbox.Enqueue(Encoding.UTF8.GetString(ms.ToArray()));
                    ms.SetLength(0);
                }
            }
        }
        catch (Exception e)
        {
            // Cancellation from OnDestroy ends the task quietly. Other failures are only logged,
            // and the task completes so Update can retry.
            if (!cts.IsCancellationRequested)
                Debug.Log("Socket: " + e.Message);
        }
    }

    void Update()
    {
        isConnected = ws != null && ws.State == WebSocketState.Open;
        // A new attempt waits for the old task to finish, so only one read loop runs at a time.
        if (!isConnected && connectTask.IsCompleted && Time.realtimeSinceStartup >= retryAt)
        {
            retryAt = Time.realtimeSinceStartup + 3;
            connectTask = Connect();
        }

        string msg;
        while (inbox.TryDequeue(out msg))
        {
            // Parsing and handling run here on the main thread, where the handlers change scene
            // objects.
            JSONObject obj = new JSONObject(msg);
            Handle(Str(obj, "en"), obj.GetField("data"));
        }
    }

    // One send at a time: each waits for the one before.
    internal void Emit(string en, JSONObject data)
    {
        JSONObject obj = new JSONObject();
        obj.AddField("en", en);
        obj.AddField("data", data);
        ArraySegment<byte> bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(obj.ToString()));
        ClientWebSocket s = ws;
        // Each send waits for the previous one, failed or not, because a ClientWebSocket allows
        // only one send in flight. The socket is captured now, so a message queued before a
        // reconnect still goes to the old socket.
        sendTask = sendTask.ContinueWith(t => s.SendAsync(bytes, WebSocketMessageType.Text, true, cts.Token)).Unwrap();
    }

    internal void Handle(string en, JSONObject data)
    {
        switch (en)
        {
            case "userLogin":
                GS.Inst.userdata.userID = Str(data, "_id");
                GS.Inst.userdata.userName = Str(data, "name");
                GS.Inst.userdata.userchips = long.Parse(data.GetField("chips").ToString());
                GS.Inst.userdata.profilePicUrl = Str(data, "pp");
                JSONObject tables = data.GetField("tables");
                TableUI.Inst.tableList.Clear();
                for (int i = 0; i < tables.Count; i++)
                    TableUI.Inst.tableList.Add(new tableDetails { _id = Str(tables[i], "_id"), _name = Str(tables[i], "_name"), _coin = Int(tables[i], "_coin") });
                // The typed name and password are saved only after the server accepts them.
                LoginUI.Inst.uName = LoginUI.Inst.userName.text;
                LoginUI.Inst.uPass = LoginUI.Inst.password.text;
                PlayerPrefs.SetString("uname", LoginUI.Inst.uName);
                PlayerPrefs.SetString("upass", LoginUI.Inst.uPass);
                LoginUI.Inst.isLogin = true;
                LoginUI.Inst.LoadSuccessDashboard();
                break;
            case "EP":
                GS.Inst.userdata.userName = Str(data, "name");
                GS.Inst.userdata.profilePicUrl = Str(data, "pp");
                GS.Inst.DisablePreloader();
                ProfileUI.Inst.UpdateProfile();
                break;
            case "ULT":
                LoginUI.Inst.UserLogOut();
                break;
            case "LB":
                GS.Inst.DisablePreloader();
                LeaderboardUI.Inst.InitLeaderBoardUI(data);
                break;
            case "JT":
                JSONObject pi = data.GetField("pi");
                GS.Inst.playerArr = new List<JSONObject>();
                for (int i = 0; i < pi.Count; i++)
                    GS.Inst.playerArr.Add(pi[i]);
                GS.Inst.DisablePreloader();
                GS.OpenScreenUI("Play");
                break;
            case "GST":
                PlayUI.Inst.StartCoroutine(PlayUI.Inst.RoundTimerStart(Int(data, "t")));
                break;
            case "TRN":
                int si = Int(data, "si");
                // The old timer stops first, then the colour on turn, whether it is this seat, and
                // a fresh dice tap are set before the new timer starts.
                PlayUI.Inst.StopTimer();
                GS.Inst._currentturn = SeatType(si);
                PlayUI.Inst.isMyTurn = si == GS.Inst.mySeatIndex;
                GS.Inst.isDiceTap = false;
                PlayUI.Inst.PlayerTimer();
                break;
            case "RD":
                DiceScript.Inst.OnRoll(Int(data, "si"), Int(data, "dv"));
                break;
            case "MUK":
                PlayUI.Inst.OpponentPlayerMoveKukari(Int(data, "kukari"), SeatType(Int(data, "si")));
                break;
            case "LT":
                PlayUI.Inst.RemoveParticularSeatIndexUser(data);
                break;
            case "WIN":
                PlayUI.Inst.StopTimer();
                GS.Inst.userdata.userchips = long.Parse(data.GetField("chips").ToString());
                // The chip total updates before the win screen opens, and the screen is told
                // whether this seat won and the amount in wc.
                WinUI.Inst.InitWinUI(Int(data, "si") == GS.Inst.mySeatIndex, long.Parse(data.GetField("wc").ToString()));
                break;
        }
    }

    UserType SeatType(int si)
    {
        // Returns the kt of the player whose si matches: seat 2 with kt 3 gives Blue. A seat
        // missing from playerArr reaches Int as null and throws.
        return (UserType)Int(GS.Inst.playerArr.Find(p => Int(p, "si") == si), "kt");
    }

    static int Int(JSONObject obj, string key)
    {
        return int.Parse(obj.GetField(key).ToString());
    }

    static string Str(JSONObject obj, string key)
    {
        // Removes the quotes that JSON text puts around a string; other values come back as their
        // JSON text.
        return obj.GetField(key).ToString().Trim('"');
    }

    void OnDestroy()
    {
        cts.Cancel();
        ws?.Dispose();
    }
}
