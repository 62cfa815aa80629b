/*
 * Dice on the board. A tap by the local player sends RD. The server's RD for any seat runs OnRoll,
 * which shows ten random faces 0.05 s apart and then the rolled one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DiceScript : MonoBehaviour, IPointerClickHandler
{
    public static DiceScript Inst;

    public Image diceImg;
    public Sprite[] faces;
    internal int TargetIndex;

    void Awake()
    {
        Inst = this;
    }

    internal void chnageDiceColor()
    {
        diceImg.color = PlayUI.Inst.pinClr[(int)GS.Inst._currentturn];
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // isDiceTap stays set until the next turn clears it, so only one roll is sent per turn.
        if (!PlayUI.Inst.isMyTurn || GS.Inst.isDiceTap || PlayUI.Inst.isdiceRotating || PlayUI.Inst.ispinMoving)
            return;

        GS.Inst.isDiceTap = true;
        PlayUI.Inst.isdiceRotating = true;
        PlayUI.Inst._indication.SetActive(false);
        GS.Inst.SocketHandler_OnSocketEmit("RD", new JSONObject());
    }

    // Every roll at the table; set at once, as a replayed move may follow before the roll ends.
    internal void OnRoll(int si, int dv)
    {
        TargetIndex = dv;
        PlayUI.Inst.isdiceRotating = true;
        StartCoroutine(Roll(si, dv));
    }

    IEnumerator Roll(int si, int dv)
    {
        for (int i = 0; i < 10; i++)
        {
            diceImg.sprite = faces[Random.Range(0, 6)];
            yield return new WaitForSecondsRealtime(0.05f);
        }
        diceImg.sprite = faces[dv - 1];
        PlayUI.Inst.isdiceRotating = false;

        if (si != GS.Inst.mySeatIndex)
            yield break;

        foreach (PinCell cell in PlayUI.Inst.allPin)
        {
            PIN pin = cell._pin;
            // A token at index -1 moves only on a 6. One on the track may move if it stays within
            // 56: from 53, a 3 passes and a 4 does not.
            if (pin.seatIndex == si && (pin.pinIndex == -1 && dv == 6 || pin.pinIndex != -1 && pin.pinIndex + dv <= 56))
                cell.rotateImg.gameObject.SetActive(true);
        }
    }
}
