/*
 * Colour picker shown before joining a table. Opening it raises onChoosePin with the saved
 * colour's name for its listeners. "play" sends JT with the table value, win type and colour, and
 * keeps the preloader up for up to 10 seconds while the server answers.
 */
using System;
using UnityEngine;

public class ChoosePinUI : MonoBehaviour
{
    public static ChoosePinUI Inst;
    public static event Action<string> onChoosePin;

    public CanvasGroup _UI;

    void Awake()
    {
        Inst = this;
    }

    // PinChhose entries are named after UserType values; the matching one sets GS.userPinType.
    internal void OnChoosePIN(string name)
    {
        onChoosePin?.Invoke(name);
    }

    internal void InitChooseUI()
    {
        GS.Inst.DisablePreloader();
        transform.localScale = Vector3.one;
        OnChoosePIN(GS.Inst.userPinType.ToString());
        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
    }

    void OnAlphaUpdate(float val)
    {
        _UI.alpha = val;
    }

    // "play" and "close" both fade the panel out.
    public void OnChooseBtnClick(string str)
    {
        GS.Inst.PlaySFX(0);
        iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
        if (str == "play")
        {
            GS.Inst.EnablePreloader(10);
            JSONObject jdata = new JSONObject();
            // The win type and colour are sent as enum indexes, so Red is 0 and Blue is 3.
            jdata.AddField("bv", GS.Inst.tableVal);
            jdata.AddField("wt", (int)GS.Inst._winType);
            jdata.AddField("kt", (int)GS.Inst.userPinType);
            GS.Inst.SocketHandler_OnSocketEmit("JT", jdata);
        }
    }

    void DisableScreen()
    {
        transform.localScale = Vector3.zero;
    }
}
