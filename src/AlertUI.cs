/*
 * Shows one modal message with one of three button sets. It scales the panel up and tweens its
 * CanvasGroup alpha from 0 to 1. A button click fades it out and then zero-scales it. "yes" leaves
 * the table and opens the dashboard, while "camera" and "gallery" ask AndroidNativeListener for an
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertUI : MonoBehaviour
{
    public static AlertUI Inst;

    public CanvasGroup _UI;
    public Text titleTxt, msgTxt;
    public GameObject okBtns, exitBtns, chooseBtns;

    void Awake()
    {
        Inst = this;
    }

    internal void InitAlert(string title, string msg)
    {
        ShowAlert(title, msg, okBtns);
    }

    internal void InitExitAlert()
    {
        ShowAlert("Exit", "Do you want to leave the table?", exitBtns);
    }

    internal void InitChooseAlert()
    {
        ShowAlert("Profile Picture", "Choose a picture from", chooseBtns);
    }

    void ShowAlert(string title, string msg, GameObject btns)
    {
        titleTxt.text = title;
        msgTxt.text = msg;
        // Only the set passed in stays active, so buttons from an earlier alert are switched off.
        okBtns.SetActive(btns == okBtns);
        exitBtns.SetActive(btns == exitBtns);
        chooseBtns.SetActive(btns == chooseBtns);
        transform.localScale = Vector3.one;
        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
    }

    void OnAlphaUpdate(float val)
    {
        _UI.alpha = val;
    }

    // Every button closes the alert: "ok", "no", "cancel" do nothing more.
    public void OnAlertBtnClick(string str)
    {
        GS.Inst.PlaySFX(0);
        // The fade-out starts before the switch, so "yes" opens the dashboard while the alert is
        // still fading. DisableScreen hides it after 0.3 s.
        iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
        switch (str)
        {
            case "yes":
                GS.Inst.SocketHandler_OnSocketEmit("LVT", new JSONObject());
                GS.OpenScreenUI("Dashboard");
                break;
            case "camera":
            case "gallery":
                AndroidNativeListener.Inst.PickImage(str);
                break;
        }
    }

    void DisableScreen()
    {
        transform.localScale = Vector3.zero;
    }
}
