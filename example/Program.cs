/*
 * Runs the game's scripts as a console program. Main builds the scene for a port and a prefs file,
 * then loops. A background thread queues typed lines, and the loop drains them before each frame,
 * so every command runs on the main thread between frames. Commands reach objects by name: send
 * calls a public method by reflection, type and select set UI values, tap sends pointer events,
 * key holds Escape for one frame, and show prints the visible panels and the board. Anything with
 * a zero x scale, or under an ancestor with one, counts as hidden.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene, runs the frame loop in real time and, between frames, takes
/// typed lines, each the host delivering one input (see README).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The port is the first argument, else the PORT environment variable, else 5080. A
        // non-numeric value makes int.Parse throw before anything is built.
        int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PORT") ?? "5080");
        Scene.Build(port, args.Length > 1 ? args[1] : "playerprefs.json");
        var lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so reading runs on its own thread and passes lines through the
        // thread-safe collection.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // When input ends, "quit" is queued so the main loop still stops.
            lines.Add("quit");
        }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            // TryTake never waits. Every line queued so far runs before the next frame, and an
            // empty queue goes straight on to the frame.
            while (lines.TryTake(out var line))
            {
                // Leaving Main ends the program, because the reader thread is a background thread
                // and does not keep it alive.
                if (line.Trim() == "quit") { Engine.Reset(); return; }
                // A failing command only prints its message. MethodInfo.Invoke wraps the called
                // method's exception as the inner exception, so that one is shown.
                try { Command(line); }
                catch (Exception e) { Console.WriteLine("Error: " + (e.InnerException ?? e).Message); }
            }
            // The frame gets the real seconds since the last frame: the 33 ms sleep plus whatever
            // the commands and the frame itself took.
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)(now - last));
            last = now;
            Thread.Sleep(33);
        }
    }

    /// <summary>One typed input: send, type, select, tap, key or show.</summary>
    public static void Command(string line)
    {
        // Splitting into at most four words lets the fourth keep its spaces. "send AlertUI
        // OnAlertBtnClick yes" gives send, AlertUI, OnAlertBtnClick, yes. Missing words throw on
        // indexing, and Main reports that.
        var w = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0])
        {
            // The method runs on the first component of the named object that has a public method
            // of that name. First throws when none has it.
            case "send":
                // A button's onClick, or the phone's answer: the named object's public method.
                var (script, method) = Find(w[1]).GetComponents<MonoBehaviour>()
                    .Select(c => (c, c.GetType().GetMethod(w[2]))).First(s => s.Item2 != null);
                // Each parameter gets the fourth word converted to its type. A method with no
                // parameters never reads w[3], so its argument may be left out.
                method.Invoke(script, method.GetParameters().Select(p => Convert.ChangeType(w[3], p.ParameterType)).ToArray());
                break;
            case "type":
                // The line is split again into three parts so the text keeps every word after the
                // field name: "type userName a b c" sets "a b c".
                Find(w[1]).GetComponent<InputField>().text = line.Trim().Split(' ', 3)[2];
                break;
            case "select":
                Find(w[1]).GetComponent<Dropdown>().value = int.Parse(w[2]);
                break;
            case "tap":
                // Three words are read as screen coordinates, two as an object name. "tap 60 0"
                // hits whatever handler covers that point, while "tap diceObj" targets that object
                // directly.
                Tap(w.Length == 3 ? new Vector2(float.Parse(w[1]), float.Parse(w[2])) : (Vector2?)null, w[1]);
                break;
            case "key":
                // Escape is the only key. It is held down for one extra 0.03 s frame and then
                // cleared, so scripts reading keys in that frame see it.
                Engine.keys.Add(KeyCode.Escape);
                Engine.Frame(0.03f);
                Engine.keys.Clear();
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("Commands: send <object> <method> [arg], type <field> <text>, select <dropdown> <index>, tap <object>|<x> <y>, key escape, show, quit");
                break;
        }
    }

    /// <summary>
    /// Searches the root and every descendant for an exact name match and takes the first one.
    /// First throws when nothing matches.
    /// </summary>
    static GameObject Find(string name) =>
        Scene.root.GetComponentsInChildren<Transform>().First(t => t.name == name).gameObject;

    /// <summary>
    /// A null transform, reached past the root, ends the recursion as shown. Active state is not
    /// checked, only scale.
    /// </summary>
    static bool Shown(Transform t) => t == null || t.localScale.x != 0 && Shown(t.parent);

    /// <summary>Pointer down, up and click on the named object, or on the topmost one with a handler at the point.</summary>
    static void Tap(Vector2? at, string name)
    {
        // With coordinates, the target is the last matching behaviour in child order, which is
        // treated as the topmost. It must handle up or click, be shown, and its rect must contain
        // the point.
        var target = at is Vector2 p
            ? Scene.root.GetComponentsInChildren<MonoBehaviour>().Last(b => (b is IPointerClickHandler || b is IPointerUpHandler) && Shown(b.transform)
                && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)b.transform, p)).gameObject
            : Find(name);
        // Without coordinates, the event reports the target's own position as the pointer
        // position.
        var e = new PointerEventData { position = at ?? (Vector2)target.transform.position };
        // Down, up and click go in that order to every handler on the target object only. Nothing
        // is passed on to parents.
        foreach (var h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        foreach (var h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        foreach (var h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
    }

    /// <summary>The renderer's stand-in: the open panels with their texts, and the board.</summary>
    static void Show()
    {
        // A panel is any direct child of the root that has a CanvasGroup and is shown.
        foreach (var panel in Scene.root.transform.Cast<Transform>().Where(t => t.GetComponent<CanvasGroup>() != null && Shown(t)))
        {
            Console.WriteLine($"[{panel.name}] alpha {panel.GetComponent<CanvasGroup>().alpha:0.##}");
            foreach (var t in panel.GetComponentsInChildren<Text>().Where(t => t.text != ""))
                Console.WriteLine($"  {t.name}: {t.text}");
            foreach (var f in panel.GetComponentsInChildren<InputField>())
                Console.WriteLine($"  {f.name}: [{f.text}]");
            foreach (var d in panel.GetComponentsInChildren<Dropdown>())
                Console.WriteLine($"  {d.name}: {string.Join(" | ", d.options.Select(o => o.text))} (chosen {d.value})");
            foreach (var p in panel.GetComponentsInChildren<PinChhose>().Where(p => p.isChoose))
                Console.WriteLine($"  chosen: {p.name}");
            // Childless objects with only a Transform, such as AlertUI's okBtns, print as on or
            // off switches by their own active flag.
            foreach (Transform c in panel.Cast<Transform>().Where(c => c.childCount == 0 && c.GetComponents<Component>().Length == 1))
                Console.WriteLine($"  {c.name}: {(c.gameObject.activeSelf ? "on" : "off")}");
        }
        // The board prints only while the play panel shows. ", can move" marks tokens whose rotate
        // image DiceScript switched on after this seat's roll.
        if (!Shown(PlayUI.Inst.transform)) return;
        foreach (var pin in PlayUI.Inst.allPin)
            Console.WriteLine($"  token {pin._pin.pinType} {pin._pin.pinNumber} (seat {pin._pin.seatIndex}) at {pin._pin.pinIndex}, position {pin.transform.position}{(pin.rotateImg.gameObject.activeSelf ? ", can move" : "")}");
        Console.WriteLine($"  dice: {DiceScript.Inst.diceImg.sprite?.name ?? "-"}");
    }
}
