// Plain stand-in for the iTween animation asset (not its code): ValueTo, MoveTo and ScaleTo run as a
// component on the target in the frame loop, ease, and call back through SendMessage.
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// This stub has only three ease types; iTween itself defines many more, such as easeInOutSine
    /// and spring.
    /// </summary>
    public enum EaseType { easeOutExpo, easeInExpo, linear }

    Hashtable args;
    string kind;
    float elapsed, delay, time;
    EaseType ease;
    Vector3[] points;
    Vector3 startScale;

    public static Hashtable Hash(params object[] pairs)
    {
        var h = new Hashtable();
        for (int i = 0; i < pairs.Length; i += 2) h[pairs[i]] = pairs[i + 1];
        return h;
    }

    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, "value", args);
    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, "move", args);
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, "scale", args);

    static void Launch(GameObject target, string kind, Hashtable args)
    {
        var t = target.AddComponent<iTween>();
        t.kind = kind;
        t.args = args;
        t.time = args.Contains("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        t.delay = args.Contains("delay") ? System.Convert.ToSingle(args["delay"]) : 0f;
        t.ease = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
    }

    bool Local => args["islocal"] is true;

    void Begin()
    {
        var from = Local ? transform.localPosition : transform.position;
        if (args["path"] is Vector3[] path) points = path.Prepend(from).ToArray();
        else if (args["position"] is Vector3 to) points = new[] { from, to };
        else points = new[] { from, new Vector3(from.x, System.Convert.ToSingle(args["y"]), from.z) };
        startScale = transform.localScale;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (points == null) Begin();
        float p = time <= 0 ? 1 : System.Math.Min(1, (elapsed - delay) / time);
        float e = p >= 1 ? 1 : ease == EaseType.linear ? p
            : ease == EaseType.easeInExpo ? (float)System.Math.Pow(2, 10 * (p - 1)) : 1 - (float)System.Math.Pow(2, -10 * p);
        if (kind == "value")
        {
            float from = System.Convert.ToSingle(args["from"]), to = System.Convert.ToSingle(args["to"]);
            Callback("onupdate", "onupdatetarget", from + (to - from) * e);
        }
        else if (kind == "scale") transform.localScale = Vector3.Lerp(startScale, (Vector3)args["scale"], e);
        else
        {
            // Equal shares of the time for each leg of the path.
            float s = e * (points.Length - 1);
            int i = System.Math.Min((int)s, points.Length - 2);
            // Each leg here is a straight line, whereas iTween moves along a curve through the
            // path points.
            var at = Vector3.Lerp(points[i], points[i + 1], s - i);
            if (Local) transform.localPosition = at;
            else transform.position = at;
        }
        if (p < 1) return;
        Destroy(this);
        Callback("oncomplete", "oncompletetarget", args["oncompleteparams"]);
    }

    void Callback(string method, string target, object value)
    {
        if (args[method] is string m) ((args[target] as GameObject) ?? gameObject).SendMessage(m, value);
    }
}
