// Stand-in for iTween, the tweening library: each tween is an iTween component added to its target
// GameObject that advances every frame by Time.deltaTime, after its delay, through its ease curve
// and loop type, and calls onupdate and oncomplete by SendMessage on the object (or on the
// onupdatetarget / oncompletetarget one). Ease curves are the standard easing equations on a 0..1
// fraction; a new tween replaces a running one of the same kind on the object.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutQuad, easeOutSine, easeOutExpo, easeOutCirc, easeInBack, easeOutBack, easeOutElastic }
    public enum LoopType { none, loop, pingPong }

    enum Kind { Value, Move, Scale, Rotate, ShakeScale }

    const float DefaultTime = 1f;
    const EaseType DefaultEase = EaseType.easeOutExpo;

    Kind m_Kind;
    Hashtable m_Args;
    float m_Time, m_Delay, m_Clock;
    int m_Passes;
    EaseType m_Ease;
    LoopType m_Loop;
    bool m_Local, m_Begun, m_Paused, m_Done;
    Vector3 m_From, m_To;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0) throw new ArgumentException("iTween.Hash needs key and value pairs");
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, Kind.Value, args);
    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, Kind.Move, args);
    public static void MoveTo(GameObject target, Vector3 position, float time) => MoveTo(target, Hash("position", position, "time", time));
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, Kind.Scale, args);
    public static void ScaleTo(GameObject target, Vector3 scale, float time) => ScaleTo(target, Hash("scale", scale, "time", time));
    public static void RotateTo(GameObject target, Hashtable args) => Launch(target, Kind.Rotate, args);
    public static void RotateTo(GameObject target, Vector3 rotation, float time) => RotateTo(target, Hash("rotation", rotation, "time", time));
    public static void ShakeScale(GameObject target, Hashtable args) => Launch(target, Kind.ShakeScale, args);

    /// <summary>Stops and removes every tween on the target.</summary>
    public static void Stop(GameObject target)
    {
        foreach (var t in target.GetComponents<iTween>()) t.Finish(false);
    }
    public static void Pause(GameObject target)
    {
        foreach (var t in target.GetComponents<iTween>()) t.m_Paused = true;
    }
    public static void Resume(GameObject target)
    {
        foreach (var t in target.GetComponents<iTween>()) t.m_Paused = false;
    }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        // A new tween replaces a running one of the same kind (for values, one feeding the same method).
        foreach (var old in target.GetComponents<iTween>())
            if (!old.m_Done && old.m_Kind == kind && (kind != Kind.Value || Equals(old.m_Args["onupdate"], args["onupdate"])))
                old.Finish(false);
        var tween = target.AddComponent<iTween>();
        tween.m_Kind = kind;
        tween.m_Args = args;
        tween.m_Time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : DefaultTime;
        tween.m_Delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween.m_Ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : DefaultEase;
        tween.m_Loop = args.ContainsKey("looptype") ? (LoopType)args["looptype"] : LoopType.none;
        tween.m_Local = args.ContainsKey("islocal") && (bool)args["islocal"];
    }

    void Begin()
    {
        m_Begun = true;
        switch (m_Kind)
        {
            case Kind.Value:
                m_From = new Vector3(Convert.ToSingle(m_Args["from"]), 0, 0);
                m_To = new Vector3(Convert.ToSingle(m_Args["to"]), 0, 0);
                break;
            case Kind.Move:
                m_From = m_Local ? transform.localPosition : transform.position;
                m_To = (Vector3)m_Args["position"];
                break;
            case Kind.Scale:
                m_From = transform.localScale;
                m_To = (Vector3)m_Args["scale"];
                break;
            case Kind.Rotate:
                // Each Euler angle turns the short way round.
                m_From = m_Local ? transform.localEulerAngles : transform.eulerAngles;
                var goal = (Vector3)m_Args["rotation"];
                m_To = new Vector3(m_From.x + DeltaAngle(m_From.x, goal.x), m_From.y + DeltaAngle(m_From.y, goal.y), m_From.z + DeltaAngle(m_From.z, goal.z));
                break;
            case Kind.ShakeScale:
                m_From = transform.localScale;
                m_To = (Vector3)m_Args["amount"];
                break;
        }
    }

    void Update()
    {
        if (m_Done || m_Paused) return;
        m_Clock += Time.deltaTime;
        if (m_Clock < m_Delay) return;
        if (!m_Begun) Begin();
        float t = m_Time > 0 ? (m_Clock - m_Delay) / m_Time : 1f;
        if (t >= 1f && m_Loop == LoopType.none)
        {
            Apply(1f, 1f, false);
            Finish(true);
            return;
        }
        // A looping tween goes on from where the time puts it and calls oncomplete as each pass ends.
        int pass = (int)Math.Floor(t);
        float f = t - pass;
        Apply(f, Ease(m_Ease, f), m_Loop == LoopType.pingPong && pass % 2 == 1);
        if (pass > m_Passes)
        {
            m_Passes = pass;
            Callback("oncomplete", m_Args["oncompleteparams"]);
        }
    }

    // p is the time fraction of this pass, e its eased fraction; a pingPong pass back runs to -> from.
    void Apply(float p, float e, bool back)
    {
        Vector3 a = back ? m_To : m_From, b = back ? m_From : m_To;
        Vector3 v = a + (b - a) * e;
        switch (m_Kind)
        {
            case Kind.Value:
                Callback("onupdate", v.x);
                return;
            case Kind.Move:
                if (m_Local) transform.localPosition = v; else transform.position = v;
                break;
            case Kind.Scale: transform.localScale = v; break;
            case Kind.Rotate:
                if (m_Local) transform.localRotation = Quaternion.Euler(v); else transform.rotation = Quaternion.Euler(v);
                break;
            case Kind.ShakeScale:
                // Random offsets within the amount, shrinking linearly to none at the end.
                var shake = new Vector3(m_To.x * Shake(), m_To.y * Shake(), m_To.z * Shake());
                transform.localScale = m_From + shake * (1f - p);
                break;
        }
        Callback("onupdate", null);
    }

    void Finish(bool completed)
    {
        if (m_Done) return;
        m_Done = true;
        Destroy(this);
        if (completed) Callback("oncomplete", m_Args["oncompleteparams"]);
    }

    void Callback(string key, object value)
    {
        if (!(m_Args[key] is string method)) return;
        var receiver = m_Args[key + "target"] as GameObject ?? gameObject;
        if (receiver) receiver.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    static float Shake() => UnityEngine.Random.Range(-1f, 1f);

    static float DeltaAngle(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    static float Ease(EaseType type, float t)
    {
        const float back = 1.70158f;
        switch (type)
        {
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case EaseType.easeOutCirc: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
            case EaseType.easeInBack: return t * t * ((back + 1f) * t - back);
            case EaseType.easeOutBack: { float u = t - 1f; return u * u * ((back + 1f) * u + back) + 1f; }
            case EaseType.easeOutElastic:
            {
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                const float period = 0.3f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4f) * (2 * Math.PI) / period)) + 1f;
            }
            default: return t;
        }
    }
}
