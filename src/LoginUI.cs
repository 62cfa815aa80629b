/*
 * Drives the login screen. Start reads saved credentials from PlayerPrefs and, after one real-time
 * second, asks GS to open the Login screen. While enabled, OpenLoginUI listens to GS.OnOpenUI: it
 * fades this panel in for "Login" and fades it out for any other screen. The login button checks
 * the input and, when online and connected, sends a userLogin event over the socket.
 * LoadSuccessDashboard and UserLogOut are the entry points for the login result and for logout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoginUI : MonoBehaviour
{
    public static LoginUI Inst;
    public InputField userName;
    public InputField password;

    public CanvasGroup _loginUI;
    public GameObject termsObj;
    public bool isLogin;

    public GameObject networkError;
    internal string uName;
    internal string uPass;

    private void Awake()
    {
        Inst = this;
        password.asteriskChar = '●';
    }

    private void OnEnable()
    {
        GS.OnOpenUI += OpenLoginUI;
    }

    private void OnDisable()
    {
        GS.OnOpenUI -= OpenLoginUI;
    }

    IEnumerator Start()
    {
        uName = PlayerPrefs.GetString("uname", string.Empty);
        uPass = PlayerPrefs.GetString("upass", string.Empty);

        // WaitForSecondsRealtime keeps this delay independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(1);

        GS.OpenScreenUI("Login");
    }

    void OpenLoginUI(string str)
    {
        if (str == "Login")
        {
            // The terms box is shown ticked only when a uname key already exists in PlayerPrefs.
            if (PlayerPrefs.HasKey("uname"))
                termsObj.SetActive(true);
            userName.text = uName;
            password.text = uPass;

            transform.localScale = Vector3.one;

            iTween.ValueTo(gameObject, iTween.Hash("delay", 0.5f, "from", 0f, "to", 1f,
                "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject,
                "time", 0.8f, "easetype", iTween.EaseType.easeOutExpo));
        }
        else if (transform.localScale.x != 0)
        {
            // Fades out only when the panel is currently shown, meaning its scale is not zero.
            // DisableScreen then collapses it to zero.
            iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject,
            "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
        }
    }

    void OnAlphaUpdate(float val)
    {
        _loginUI.alpha = val;
    }

    internal void LoadSuccessDashboard()
    {
        GS.Inst.DisablePreloader();
        GS.OpenScreenUI("Dashboard");
    }

    void DisableScreen()
    {
        transform.localScale = Vector3.zero;
    }

    public void OnLoginUIBtnCLick(string str)
    {
        GS.Inst.PlaySFX(0);

        switch (str)
        {
            case "login":
                // The checks run in order: empty fields, unticked terms, then connectivity. Each
                // failure shows a message and sends no request.
                if (userName.text == string.Empty || password.text == string.Empty)
                {
                    AndroidNativeListener.Inst.ShowToastMessage("Username or password blank", 2);
                    return;
                }
                else if (!termsObj.activeSelf)
                {
                    AndroidNativeListener.Inst.ShowToastMessage("Please accept terms & condition", 2);
                    return;
                }
                else if (GS.Inst.internetAvail && SocketHandler.Inst.isConnected)
                {
                    GS.Inst.EnablePreloader(10);
                    // The uname and pwd fields carry the input text as typed.
                    JSONObject tmp = new JSONObject();
                    tmp.AddField("uname", userName.text);
                    tmp.AddField("pwd", password.text);
                    GS.Inst.SocketHandler_OnSocketEmit("userLogin", tmp);
                }
                else
                    AlertUI.Inst.InitAlert("Alert","Please check your internet connection!");
                break;
            case "register":                
                Application.OpenURL("http://203.0.113.10/signup.php");
                break;
            case "terms":                
                Application.OpenURL("http://203.0.113.10/terms.php");
                break;
            case "termsclick":
                // Toggles the terms checkbox, which gates the login case above.
                termsObj.SetActive(!termsObj.activeSelf);
                break;
        }

    }

    private void DisableAndAlert()
    {
        GS.Inst.DisablePreloader();
        AndroidNativeListener.Inst.ShowToastMessage("User logout successfully", 2);
    }

    /// <summary>
    /// Hides the profile panel at once, reopens Login and clears isLogin. Invoke runs
    /// DisableAndAlert by name 0.4 s later to hide the preloader and show the toast, so renaming
    /// that method breaks this call.
    /// </summary>
    internal void UserLogOut()
    {
        ProfileUI.Inst._UI.alpha = 0;
        ProfileUI.Inst.transform.localScale = Vector3.zero;
        GS.OpenScreenUI("Login");
        isLogin = false;
        Invoke("DisableAndAlert", 0.4f);
    }
}
