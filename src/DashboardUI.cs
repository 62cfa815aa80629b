/*
 * Main menu panel. While enabled it listens to GS.OnOpenUI: "Dashboard" scales it up, refreshes
 * name, chips and picture, and fades it in, while any other screen fades it out. Its buttons open
 * the profile, settings, rules or win-type panels directly, or ask the server for the leaderboard.
 */
using UnityEngine;
using UnityEngine.UI;

public class DashboardUI : MonoBehaviour
{
    public static DashboardUI Inst;

    public CanvasGroup _UI;
    public IMGLoader profilePic;
    public Text userName, userChips;
    public ChoosePinUI _choosePin;
    public TableUI _tableUI;

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        // Subscribing only while enabled keeps a disabled dashboard from reacting and keeps the
        // static event from holding it afterwards.
        GS.OnOpenUI += OpenDashboardUI;
    }

    void OnDisable()
    {
        GS.OnOpenUI -= OpenDashboardUI;
    }

    void OpenDashboardUI(string str)
    {
        if (str == "Dashboard")
        {
            transform.localScale = Vector3.one;
            DashboardData();
            iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
        }
        else if (transform.localScale.x != 0)
        {
            // Only a panel that is showing fades out. A hidden one is left alone, so its alpha is
            // not first set back to 1.
            iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
        }
    }

    internal void DashboardData()
    {
        userName.text = GS.Inst.userdata.userName;
        userChips.text = GS.Inst.FormatNumber(GS.Inst.userdata.userchips);
        // The default picture goes in first, so the earlier image does not stay up while LoadIMG
        // fetches the user's URL.
        profilePic.icon.texture = GS.Inst.defaultProfile;
        profilePic.LoadIMG(GS.Inst.userdata.profilePicUrl);
    }

    void OnAlphaUpdate(float val)
    {
        _UI.alpha = val;
    }

    public void OnDashboardBtnClick(string str)
    {
        GS.Inst.PlaySFX(0);
        switch (str)
        {
            case "profile":
                ProfileUI.Inst.InitProfile();
                break;
            case "setting":
                SettingUI.Inst.InitSetting();
                break;
            case "rule":
                RuleUI.Inst.InitRuleUI();
                break;
            case "leaderboard":
                GS.Inst.EnablePreloader(10);
                GS.Inst.SocketHandler_OnSocketEmit("LB", new JSONObject());
                break;
            case "play":
                WinTypeUI.Inst.InitChooseUI();
                break;
        }
    }

    void DisableScreen()
    {
        transform.localScale = Vector3.zero;
    }
}
