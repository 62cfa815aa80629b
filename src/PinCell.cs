/*
 * Moves one game piece along its route: the move length comes from the dice value, the piece steps
 * cell by cell with iTween, and if it lands where exactly one unsafe piece of another colour
 * stands, that piece runs back along its route to its home slot. A local pointer release starts a
 * move and reports it to the server, while PlayUI starts opponents' moves without reporting them.
 * The chain NormalMove, ResetMove and, on capture, KillPlaceAtHome then ResetMove again ends by
 * asking PlayUI to restack the landing cells and clearing PlayUI.ispinMoving, which blocks taps in
 * the meantime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class PinCell : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public PIN _pin;
    public Image pinImg;
    public CustomizeRotate rotateImg;
    public Sprite[] _pinSprite;
    /// <summary>
    /// sourceRect is the cell the piece stands on, which other pieces test when looking for
    /// captures; targetRect is where the current move ends, and it becomes sourceRect in ResetMove.
    /// </summary>
    public RectTransform _rect, sourceRect, targetRect;
    List<Vector3> _movePath;
    List<Vector3> _killPath;
    MoveType _move;

    /// <summary>
    /// killList[0] is the captured piece, read later by ResetMove and SentKukariInfo.
    /// </summary>
    List<PinCell> killList;
    bool isKilled;

    public float oneMoveTime = 0.15f;

    /// <summary>
    /// initPos indexes movePath, whose entry 0 is the home slot; PlayUI passes the stored position
    /// plus one, so a stored -1 starts the piece at home.
    /// </summary>
    public void InitPin(PIN _pin, int initPos = 0)
    {
        transform.position = _pin.movePath[initPos].position;
        pinImg.sprite = _pinSprite[(int)_pin.pinType];
        sourceRect = _pin.movePath[initPos];

        this._pin = _pin;
        rotateImg.gameObject.SetActive(false);
    }


    internal void MoveKukri(bool isUser = false)
    {
        _move = MoveType.Normal;

        _movePath = new List<Vector3>();

        _killPath = new List<Vector3>();

        // From home (pinIndex -1) only a six moves the piece, to movePath[1], which makes pinIndex
        // 0; this branch never captures.
        if (_pin.pinIndex == -1 && DiceScript.Inst.TargetIndex == 6)  //First Move
        {
            _movePath.Add(_pin.movePath[0].position);
            _movePath.Add(_pin.movePath[1].position);
            _pin.pinIndex++;
            FirstMove();
            TapMoved();

            targetRect = _pin.movePath[1];

            PlayUI.Inst.isIndicate = false;

            if (isUser) // other screen for object stop on dice num
                SentKukariInfo(_pin.pinNumber, _move == MoveType.Kill);
        }
        else if (_pin.pinIndex != -1)   // Forword Motion
        {
            // movePath holds 58 entries: home slot plus 51 outer and 6 inner cells, so pinIndex 56
            // (movePath[57]) is the last cell and any roll past it is ignored.
            int _futureIndex = _pin.pinIndex + DiceScript.Inst.TargetIndex;

            // Example: at pinIndex 52 a roll of 4 reaches 56, the last cell, as a Home move; a
            // roll of 5 gives 57 and nothing moves.
            if (_futureIndex < 57)
            {
                TapMoved();
                // Adds dice+1 positions starting at movePath[pinIndex+1], the current cell.
                // Example: pinIndex 3 with dice 4 adds movePath[4] to movePath[8]; movePath[8]
                // becomes targetRect and pinIndex becomes 7.
                for (int i = 0; i <= DiceScript.Inst.TargetIndex; i++)
                {
                    _movePath.Add(_pin.movePath[_pin.pinIndex + i + 1].position);
                    if (i == DiceScript.Inst.TargetIndex)
                        targetRect = _pin.movePath[_pin.pinIndex + i + 1];
                }

                if (_futureIndex == 56)
                {
                    _move = MoveType.Home;
                }
                else
                {
                    killList = PlayUI.Inst.allPin.FindAll(obj => GS.Inst.IsPointInRT(obj.sourceRect, targetRect) && (obj._pin.pinType != _pin.pinType));

                    // Only a single opposing piece that is not safe is captured; two or more
                    // opposing pieces leave the move Normal.
                    if (killList.Count == 1 && !killList[0]._pin.isPinSafe)
                    {
                        _move = MoveType.Kill;
                    }
                }

                _pin.pinIndex += DiceScript.Inst.TargetIndex;

                // Index 0 is the cell already occupied, so stepping starts at 1.
                NormalMove(1);

                // other screen for object stop on dice num
                if (isUser)
                    SentKukariInfo(_pin.pinNumber, _move == MoveType.Kill);
            }
            PlayUI.Inst.isIndicate = false;
        }
    }

    /// <summary>
    /// Acts only for the local player's own colour, on their turn with isDiceTap set, and not
    /// during a dice roll or an animation.
    /// </summary>
    public virtual void OnPointerUp(PointerEventData eventData)
    {
        if (PlayUI.Inst.isdiceRotating || PlayUI.Inst.ispinMoving)
            return;
        if (GS.Inst._currentturn != _pin.pinType || !PlayUI.Inst.isMyTurn || !GS.Inst.isDiceTap)
            return;

        MoveKukri(true);       
    }

    void TapMoved()
    {
        PlayUI.Inst.ispinMoving = true;
        _rect.sizeDelta = new Vector3(PlayUI.Inst.width[0], 75.0f);
        transform.SetAsLastSibling();

        rotateImg.gameObject.SetActive(false);
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
    }

    void FirstMove()
    {
        iTween.MoveTo(gameObject, iTween.Hash("position", _movePath[1], "easetype", iTween.EaseType.easeOutExpo, "time", oneMoveTime, "oncomplete", "ResetMove", "oncompletetarget", gameObject));
    }

    /// <summary>
    /// Steps to _movePath[index] and, through iTween's oncomplete, calls itself again with index+1;
    /// when index reaches the count, ResetMove ends the move.
    /// </summary>
    void NormalMove(int index)
    {
        transform.localScale = Vector3.one;

        if (index == _movePath.Count)
        {
            ResetMove();
            return;
        }

        GS.Inst.PlaySFX(2);

        iTween.ScaleTo(pinImg.gameObject, iTween.Hash("scale", Vector3.one * 1.2f, "time", 0.1f, "oncomplete", "PunchScalePin", "oncompletetarget", gameObject, "oncompleteparams", pinImg.gameObject));
        iTween.MoveTo(gameObject, iTween.Hash("position", _movePath[index], "easetype", iTween.EaseType.easeOutExpo, "time", oneMoveTime, "oncomplete", "NormalMove", "oncompleteparams", (index + 1), "oncompletetarget", gameObject));


        var _glow = Instantiate(GS.Inst.glowPrefeb, PlayUI.Inst.otherParent, false);
        _glow.transform.position = _movePath[index];
    }

    void PunchScalePin(GameObject obj)
    {
        iTween.ScaleTo(obj, iTween.Hash("scale", Vector3.one, "time", 0.1f));
    }

    /// <summary>
    /// On a capture, the first pass sends the victim back, and KillPlaceAtHome then calls here
    /// again with _move reset to Normal, so the else branch finishes the mover's turn.
    /// </summary>
    void ResetMove()
    {
        if (_move == MoveType.Kill)
        {
            isKilled = true;
            _move = MoveType.Normal;
            PinCell _tempPin = killList[0];
            _tempPin.sourceRect = _tempPin._pin.movePath[0];
            // Example: a victim at pinIndex 10 gives movePath[11] down to movePath[0], 12 points;
            // the walk uses the first 11 (0.55 s), and KillPlaceAtHome eases the piece into the
            // home slot.
            for (int i = (_tempPin._pin.pinIndex + 1); i >= 0; i--)
            {
                _killPath.Add(_tempPin._pin.movePath[i].position);
            }
            _tempPin._pin.pinIndex = -1;

            List<Vector3> _tmpPath = new List<Vector3>(_killPath);

            _tmpPath.RemoveAt(_tmpPath.Count - 1);
            GS.Inst.PlaySFX(3);
            iTween.MoveTo(_tempPin.gameObject, iTween.Hash("path", _tmpPath.ToArray(), "time", (0.05f * _tmpPath.Count), "easetype", iTween.EaseType.linear, "oncomplete", "KillPlaceAtHome", "oncompletetarget", gameObject, "oncompleteparams", _tempPin));
        }
        else
        {
            sourceRect = targetRect;
            PlayUI.Inst._trans1 = sourceRect;

            if (isKilled)
            {
                PlayUI.Inst._trans2 = killList[0].sourceRect;
            }
            else
            {
                PlayUI.Inst._trans2 = null;
            }

            PlayUI.Inst.SetPlayerKukri();
            PlayUI.Inst.ispinMoving = false;
            isKilled = false;
        }
    }

    void KillPlaceAtHome(PinCell cell)
    {
        iTween.MoveTo(cell.gameObject, iTween.Hash("position", _killPath[_killPath.Count - 1], "easetype", iTween.EaseType.easeOutExpo, "time", 0.40f, "oncomplete", "ResetMove", "oncompletetarget", gameObject));
    }

    /// <summary>
    /// Ends the local turn and emits MUK with the piece number and capture flag, plus the victim's
    /// number and seat when there is a capture.
    /// </summary>
    void SentKukariInfo(int kukriIndex, bool isKill)
    {
        PlayUI.Inst.isMyTurn = false;

        JSONObject dataToSend = new JSONObject();

        dataToSend.AddField("kukari", kukriIndex);
        dataToSend.AddField("wk", isKill);

        if (isKill)
        {
            dataToSend.SetField("okukari", killList[0]._pin.pinNumber);
            dataToSend.SetField("osi", killList[0]._pin.seatIndex);
        }

        GS.Inst.SocketHandler_OnSocketEmit("MUK", dataToSend);

        GS.Inst.isDiceTap = true;
    }



}//class
