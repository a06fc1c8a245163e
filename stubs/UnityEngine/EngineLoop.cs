// Stand-in for Unity's player loop and clock: frames, Start/Update phases, Invoke by name, coroutines, end-of-frame Destroy, plugin answers on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, rt;
        public static float deltaTime { get; internal set; }
        public static float time => (float)t;
        /// <summary>
        /// timeSinceLevelLoad is the same clock as time in this stub and resets only in
        /// EngineLoop.Reset; Unity resets it when a scene loads.
        /// </summary>
        public static float timeSinceLevelLoad => (float)t;
        /// <summary>
        /// realtimeSinceStartup advances by the same simulated step as time, in Step, and not by
        /// wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)rt;
    }

    public class WaitForSeconds { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public class WaitForEndOfFrame { }
    public class AsyncOperation { public bool isDone { get; internal set; } }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal string method;
        internal bool done, eof;
        internal int eofFrame;
        internal Func<bool> ready;
        internal Coroutine waitingOn;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal void Resume()
        {
            eof = false;
            ready = null;
            waitingOn = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    done = true;
                    foreach (var w in EngineLoop.coroutines.ToArray()) if (!w.done && w.waitingOn == this) w.Resume();
                    return;
                }
                if (top.Current is IEnumerator sub) { stack.Push(sub); continue; }
                Wait(top.Current);
                return;
            }
        }

        void Wait(object y)
        {
            int f = EngineLoop.Frame;
            switch (y)
            {
                case WaitForEndOfFrame _: eof = true; eofFrame = EngineLoop.inEof ? f + 1 : f; break;
                case WaitForSeconds w: { double at = Time.t + w.seconds; ready = () => EngineLoop.Frame > f && Time.t >= at; break; }
                case WaitForSecondsRealtime w: { double at = Time.rt + w.seconds; ready = () => EngineLoop.Frame > f && Time.rt >= at; break; }
                case Coroutine c when !c.done: waitingOn = c; ready = () => c.done; break;
                case WWW w: ready = () => EngineLoop.Frame > f && w.isDone; break;
                case AsyncOperation a: ready = () => EngineLoop.Frame > f && a.isDone; break;
                default: ready = () => EngineLoop.Frame > f; break;
            }
        }
    }

    public static class EngineLoop
    {
        internal sealed class Invocation { internal MonoBehaviour target; internal string name; internal double due; internal float repeat; internal bool cancelled; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> starts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<Action> posted = new List<Action>();
        internal static bool inEof;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static int Frame { get; private set; }

        public static void Step(float deltaTime = 1 / 30f)
        {
            WWW.Pace(deltaTime);
            Frame++;
            Time.deltaTime = deltaTime;
            Time.t += deltaTime;
            Time.rt += deltaTime;
            Input.NewFrame();
            var answers = posted.ToArray();
            posted.Clear();
            foreach (var a in answers) try { a(); } catch (Exception e) { Debug.LogException(e); }
            RunStarts();
            // FixedUpdate runs exactly once per Step, whatever deltaTime is; Unity runs it zero or
            // more times per frame to keep pace with its fixed timestep.
            Each("FixedUpdate");
            RunStarts();
            Each("Update");
            foreach (var i in invokes.ToArray())
            {
                if (i.cancelled || Time.t < i.due) continue;
                if (i.target.destroyed) { i.cancelled = true; continue; }
                if (i.repeat > 0) i.due += i.repeat; else i.cancelled = true;
                Invoke(i.target, Method(i.target.GetType(), i.name, 0), new object[0]);
            }
            invokes.RemoveAll(i => i.cancelled);
            RunCoroutines(false);
            Each("LateUpdate");
            inEof = true;
            RunCoroutines(true);
            inEof = false;
            // Destroyed objects are removed only here, after the end-of-frame coroutines, so those
            // coroutines can still see objects destroyed this frame; Unity destroys them before
            // rendering, which comes before end-of-frame coroutines resume.
            if (doomed.Count == 0) return;
            while (doomed.Count > 0)
            {
                var l = doomed.ToArray();
                doomed.Clear();
                foreach (var o in l) Object.DestroyNow(o);
            }
            GameObject.all.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        public static void Run(float seconds, float deltaTime = 1 / 30f)
        {
            for (int n = (int)Math.Ceiling(seconds / deltaTime - 1e-4); n > 0; n--) Step(deltaTime);
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds, float deltaTime = 1 / 30f)
        {
            for (double t = 0; ; t += deltaTime)
            {
                if (done()) return true;
                if (t >= maxSeconds) return false;
                Step(deltaTime);
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }

        public static void SendApplicationQuit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        // Destroys every object and clears the stand-in's state (clocks, input, device settings, prefs in memory, network,
        // registered resources, layer names, records). Kept: PlayerPrefs.FilePath, Resources.Root, Debug.Quiet.
        public static void Reset()
        {
            foreach (var g in GameObject.all.ToArray()) if (g.transform._parent == null) Object.DestroyNow(g);
            GameObject.all.Clear();
            behaviours.Clear();
            starts.Clear();
            coroutines.Clear();
            invokes.Clear();
            doomed.Clear();
            posted.Clear();
            Frame = 0;
            Time.t = Time.rt = 0;
            Time.deltaTime = 0;
            Input.Clear();
            Screen.Clear();
            Application.Clear();
            SystemInfo.Clear();
            TouchScreenKeyboard.visible = false;
            PlayerPrefs.Reload();
            Random.InitState(Environment.TickCount);
            Resources.Clear();
            LayerMask.Clear();
            AudioSource.Played.Clear();
            RenderTexture.active = null;
            Analytics.Analytics.UserGender = null;
            AndroidJavaObject.Calls.Clear();
            AndroidJavaObject.Answers.Clear();
            Network.Clear();
        }

        // A native plugin's answer (UnitySendMessage): delivered on the main thread at the start of the next frame.
        internal static void Post(Action answer) => posted.Add(answer);

        static void RunStarts()
        {
            while (starts.Count > 0)
            {
                var l = starts.ToArray();
                starts.Clear();
                foreach (var mb in l)
                {
                    mb.startQueued = false;
                    if (!mb.live || mb.started) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                }
            }
        }

        static void Each(string name)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.live && mb.started) Call(mb, name);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && (endOfFrame ? c.eof && c.eofFrame <= Frame : !c.eof && c.ready != null && c.ready())) c.Resume();
            coroutines.RemoveAll(c => c.done);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, method = method };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Resume();
            return c;
        }

        internal static void AddInvoke(MonoBehaviour target, string name, float time, float repeat)
        {
            if (Method(target.GetType(), name, 0) == null)
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
            else invokes.Add(new Invocation { target = target, name = name, due = Time.t + time, repeat = repeat });
        }

        internal static void Broadcast(string message, object value)
        {
            foreach (var g in GameObject.all.ToArray())
                if (g.activeInHierarchy)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb) Message(mb, message, value);
        }

        // The most derived instance method of that name and arity, of any visibility, cached per type.
        internal static MethodInfo Method(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == argc) { m = x; break; }
            return methods[(type, name, argc)] = m;
        }

        internal static object Call(object target, string name, params object[] args)
        {
            var m = Method(target.GetType(), name, args.Length);
            return m == null ? null : Invoke(target, m, args);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal static bool Message(MonoBehaviour mb, string name, object value)
        {
            var t = mb.GetType();
            var m = value == null ? Method(t, name, 0) ?? Method(t, name, 1) : Method(t, name, 1) ?? Method(t, name, 0);
            if (m == null) return false;
            Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
            return true;
        }
    }
}
