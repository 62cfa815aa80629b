using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part that Unity's scene loading does: builds the scene in code, one object per
/// script with every field the scripts read wired, then activates it (Awake, OnEnable).
/// </summary>
public static class Scene
{
    static readonly Type[] scripts =
    {
        typeof(GS), typeof(SocketHandler), typeof(AndroidNativeListener), typeof(AlertUI), typeof(LoginUI),
        typeof(DashboardUI), typeof(ProfileUI), typeof(SettingUI), typeof(RuleUI), typeof(LeaderboardUI),
        typeof(WinTypeUI), typeof(TableUI), typeof(ChoosePinUI), typeof(PlayUI), typeof(WinUI),
    };
    static readonly string[] colours = Enum.GetNames(typeof(UserType));
    static readonly Dictionary<Type, Component> top = new Dictionary<Type, Component>();
    static GameObject prefabs;
    public static GameObject root;

    /// <summary>Builds and starts the scene against the server on 127.0.0.1:port.</summary>
    public static void Build(int port, string prefsFile)
    {
        Engine.Reset();
        top.Clear();
        PlayerPrefs.path = prefsFile;
        root = new GameObject("Canvas");
        root.SetActive(false);
        // Kept out of the running scene, as Unity keeps prefabs.
        prefabs = Make("Prefabs", root.transform);
        prefabs.SetActive(false);
        foreach (var t in scripts)
            top[t] = Make(t.Name, root.transform).AddComponent(t);
        foreach (var c in top.Values) Wire(c);

        var gs = (GS)top[typeof(GS)];
        gs.imgPath = $"http://127.0.0.1:{port}/";
        gs.uploadURL = $"http://127.0.0.1:{port}/upload";
        gs.preloader.SetActive(false);
        gs.sfx = new[] { "button", "turn", "step", "capture" }.Select(n => new AudioClip { name = n }).ToArray();
        ((SocketHandler)top[typeof(SocketHandler)]).serverURL = $"ws://127.0.0.1:{port}/";
        ((LoginUI)top[typeof(LoginUI)]).termsObj.SetActive(false);

        var table = (TableUI)top[typeof(TableUI)];
        table._dropDown.captionText = table.captionText;

        var choose = top[typeof(ChoosePinUI)].transform;
        for (int i = 0; i < 4; i++)
        {
            var pin = Make(colours[i], choose).AddComponent<PinChhose>();
            pin._type = (UserType)i;
            Wire(pin);
        }

        BuildBoard((PlayUI)top[typeof(PlayUI)]);
        // Panels start hidden, as LoginUI's Start expects.
        foreach (var c in top.Values)
            if (c.GetComponent<CanvasGroup>() != null) c.transform.localScale = Vector3.zero;
        root.SetActive(true);
    }

    static void BuildBoard(PlayUI play)
    {
        var board = play.tableRotate;
        // Distinct positions 60 apart with 50-wide cells, so GS.IsPointInRT tells cells apart.
        RectTransform Cell(string name, float x, float y)
        {
            var t = (RectTransform)Make(name, board).transform;
            t.position = new Vector3(x, y);
            t.sizeDelta = new Vector2(50, 50);
            return t;
        }
        play.outerPoints = Enumerable.Range(0, 52).Select(i => Cell("outer" + i, i * 60, 0)).ToArray();
        play.innerPoints = Enumerable.Range(0, 24).Select(i => Cell("inner" + i, i * 60, 120)).ToArray();
        RectTransform[] Home(int p) => Enumerable.Range(0, 4).Select(i => Cell($"home{p}_{i}", (p * 4 + i) * 60, 240)).ToArray();
        play.Player1 = Home(0);
        play.Player2 = Home(1);
        play.Player3 = Home(2);
        play.Player4 = Home(3);
        play.pinClr = new[] { new Color(1, 0, 0), new Color(0, 1, 0), new Color(1, 1, 0), new Color(0, 0, 1) };
        play.darkpinCrl = play.pinClr.Select(c => new Color(c.r / 2, c.g / 2, c.b / 2)).ToArray();
        play.turnIndicator = colours.Select(n => Make("turn" + n, play.transform).AddComponent<Image>()).ToArray();
        // RoundTimerStart hides the waiting label's parent.
        play.waitingLbl.transform.SetParent(Make("waiting", play.transform).transform);
        // userName's parent's parent is the seat's panel.
        play.playersData = Enumerable.Range(0, 4).Select(i =>
        {
            var seat = Make("seat" + i, play.transform).transform;
            var data = new PlayerData { seatIndex = -1, timerImg = Make("timerImg", seat).AddComponent<Image>() };
            data.userName = Make("userName", Make("info", seat).transform).AddComponent<Text>();
            data.profileImg = Make("profileImg", seat).AddComponent<IMGLoader>();
            Wire(data.profileImg);
            return data;
        }).ToList();
        var dice = play.diceObj.AddComponent<DiceScript>();
        Wire(dice);
        dice.faces = Enumerable.Range(1, 6).Select(i => new Sprite { name = "face" + i }).ToArray();
        ((RectTransform)play.diceObj.transform).position = new Vector3(0, -120);
        ((RectTransform)play.diceObj.transform).sizeDelta = new Vector2(80, 80);

        var pin = (PinCell)((GS)top[typeof(GS)]).pinPrefeb;
        pin._pinSprite = colours.Select(n => new Sprite { name = n }).ToArray();
        pin._rect = (RectTransform)pin.transform;
        pin._rect.sizeDelta = new Vector2(55, 75);
    }

    static GameObject Make(string name, Transform parent)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent);
        return g;
    }

    /// <summary>
    /// Gives every empty public field an object: a child named after the field holding that
    /// component (wired in turn), the scene's own script of that type, a CanvasGroup on the panel
    /// itself, or, for a field named ...Prefeb, a prefab kept out of the scene.
    /// </summary>
    static void Wire(Component c)
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            var t = f.FieldType;
            if (f.GetValue(c) != null || f.Name.EndsWith("rect", StringComparison.OrdinalIgnoreCase) || !typeof(UnityEngine.Object).IsAssignableFrom(t)) continue;
            var parent = f.Name.EndsWith("Prefeb") ? prefabs.transform : c.transform;
            object v;
            if (t == typeof(CanvasGroup)) v = c.gameObject.AddComponent<CanvasGroup>();
            else if (top.TryGetValue(t, out var single)) v = single;
            else if (t == typeof(GameObject)) v = Make(f.Name, parent);
            else if (typeof(Transform).IsAssignableFrom(t)) v = Make(f.Name, parent).transform;
            else if (typeof(Component).IsAssignableFrom(t))
            {
                var k = Make(f.Name, parent).AddComponent(t);
                if (t.Assembly == typeof(GS).Assembly) Wire(k);
                v = k;
            }
            else v = Activator.CreateInstance(t);
            if (v is UnityEngine.Object o && !(v is Component)) o.name ??= f.Name;
            f.SetValue(c, v);
        }
    }
}
