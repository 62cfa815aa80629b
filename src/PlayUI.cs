/*
 * Runs the game screen as a singleton reached through Inst. It fades in, builds the board from
 * GS.playerArr, places the local player in panel slot 0, builds each colour's 57-cell route from
 * the shared outer and inner point arrays, and spawns four PinCell pieces per player. During play
 * it pulses the current turn's indicator, fills a radial timer on the active panel, and restacks
 * pieces that share a cell by narrowing them and reordering them. PinCell reads its flags to gate
 * taps and calls SetPlayerKukri after every move. Pieces of leaving players are destroyed with
 * DestroyImmediate so that allPin can be rebuilt from the hierarchy at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


/// <summary>
/// One on-screen player panel. A seatIndex of -1 marks a panel with no player; ClearPlay sets it
/// and StartProfileFill checks it. _userType is the colour whose turn fills this panel's timer.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public IMGLoader profileImg;
    public Text userName;
    public Image timerImg;
    public UserType _userType;
    public int seatIndex;

    public string userID,tableID,disID;
}

public class PlayUI : MonoBehaviour
{
    public static PlayUI Inst;
    public bool isPrivateApk;
    public List<PlayerData> playersData;

    /// <summary>
    /// InitPlayerData reads outer cells at indices 0 to 51 and inner home-column cells at 0 to 23,
    /// six per slot; Player1 to Player4 hold each slot's home positions, indexed by piece number.
    /// </summary>
    public RectTransform[] outerPoints, innerPoints;
    public RectTransform[] Player1, Player2, Player3, Player4;
    public RectTransform pinParent, otherParent;
    public CanvasGroup _playUI;
    public Image[] turnIndicator;
    public Color[] pinClr;
    public Color[] darkpinCrl;
    /// <summary>
    /// Board rotation in degrees for each pin type, applied in SetBoard.
    /// </summary>
    internal float[] rotateAsType = new float[]{ 0.0f,90.0f,180.0f,270.0f };
    public RectTransform tableRotate;
    public GameObject diceObj;
    public GameObject _indication;
    public GameObject _customIndication;
    public Text waitingLbl;

    public Button backBtn;

    /// <summary>
    /// Parse buffers for a player's optional dvp array of stored piece positions.
    /// </summary>
    int[] tmpDVP;

    internal List<TablePlayerInfo> gamePlayers;

    JSONObject dvp = new JSONObject(JSONObject.Type.ARRAY);

    /// <summary>
    /// ispinMoving and isdiceRotating block piece taps while set; isMyTurn is cleared when the
    /// local player sends a move; isIndicate makes Update pulse the turn indicator.
    /// </summary>
    internal bool ispinMoving, isdiceRotating, isMyTurn, isIndicate;
    internal List<PinCell> allPin, tempPin;
    /// <summary>
    /// Widths for pieces stacked on one cell, from 55 down to 15; ReSizeAndSibling gives the nth
    /// piece on a cell width[n].
    /// </summary>
    internal int[] width = new int[] { 55, 48, 42, 37, 33, 29, 25, 22, 18, 15 };

    IEnumerator coroutine;

    internal Image Filledimg;
    /// <summary>
    /// Cleared by StopTimer so RadialProgress exits at its next check.
    /// </summary>
    bool isProgress = false;
    /// <summary>
    /// Current turn as an int, shared by Update, TurnINDICATE and RadialProgress.
    /// </summary>
    int index;

    /// <summary>
    /// Cells to restack after a move: the mover's landing cell and, after a capture, the victim's
    /// home slot.
    /// </summary>
    internal RectTransform _trans1, _trans2;

    void Awake()
    {
        Inst = this;
        allPin = new List<PinCell>();
        tempPin = new List<PinCell>();
        gamePlayers = new List<TablePlayerInfo>();

        _indication.SetActive(false);
        _customIndication.SetActive(false);
    }

    internal void ClearPlay()
    {
        ispinMoving = false;
        isdiceRotating = false;
        isIndicate = false;
        backBtn.enabled = true;
        waitingLbl.text = "Waiting for players...";
        waitingLbl.transform.parent.gameObject.SetActive(true);

        DefaultTurnColor();

        for (int i = 0; i < playersData.Count; i++)
        {
            playersData[i].seatIndex = -1;
        }

        HidePlayers();

        // DestroyImmediate removes the pieces now, so the GetComponentsInChildren call below no
        // longer finds them; Destroy would leave them in place until the end of the frame.
        foreach (var item in pinParent.GetComponentsInChildren<PinCell>())
        {
            DestroyImmediate(item.gameObject);

        }
        allPin = GetComponentsInChildren<PinCell>().ToList();
        gamePlayers = new List<TablePlayerInfo>();
    }

    void OnEnable()
    {
        GS.OnOpenUI += OpenPlayUI;
    }

    void OnDisable()
    {
        GS.OnOpenUI -= OpenPlayUI;
    }

    internal void SetBoard()
    {        
        ClearPlay();
        InitGameGT();
        // Runs after InitGameGT because that method sets userPinType from the server's kt field.
        tableRotate.localEulerAngles = new Vector3(0, 0, rotateAsType[(int)GS.Inst.userPinType]);
    }

    /// <summary>
    /// Handles GS.OnOpenUI. "Play" rebuilds the board and fades it in over 0.5 s. Any other name
    /// fades the screen out over 0.3 s, after which DisableScreen hides it at zero scale and clears
    /// it. A zero x scale means the screen is already hidden, so the fade-out is skipped.
    /// </summary>
    void OpenPlayUI(string str)
    {
        if (str == "Play")
        {
            transform.localScale = Vector3.one;
            SetBoard();
            iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1.0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
        }
        else
        {
            if (transform.localScale.x != 0)
            {
                iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
            }
        }
    }

    /// <summary>
    /// Finds the panel whose seatIndex equals the message's si, hides it, removes that seat's
    /// pieces from allPin and destroys them, then shows the name in a toast. With no matching panel
    /// the name stays empty and the toast still appears.
    /// </summary>
    internal void RemoveParticularSeatIndexUser(JSONObject obj)
    {
        int _SI = int.Parse(obj.GetField("si").ToString());
        string _username = string.Empty;

        for (int i = 0; i < Inst.playersData.Count; i++)
        {
            if (Inst.playersData[i].seatIndex == _SI)
            {                
                _username = Inst.playersData[i].userName.text;
                HidePlayers(i);

                tempPin = allPin.FindAll(tmp => tmp._pin.seatIndex == _SI);

                allPin.RemoveAll(X => X._pin.seatIndex == _SI);

                foreach (var item in tempPin)
                {
                    DestroyImmediate(item.gameObject);
                }

            }
        }


        AndroidNativeListener.Inst.ShowToastMessage(_username + " left the table!", 2);
    }

    public void onBackBtnClick()
    {
        AlertUI.Inst.InitExitAlert();
    }

    void DisableScreen()
    {
        transform.localScale = Vector3.zero;
        ClearPlay();
    }

    void OnAlphaUpdate(float val)
    {
        _playUI.alpha = val;
    }

    /// <summary>
    /// Countdown before the round starts; the back button stays disabled until ClearPlay enables it
    /// again. Example: time 3 shows 3, 2 and 1, one real-time second apart regardless of timeScale,
    /// then hides the waiting panel.
    /// </summary>
    internal IEnumerator RoundTimerStart(int time)
    {
        backBtn.enabled = false;
        for (int i = time; i > 0; i--)
        {
            waitingLbl.text = "Game Starting in " + i;
            yield return new WaitForSecondsRealtime(1.0f);
        }
        waitingLbl.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns (startIndex + userPinType) mod 4 for startIndex 0 to 3; this is the colour
    /// InitGameGT gives panel slot startIndex, and pin type 0 returns startIndex unchanged.
    /// Example: pin type 2 with slot 3 gives 5, which wraps to 1.
    /// </summary>
    int fetchPinIndex(int startIndex)
    {
        int _nextIndex = startIndex;
        // Pin Type
        switch ((int)GS.Inst.userPinType)
        {
            case 1:
                _nextIndex = startIndex + 1;
                _nextIndex = _nextIndex != 4 ? _nextIndex : 0;
                break;
            case 2:
                _nextIndex = startIndex + 2;
                _nextIndex = _nextIndex != 4 ? _nextIndex != 5 ? _nextIndex : 1 : 0;
                break;
            case 3:
                _nextIndex = startIndex + 3;
                _nextIndex = _nextIndex != 4 ? _nextIndex != 5 ? _nextIndex != 6 ? _nextIndex : 2 : 1 : 0;
                break;
        }

        return _nextIndex;
    }

    /// <summary>
    /// An argument of -1 hides every panel, while any other value hides only that panel; the panel
    /// is the grandparent of the name label.
    /// </summary>
    void HidePlayers(int customeIndex = -1)
    {
        for (int i = 0; i < playersData.Count; i++)
        {
            if (customeIndex == -1)
                playersData[i].userName.transform.parent.parent.gameObject.SetActive(false);
            else
            {
                if (i == customeIndex)
                    playersData[customeIndex].userName.transform.parent.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Finds the local user in GS.playerArr by _id, then fills the panels so the local player lands
    /// in slot 0. Each filled panel gets its id, si, name, colour, picture and optional stored
    /// positions, and InitPlayer then builds its route and pieces.
    /// </summary>
    void InitGameGT()
    {
        int userSeat = 0;
        int index = 0;
        int pinIndex = 0;

        for (int i = 0; i < GS.Inst.playerArr.Count; i++)
        {
            if (GS.Inst.playerArr[i].GetField("_id").ToString().Trim('"').Equals(GS.Inst.userdata.userID))
            {
                // mySeatIndex is the position in playerArr, not the si field.
                GS.Inst.mySeatIndex = i;
                GS.Inst.userPinType = (UserType)int.Parse(GS.Inst.playerArr[i].GetField("kt").ToString());
                pinIndex = (int)GS.Inst.userPinType; // If User Turn Then take as pin Strt Index
            }
        }

        userSeat = GS.Inst.mySeatIndex; // Fix User As Bottom Indat


        switch (GS.Inst.playerArr.Count)
        {
            // Single player: panel 0 with the user's own colour.
            case 1:

                playersData[0].userID = GS.Inst.playerArr[0].GetField("_id").ToString().Trim('"');
                playersData[0].seatIndex = int.Parse(GS.Inst.playerArr[0].GetField("si").ToString());
                playersData[0].userName.text = GS.Inst.playerArr[0].GetField("name").ToString().Trim('"');

                playersData[0].timerImg.color = pinClr[pinIndex];
                playersData[0]._userType = (UserType)pinIndex;
                playersData[0].userName.transform.parent.parent.gameObject.SetActive(true);
                playersData[0].profileImg.LoadIMG(GS.Inst.playerArr[0].GetField("pp").ToString().Trim('"'));

                bool hasDVP = GS.Inst.playerArr[0].HasField("dvp");

                // When dvp is present, it is parsed into stored piece positions for InitPlayer;
                // when absent, null is passed and kukriPos keeps the value TablePlayerInfo set.
                if (hasDVP)
                {
                    dvp = GS.Inst.playerArr[0].GetField("dvp");

                    tmpDVP = new int[dvp.Count];

                    for (int i = 0; i < dvp.Count; i++)
                    {
                        tmpDVP[i] = int.Parse(dvp[i].ToString());
                    }
                }

                InitPlayer(index, playersData[0], hasDVP ? tmpDVP : null);

                break;

            case 2:
                // Two players sit on opposite panels. Example: the user is second in playerArr
                // (userSeat 1), so the first player goes to slot 2 and, after index += 2 wraps 4
                // to 0, the user goes to slot 0.
                index = userSeat == 0 ? 0 : 2;
                pinIndex = fetchPinIndex(index);

                for (int i = 0; i < GS.Inst.playerArr.Count; i++)
                {
                    playersData[index].userID = GS.Inst.playerArr[i].GetField("_id").ToString().Trim('"');
                    playersData[index].seatIndex = int.Parse(GS.Inst.playerArr[i].GetField("si").ToString());
                    playersData[index].userName.text = GS.Inst.playerArr[i].GetField("name").ToString().Trim('"');

                    playersData[index].timerImg.color = pinClr[pinIndex];
                    playersData[index]._userType = (UserType)pinIndex;

                    playersData[index].userName.transform.parent.parent.gameObject.SetActive(true);
                    playersData[index].profileImg.LoadIMG(GS.Inst.playerArr[i].GetField("pp").ToString().Trim('"'));

                    hasDVP = GS.Inst.playerArr[i].HasField("dvp");

                    if (hasDVP)
                    {
                        dvp = GS.Inst.playerArr[i].GetField("dvp");

                        tmpDVP = new int[dvp.Count];

                        for (int j = 0; j < dvp.Count; j++)
                        {
                            tmpDVP[j] = int.Parse(dvp[j].ToString());
                        }
                    }

                    InitPlayer(index, playersData[index], hasDVP ? tmpDVP : null);

                    index = index + 2;

                    // Moves to the opposite colour: 0 swaps with 2, and 1 swaps with 3.
                    pinIndex = pinIndex == 0 ? 2 : pinIndex == 1 ? 3 : pinIndex == 2 ? 0 : 1;

                    if (index == 4)
                        index = 0;
                }

                break;
            case 3:
            case 4:
                // Starts at (4 - userSeat) mod 4, so player i lands in slot (i - userSeat) mod 4.
                // Example: with four players and userSeat 2, slots 2, 3, 0 and 1 are filled in
                // turn. The colour advances with the slot, so slot s always gets (s + userPinType)
                // mod 4.
                index = userSeat == 1 ? 3 : userSeat == 2 ? 2 : userSeat == 3 ? 1 : 0;
                pinIndex = fetchPinIndex(index);
                for (int i = 0; i < GS.Inst.playerArr.Count; i++)
                {
                    playersData[index].userID = GS.Inst.playerArr[i].GetField("_id").ToString().Trim('"');
                    playersData[index].seatIndex = int.Parse(GS.Inst.playerArr[i].GetField("si").ToString());
                    playersData[index].userName.text = GS.Inst.playerArr[i].GetField("name").ToString().Trim('"');

                    playersData[index].timerImg.color = pinClr[pinIndex];
                    playersData[index]._userType = (UserType)pinIndex;
                    playersData[index].userName.transform.parent.parent.gameObject.SetActive(true);
                    playersData[index].profileImg.LoadIMG(GS.Inst.playerArr[i].GetField("pp").ToString().Trim('"'));

                    hasDVP = GS.Inst.playerArr[i].HasField("dvp");

                    if (hasDVP)
                    {
                        dvp = GS.Inst.playerArr[i].GetField("dvp");

                        tmpDVP = new int[dvp.Count];

                        for (int j = 0; j < dvp.Count; j++)
                        {
                            tmpDVP[j] = int.Parse(dvp[j].ToString());
                        }
                    }

                    InitPlayer(index, playersData[index], hasDVP ? tmpDVP : null);

                    index++;
                    if (index == 4)
                        index = 0;

                    pinIndex++;
                    if (pinIndex == 4)
                        pinIndex = 0;

                }

                break;
            // With zero players or more than four, no panel is seated.
            default:
                break;
        }
    }

    /// <summary>
    /// Clears every timer fill, points Filledimg at the panel that has a player and whose colour
    /// has the turn, then starts the fill.
    /// </summary>
    internal void StartProfileFill(float time)
    {
        for (int i = 0; i < playersData.Count; i++)
        {
            playersData[i].timerImg.fillAmount = 0f;

            if (playersData[i]._userType == GS.Inst._currentturn && playersData[i].seatIndex != -1)
            {
                Filledimg = playersData[i].timerImg;
            }
            else
            {
                playersData[i].timerImg.fillAmount = 0f;
            }
        }
        StartTimerFillImg(time);
    }

    /// <summary>
    /// The coroutine is stored so StopTimer can stop this run.
    /// </summary>
    void StartTimerFillImg(float time)
    {
        isProgress = true;
        coroutine = RadialProgress(time);
        Filledimg.fillAmount = 0f;
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// Filledimg stays null until StartProfileFill first sets it, hence the check below.
    /// </summary>
    internal void StopTimer()
    {
        isProgress = false;

        if (coroutine != null)
            StopCoroutine(coroutine);

        if (Filledimg != null)
        {

            //for last time then timer clock hour color is invoke so when time has end then is display default color
            Filledimg.color = pinClr[(int)GS.Inst._currentturn];

            Filledimg.fillAmount = 0f;
        }
    }

    /// <summary>
    /// Plays an opponent's move reported by the server: finds the piece by colour and number and
    /// moves it with isUser false, so nothing is sent back.
    /// </summary>
    internal void OpponentPlayerMoveKukari(int kukriNo, UserType _type)
    {
        var _pin = allPin.Find(obj => obj._pin.pinType == _type && obj._pin.pinNumber == kukriNo);

        _pin.MoveKukri();
    }

    /// <summary>
    /// Fills Filledimg from 0 to 1 over time seconds of game time. Example: time 30 adds
    /// deltaTime/30 each frame, so after about 21 s the fill passes 0.7 and the colour starts
    /// pulsing between the turn's light and dark colours on a two-second cycle. Alpha is held at
    /// 0.6 the whole time.
    /// </summary>
    internal IEnumerator RadialProgress(float time)
    {
        float rate = (1.0f / time);
        float i = 0.0f;


        while (i < 1.0f)
        {
            i += Time.deltaTime * rate;

            Filledimg.fillAmount = i;

            Color tmp = Filledimg.color;

            if (Filledimg.fillAmount > 0.7f)
            {
                index = (int)GS.Inst._currentturn;
                tmp = Color.Lerp(pinClr[index], darkpinCrl[index], Mathf.PingPong(Time.time, 1.0f));
            }

            tmp.a = 0.6f;

            Filledimg.color = tmp;

            yield return null;

            if (!isProgress)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Starts a turn: vibrates for the local player when vibration is enabled, lights the turn
    /// indicator, restacks the last move's cells and starts a 30 s timer.
    /// </summary>
    internal void PlayerTimer()
    {
        if (GS.Inst.isVibrate && isMyTurn)
            Handheld.Vibrate();

        TurnINDICATE();

        SetPlayerKukri();

        StartProfileFill(30f);
    }

    /// <summary>
    /// Either cell may be null; _trans2 is set only after a capture.
    /// </summary>
    internal void SetPlayerKukri()
    {
        if (_trans1 != null)
        {
            ReSizeAndSibling(_trans1);
        }
        if (_trans2 != null)
        {
            ReSizeAndSibling(_trans2);
        }
    }

    /// <summary>
    /// CurrentTurnColor also recolours the dice. DefaultTurnColor then resets every indicator to
    /// its base colour, and Update pulses the current one while isIndicate is set. The prompt
    /// appears only on the local turn and only if it is not already showing; the custom prompt
    /// appears only when isPrivateApk is set.
    /// </summary>
    internal void TurnINDICATE()
    {
        index = (int)GS.Inst._currentturn;

        CurrentTurnColor();
        isIndicate = true;
        DefaultTurnColor();
        StopRotating();

        if (isMyTurn && !_indication.activeSelf)
        {
            _indication.SetActive(true);
            _customIndication.SetActive(isPrivateApk);
            GS.Inst.PlaySFX(1);
        }

    }

    void DefaultTurnColor()
    {
        for (int i = 0; i < turnIndicator.Length; i++)
        {
            turnIndicator[i].color = pinClr[i];
        }
    }

    void InitPlayer(int index, PlayerData _data, int[] indexs = null)
    {
        InitPlayerData(index, _data, indexs);
        InitPinAtHome();
    }

    /// <summary>
    /// Pulses the current turn's indicator between its light and dark colours on a two-second
    /// cycle; PinCell.MoveKukri stops the pulse by clearing isIndicate.
    /// </summary>
    void Update()
    {
        if (isIndicate)
        {
            index = (int)GS.Inst._currentturn;

            turnIndicator[index].color = Color.Lerp(pinClr[index], darkpinCrl[index], Mathf.PingPong(Time.time, 1.0f));
        }
    }

    void CurrentTurnColor()
    {
        for (int i = 0; i < turnIndicator.Length; i++)
        {
            if ((int)GS.Inst._currentturn == i)
            {
                turnIndicator[i].color = pinClr[i];
            }
        }

        DiceScript.Inst.chnageDiceColor();
        isIndicate = true;
    }

    /// <summary>
    /// Builds the route for panel slot index: 51 outer cells starting at slot×13+1 and wrapping
    /// around 0 to 51, skipping the outer cell just before the start, then that slot's six inner
    /// cells. Example: slot 1 takes outer 14 to 51, then 0 to 12, skipping 13, then inner 6 to 11.
    /// </summary>
    void InitPlayerData(int index, PlayerData _data, int[] indexs = null)
    {
        TablePlayerInfo _tableData = new TablePlayerInfo(_data._userType);
        List<RectTransform> _pos = new List<RectTransform>();

        switch (index)
        {
            case 0 /*RED*/:
                for (int i = 1; i < 52; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 0; i < 6; i++)
                {
                    _pos.Add(innerPoints[i]);
                }
                _tableData.startPath = Player1;
                break;
            case 1 /*Green*/:
                for (int i = 14; i < 52; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 0; i < 13; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 6; i < 12; i++)
                {
                    _pos.Add(innerPoints[i]);
                }
                _tableData.startPath = Player2;
                break;
            case 2 /*Yellow*/:
                for (int i = 27; i < 52; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 0; i < 26; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 12; i < 18; i++)
                {
                    _pos.Add(innerPoints[i]);
                }
                _tableData.startPath = Player3;
                break;
            case 3 /*Blue*/:
                for (int i = 40; i < 52; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 0; i < 39; i++)
                {
                    _pos.Add(outerPoints[i]);
                }
                for (int i = 18; i < 24; i++)
                {
                    _pos.Add(innerPoints[i]);
                }
                _tableData.startPath = Player4;
                break;
            // Any other index leaves the route empty and startPath unset.
            default:
                break;
        }

        _tableData.movePath = _pos;
        _tableData.userID = _data.userID;
        _tableData.seatIndex = _data.seatIndex;

        if (indexs != null)
            _tableData.kukriPos = indexs;

        gamePlayers.Add(_tableData);
    }

    /// <summary>
    /// Creates four pieces for the player just added to gamePlayers. Each piece gets its own copy
    /// of the route with its home position inserted at 0, so movePath has 58 entries and pinIndex n
    /// stands on movePath[n + 1]. A kukriPos of -1 therefore places the piece at home.
    /// </summary>
    void InitPinAtHome()
    {
        int index = gamePlayers.Count - 1;

        for (int i = 0; i < 4; i++)
        {
            List<RectTransform> _path = new List<RectTransform>(gamePlayers[index].movePath);
            PIN _pin = new PIN();
            _pin.pinNumber = i;
            _pin.pinType = gamePlayers[index].pinType;
            _pin.seatIndex = gamePlayers[index].seatIndex;
            _pin.pinIndex = gamePlayers[index].kukriPos[i];
            _path.Insert(0, gamePlayers[index].startPath[i]);

            _pin.movePath = _path;

            PinCell _cell = Instantiate(GS.Inst.pinPrefeb, pinParent, false);

            _cell.InitPin(_pin, gamePlayers[index].kukriPos[i] + 1);
        }

        allPin = GetComponentsInChildren<PinCell>().ToList();
    }

    internal void StopRotating()
    {
        for (int i = 0; i < allPin.Count; i++)
        {
            allPin[i].rotateImg.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets every piece to full width and brings the current turn's colour forward, then rebuilds
    /// allPin in hierarchy order. Pieces on _trans that are out of home get width[0], width[1] and
    /// so on in that order, each moved to the front. Example: three pieces on one cell shrink to
    /// 55, 48 and 42, and the narrowest draws on top.
    /// </summary>
    internal void ReSizeAndSibling(RectTransform _trans)
    {
        for (int i = 0; i < allPin.Count; i++)
        {
            allPin[i].rotateImg.gameObject.SetActive(false);
            allPin[i]._rect.sizeDelta = new Vector3(width[0], 75.0f);
            if (allPin[i]._pin.pinType == GS.Inst._currentturn)
                allPin[i].transform.SetAsLastSibling();
        }

        allPin = GetComponentsInChildren<PinCell>().ToList();

        List<PinCell> _kuri = allPin.FindAll(obj => GS.Inst.IsPointInRT(obj.sourceRect, _trans) && obj._pin.pinIndex != -1);

        for (int i = 0; i < _kuri.Count; i++)
        {
            _kuri[i]._rect.sizeDelta = new Vector3(width[i], 75.0f);
            _kuri[i].transform.SetAsLastSibling();
        }
    }

}//class
