/*
 * Drives the whole game through the Harness: each test builds a fresh scene, steps frames with Run
 * and Until, issues UI commands as text lines through Do, and reads state back from the panels'
 * singletons. A Peer acts as the second player over a real WebSocket to the in-process server, and
 * Rolls queues the server's dice so every move is known in advance. Some tests skip the server and
 * feed messages straight to SocketHandler.Handle (Board, MoveBy, Seat) so the board can be set to
 * an exact position. The tests cover seating, turns, captures, an opponent's replayed moves, the
 * game's end and a rejoin.
 */
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;
using static Harness;

public class GameTests
{
    /// <summary>
    /// The four slots' home-cell arrays, indexed by the slot shown on screen rather than by the
    /// server's seat, so Home(2)[3] is the fourth home cell of the slot opposite the user.
    /// </summary>
    static RectTransform[] Home(int slot) => new[] { PlayUI.Inst.Player1, PlayUI.Inst.Player2, PlayUI.Inst.Player3, PlayUI.Inst.Player4 }[slot];

    [Fact]
    public void JoiningSeatsBothPlayersAndLeavingBeforeTheStartFreesTheSeat()
    {
        using var h = new Harness();
        h.Login();
        var peer = new Peer();
        // These bytes go to the upload URL, and the server's returned image field becomes the
        // peer's pp, so the picture in seat 2 can later be compared byte for byte with them.
        var picture = new byte[] { 137, 80, 78, 71, 9 };
        var form = new MultipartFormDataContent { { new ByteArrayContent(picture), "sampleFile", "p.png" } };
        var upload = new HttpClient().PostAsync(GS.Inst.uploadURL, form).Result.Content.ReadAsStringAsync().Result;
        peer.Send("EP", "{\"name\":\"" + peer.Name + "\",\"pp\":" + System.Text.Json.Nodes.JsonNode.Parse(upload)["image"].ToJsonString() + "}");
        // The Harness sets Countdown to 1 for each test; 2 here lets the waiting label be seen
        // counting from 2 down to 1.
        server.Countdown = 2;

        Do("send DashboardUI OnDashboardBtnClick play", "send WinTypeUI OnChooseBtnClick 1");
        Assert.Equal(WinType.Classic, GS.Inst._winType);
        // With the caption cleared, the first table click must leave TableUI open; choosing
        // dropdown option 1 then sets the caption, because the stub Dropdown writes captionText
        // when value is set, and the second click picks the 500 table.
        TableUI.Inst.captionText.text = "";
        Do("send TableUI OnTableBtnClick 0");
        Run(0.6f);
        Assert.True(Open(TableUI.Inst));
        Do("select _dropDown 1", "send TableUI OnTableBtnClick 0");
        Run(0.6f);
        Assert.Equal(500, GS.Inst.tableVal);
        Do("tap Blue", "send ChoosePinUI OnChooseBtnClick play");
        // A count of 1 means only the user is seated, so the peer's JT that follows is the one
        // that fills the second seat.
        Until(() => Open(PlayUI.Inst) && GS.Inst.playerArr.Count == 1, "board");
        // bv 500 and wt 1 match the user's table value and win type, so the peer joins the same
        // table.
        peer.Send("JT", "{\"bv\":500,\"wt\":1,\"kt\":0}");
        // Waiting for isLoaded as well means the uploaded picture has arrived before it is
        // compared below.
        Until(() => GS.Inst.playerArr.Count == 2 && PlayUI.Inst.playersData[2].profileImg.isLoaded, "second player");

        var seats = PlayUI.Inst.playersData;
        Assert.Equal((h.Name, UserType.Blue), (seats[0].userName.text, seats[0]._userType));
        // The peer holds slot 2, opposite the user, and plays Green, while the user keeps the Blue
        // chosen on ChoosePinUI.
        Assert.Equal((peer.Name, UserType.Green), (seats[2].userName.text, seats[2]._userType));
        Assert.Equal(picture, ((Texture2D)seats[2].profileImg.icon.texture).data);
        Assert.Equal(Home(2)[3].position, Pin(UserType.Green, 3).transform.position);
        Assert.Equal("Game Starting in 2", PlayUI.Inst.waitingLbl.text);
        // After 1.1 s the label has dropped from 2 to 1, and by then the back button is disabled.
        Run(1.1f);
        Assert.Equal("Game Starting in 1", PlayUI.Inst.waitingLbl.text);
        Assert.False(PlayUI.Inst.backBtn.enabled);

        // The peer leaves before the game starts, so its four tokens go and only the user's four
        // Blue ones remain.
        peer.Send("LVT", "{}");
        Until(() => PlayUI.Inst.allPin.Count == 4, "seat freed");
        Assert.Contains($"Toast: {peer.Name} left the table!", Out);
        Assert.All(PlayUI.Inst.allPin, p => Assert.Equal(UserType.Blue, p._pin.pinType));
        Do("send PlayUI onBackBtnClick", "send AlertUI OnAlertBtnClick yes");
        // The server logs each message it receives as "recv name event", so this line proves the
        // user's LVT reached it.
        Until(() => Out.Contains($"recv {h.Name} LVT"), "LVT");
        Run(0.5f);
        Assert.True(Open(DashboardUI.Inst));
        Assert.False(Open(PlayUI.Inst));
    }

    /// <summary>Taps the dice on the user's turn and waits for the roll to end.</summary>
    static void Roll()
    {
        // All four flags must be clear, or the dice tap would land while a roll or move is still
        // running and be ignored.
        Until(() => PlayUI.Inst.isMyTurn && !GS.Inst.isDiceTap && !PlayUI.Inst.ispinMoving && !PlayUI.Inst.isdiceRotating, "my turn");
        Do("tap diceObj");
        Until(() => !PlayUI.Inst.isdiceRotating, "roll");
    }

    static void Move(PinCell pin)
    {
        TapPin(pin);
        Until(() => !PlayUI.Inst.ispinMoving, "move");
    }

    /// <summary>The peer's turn: a roll and, when it can move, token 0.</summary>
    static void PeerTurn(Peer peer, bool move)
    {
        // RD makes the server roll for the peer; MUK with kukari 0 moves the peer's token 0, and
        // it is sent only when that roll can move it.
        peer.Send("RD", "{}");
        if (move) peer.Send("MUK", "{\"kukari\":0,\"wk\":false}");
    }

    [Fact]
    public void ATurnRollsOnceAndMovesATokenByTheRules()
    {
        using var h = new Harness();
        // Trace: 6 brings token 0 out to index 0 and gives another roll; 3 takes it to 3; the
        // peer's 1 cannot free a token; eight 6s take it to 3 + 48 = 51; the next 6 would pass 56,
        // so it cannot move and token 1 comes out instead; the final 5 gives 51 + 5 = 56, the last
        // inner cell.
        Rolls(6, 3, 1, 6, 6, 6, 6, 6, 6, 6, 6, 6, 5);
        var peer = h.StartGame(wt: 1);
        Assert.True(PlayUI.Inst._indication.activeSelf);
        Run(0.5f);
        Assert.InRange(PlayUI.Inst.Filledimg.fillAmount, 0.01f, 0.05f);
        Assert.Same(PlayUI.Inst.playersData[0].timerImg, PlayUI.Inst.Filledimg);

        PinCell token = Pin(UserType.Red, 0), other = Pin(UserType.Red, 1);
        // Tapping twice within one roll must still send exactly one RD to the server.
        Do("tap diceObj", "tap diceObj");
        Until(() => !PlayUI.Inst.isdiceRotating, "roll");
        // Counting the server's recv lines for RD checks that the second tap was ignored.
        Assert.Single(Out.Split('\n'), l => l.StartsWith($"recv {h.Name} RD"));
        Assert.True(token.rotateImg.gameObject.activeSelf);
        Move(token);
        Assert.Equal(0, token._pin.pinIndex);
        Assert.Equal(PlayUI.Inst.outerPoints[1].position, token.transform.position);
        Assert.Equal(0, (int)peer.Next("MUK")["kukari"]);

        Roll();
        Assert.False(other.rotateImg.gameObject.activeSelf);
        // Token 1 is still at home and 3 does not free it, so tapping it leaves its index at -1.
        TapPin(other);
        Assert.Equal(-1, other._pin.pinIndex);
        Move(token);
        Assert.Equal(3, token._pin.pinIndex);
        PeerTurn(peer, move: false);
        for (int i = 0; i < 8; i++)
        {
            Roll();
            Move(token);
        }
        Assert.Equal(51, token._pin.pinIndex);

        Roll();
        Assert.False(token.rotateImg.gameObject.activeSelf);
        TapPin(token);
        Assert.Equal(51, token._pin.pinIndex);
        Move(other);
        Roll();
        Move(token);
        Assert.Equal(56, token._pin.pinIndex);
        Assert.Equal(PlayUI.Inst.innerPoints[5].position, token.transform.position);
        Assert.Contains($"recv {h.Name} MUK {{\"kukari\":0,\"wk\":false}}", Out);
    }

    /// <summary>Red (the user, seat 0) at dvp red and Yellow (seat 1) at dvp yellow, as a rejoin's JT gives them.</summary>
    static void Board(Harness h, string red, string yellow)
    {
        SocketHandler.Inst.Handle("JT", new JSONObject("{\"pi\":[{\"_id\":\"" + GS.Inst.userdata.userID + "\",\"si\":0,\"name\":\"" + h.Name
            + "\",\"pp\":\"\",\"kt\":0,\"dvp\":" + red + "},{\"_id\":\"x\",\"si\":1,\"name\":\"y\",\"pp\":\"\",\"kt\":2,\"dvp\":" + yellow + "}]}"));
    }

    static void MoveBy(PinCell pin, int dv)
    {
        // TRN hands the turn to seat 0 and isDiceTap stands in for the tap, so the RD with dv
        // fixes the roll without going through the server's dice.
        SocketHandler.Inst.Handle("TRN", new JSONObject("{\"si\":0}"));
        GS.Inst.isDiceTap = true;
        SocketHandler.Inst.Handle("RD", new JSONObject("{\"si\":0,\"dv\":" + dv + "}"));
        Until(() => !PlayUI.Inst.isdiceRotating, "roll");
        Move(pin);
        // Waiting until no iTween component is left on any token means stacking and capture
        // animations have finished before the next check.
        Until(() => !PlayUI.Inst.ispinMoving && PlayUI.Inst.allPin.All(p => p.GetComponent<iTween>() == null), "settle");
    }

    [Fact]
    public void CapturesOnlyALoneEnemyOnAPlainCell()
    {
        using var h = new Harness();
        h.Login();
        // Yellow 50 shares outer cell 25 with Red 24; Yellow 34 (safe) outer 9 with Red 8; Yellow 40 outer 15 with Red 14.
        Board(h, "[20,4,10,-1]", "[50,34,40,40]");
        // Red 20 + 4 = 24 lands on outer cell 25, where Yellow 0 stands alone, so it is captured
        // and the MUK carries okukari 0 and osi 1.
        MoveBy(Pin(UserType.Red, 0), 4);
        Until(() => Out.Contains($"recv {h.Name} MUK {{\"kukari\":0,\"wk\":true,\"okukari\":0,\"osi\":1}}"), "capture MUK");
        Assert.Equal(-1, Pin(UserType.Yellow, 0)._pin.pinIndex);
        Assert.Equal(Home(2)[0].position, Pin(UserType.Yellow, 0).transform.position);

        // Red 4 + 4 = 8 reaches Yellow 34 on outer 9, a safe cell, so Yellow stays at 34.
        MoveBy(Pin(UserType.Red, 1), 4);
        Assert.Equal(34, Pin(UserType.Yellow, 1)._pin.pinIndex);
        // Red 10 + 4 = 14 joins two Yellows at 40 on outer 15; a pair is not captured, so the MUK
        // has wk false.
        MoveBy(Pin(UserType.Red, 2), 4);
        Assert.Equal(40, Pin(UserType.Yellow, 2)._pin.pinIndex);
        Assert.Equal(40, Pin(UserType.Yellow, 3)._pin.pinIndex);
        Until(() => Out.Contains($"recv {h.Name} MUK {{\"kukari\":2,\"wk\":false}}"), "plain MUK");

        // Tokens sharing a cell shrink as the stack grows: three tokens give widths 55, 48 and 42,
        // in the order allPin lists them.
        var stack = PlayUI.Inst.allPin.Where(p => p.sourceRect == PlayUI.Inst.outerPoints[15]).Select(p => p._rect.sizeDelta.x);
        Assert.Equal(new float[] { 55, 48, 42 }, stack);
    }

    [Fact]
    public void AnOpponentsRollAndMoveReplayOnTheBoard()
    {
        using var h = new Harness();
        // The user's 1 frees no token, so the turn passes; the peer's 6 brings Yellow 0 out to
        // index 0, which for Yellow is outer cell 27.
        Rolls(1, 6);
        var peer = h.StartGame(wt: 0);
        Roll();
        PeerTurn(peer, move: true);
        Until(() => DiceScript.Inst.diceImg.sprite.name == "face6" && Pin(UserType.Yellow, 0)._pin.pinIndex == 0 && !PlayUI.Inst.ispinMoving, "replay");
        Assert.Equal(PlayUI.Inst.outerPoints[27].position, Pin(UserType.Yellow, 0).transform.position);
    }

    [Fact]
    public void GameEndShowsTheResultAndReturnsToTheDashboardWithTheNewChips()
    {
        using var h = new Harness();
        // The user's 1 passes the turn; the peer's ten 6s bring token 0 out and then carry it from
        // 0 to 54, keeping the turn each time, and the final 2 takes it to 56.
        Rolls(1, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 2);
        var peer = h.StartGame(wt: 0);
        Roll();
        var yellow = Pin(UserType.Yellow, 0);
        for (int at = 0; at <= 54; at += 6)
        {
            PeerTurn(peer, move: true);
            Until(() => yellow._pin.pinIndex == at && !PlayUI.Inst.ispinMoving, "replay");
        }
        PeerTurn(peer, move: true);
        Until(() => Open(WinUI.Inst), "result");
        Assert.Equal("You Lost", WinUI.Inst.msgTxt.text);
        Assert.Equal("200", WinUI.Inst.chipTxt.text);
        Until(() => Out.Contains($"recv {h.Name} LVT"), "LVT");
        Do("send WinUI OnChooseBtnClick close");
        Run(1);
        Assert.False(Open(WinUI.Inst));
        Assert.True(Open(DashboardUI.Inst));
        // The user logged in with 10K and staked the 100 table value, which leaves 9.9K.
        Assert.Equal("9.9K", DashboardUI.Inst.userChips.text);
    }

    [Fact]
    public void RejoinPutsEachTokenOnItsSavedCell()
    {
        using var h = new Harness();
        // 6 brings Red 0 out to index 0 and 4 moves it to 4; after the restart the saved login
        // rejoins the table, and the JT puts it back on outer cell 5.
        Rolls(6, 4);
        h.StartGame(wt: 0);
        Roll();
        Move(Pin(UserType.Red, 0));
        Roll();
        Move(Pin(UserType.Red, 0));

        h.Restart();
        h.Login(typed: false);
        // Eight tokens means both players have been placed again.
        Until(() => Open(PlayUI.Inst) && PlayUI.Inst.allPin.Count == 8, "board");
        Assert.Equal(4, Pin(UserType.Red, 0)._pin.pinIndex);
        Assert.Equal(PlayUI.Inst.outerPoints[5].position, Pin(UserType.Red, 0).transform.position);
        Assert.Equal(Home(0)[1].position, Pin(UserType.Red, 1).transform.position);
    }

    [Fact]
    public void SeatingPutsTheUserAtTheBottomForOneToFourPlayers()
    {
        using var h = new Harness();
        // The user's entry in each JT is the one whose _id is "me".
        GS.Inst.userdata.userID = "me";
        // (players' colours, the user's seat) -> the colour shown at slots 0 to 3 ("-" empty) and the board's turn.
        void Seat(int[] kts, int me, string slots, float angle)
        {
            // kt is the colour (0 Red, 1 Green, 2 Yellow, 3 Blue) and si the server's seat; the
            // user's name is "n" followed by its seat.
            var pi = kts.Select((kt, si) => $"{{\"_id\":\"{(si == me ? "me" : "o" + si)}\",\"si\":{si},\"name\":\"n{si}\",\"pp\":\"\",\"kt\":{kt}}}");
            SocketHandler.Inst.Handle("JT", new JSONObject("{\"pi\":[" + string.Join(",", pi) + "]}"));
            // A slot counts as shown when the grandparent of its name label is active, and it is
            // written as the first letter of its colour.
            var shown = PlayUI.Inst.playersData.Select(d => d.userName.transform.parent.parent.gameObject.activeSelf ? d._userType.ToString()[0] : '-');
            Assert.Equal(slots, string.Concat(shown));
            Assert.Equal("n" + me, PlayUI.Inst.playersData[0].userName.text);
            Assert.Equal(angle, PlayUI.Inst.tableRotate.localEulerAngles.z);
            Assert.Equal(4 * kts.Length, PlayUI.Inst.allPin.Count);
        }
        Seat(new[] { 1 }, 0, "G---", 90);
        // Example: with the user in seat 1 as Blue, Blue takes slot 0, Green is shown opposite at
        // slot 2, and the board turns to 270 degrees.
        Seat(new[] { 1, 3 }, 1, "B-G-", 270);
        Seat(new[] { 1, 2, 3 }, 1, "YB-G", 180);
        Seat(new[] { 0, 1, 2, 3 }, 1, "GYBR", 90);
    }
}
