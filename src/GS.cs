/*
 * Shared game state reached through the static Inst: user data, the table's players, this seat,
 * whose turn it is, and the chosen colour and win type. Sound and vibrate are PlayerPrefs integers
 * where 1 means on, and both default to on. Screens switch through the static OnOpenUI event,
 * which each panel checks by name. The preloader hides itself after the given seconds unless
 * DisablePreloader runs first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GS : MonoBehaviour
{
    public static GS Inst;
    public static event Action<string> OnOpenUI;

    public string imgPath, uploadURL;
    public GameObject preloader;
    public AudioSource audioSource;
    public AudioClip[] sfx;
    public Texture2D defaultProfile;
    public PinCell pinPrefeb;
    public WhiteGlow glowPrefeb;

    internal UserDetail userdata = new UserDetail();
    internal List<JSONObject> playerArr = new List<JSONObject>();
    internal int mySeatIndex, tableVal;
    internal UserType userPinType, _currentturn;
    internal WinType _winType;
    internal bool isDiceTap, internetAvail;

    internal bool isSoundOn
    {
        get { return PlayerPrefs.GetInt("sound", 1) == 1; }
        set { PlayerPrefs.SetInt("sound", value ? 1 : 0); }
    }

    internal bool isVibrate
    {
        get { return PlayerPrefs.GetInt("vibrate", 1) == 1; }
        set { PlayerPrefs.SetInt("vibrate", value ? 1 : 0); }
    }

    void Awake()
    {
        Inst = this;
    }

    void Update()
    {
        internetAvail = Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static void OpenScreenUI(string str)
    {
        OnOpenUI?.Invoke(str);
    }

    internal void EnablePreloader(float t)
    {
        // Cancelling first restarts the timeout, so repeated calls keep the preloader up for the
        // full time after the latest one.
        CancelInvoke("DisablePreloader");
        preloader.SetActive(true);
        Invoke("DisablePreloader", t);
    }

    internal void DisablePreloader()
    {
        CancelInvoke("DisablePreloader");
        preloader.SetActive(false);
    }

    internal void PlaySFX(int i)
    {
        // With sound off, nothing plays.
        if (isSoundOn)
            audioSource.PlayOneShot(sfx[i]);
    }

    internal void SocketHandler_OnSocketEmit(string en, JSONObject data)
    {
        SocketHandler.Inst.Emit(en, data);
    }

    internal bool IsPointInRT(RectTransform point, RectTransform area)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(area, point.position);
    }

    internal string FormatNumber(long num)
    {
        // Shows at most one decimal, dropped when zero, always with a dot: 1500 gives 1.5K and
        // 2000000 gives 2M. Values round, so 999999 gives 1000K.
        if (num < 1000)
            return num.ToString();
        if (num < 1000000)
            return (num / 1000d).ToString("0.#", CultureInfo.InvariantCulture) + "K";
        return (num / 1000000d).ToString("0.#", CultureInfo.InvariantCulture) + "M";
    }
}
