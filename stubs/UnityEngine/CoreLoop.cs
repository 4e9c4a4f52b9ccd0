// Stand-in for the game engine's player loop: lifecycle callbacks, frames, Time, coroutines, Invoke and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class StandInLoop
    {
        /// <summary>Raised once a frame after LateUpdate (the tweening plug-in updates here).</summary>
        public static event Action Tick;
        /// <summary>When true, Run paces frames to the wall clock.</summary>
        public static bool RealTime;
        public static float FrameTime = 1f / 60f;
        internal static int suspended;
        // The awoken behaviours in execution order, then registration order: the frame runs over these only,
        // so a scene holding many never-activated objects (pooled clones) costs nothing per frame.
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static long registered;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;
        internal static Action pendingScene;
        public static bool QuitRequested;

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (!orders.TryGetValue(type, out int order)) orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        internal static void Register(MonoBehaviour mb)
        {
            mb.seq = ++registered;
            if (suspended == 0 && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        internal static void CallMethod(object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            if (name == "OnEnable") mb.enableCalled = true;
            if (name == "OnDisable") { if (!mb.enableCalled) return; mb.enableCalled = false; }
            CallMethod(mb, name);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Live(mb); Call(mb, "Awake"); }
            if (mb.isActiveAndEnabled && !mb.enableCalled) Call(mb, "OnEnable");
        }

        static void Live(MonoBehaviour mb)
        {
            int order = Order(mb), lo = 0, hi = live.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2, o = Order(live[mid]);
                if (o < order || o == order && live[mid].seq < mb.seq) lo = mid + 1; else hi = mid;
            }
            live.Insert(lo, mb);
        }

        internal static List<(MonoBehaviour mb, bool was)> Snapshot(GameObject go)
        {
            var list = new List<(MonoBehaviour, bool)>();
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) list.Add((mb, mb.isActiveAndEnabled));
            return list;
        }

        internal static void ApplyActivation(List<(MonoBehaviour mb, bool was)> before)
        {
            if (suspended > 0) return;
            foreach (var (mb, was) in before)
            {
                if (mb.destroyed) continue;
                bool now = mb.gameObject.activeInHierarchy;
                if (now && !mb.awoken) Wake(mb);
                else if (now && mb.enabled && !was) Call(mb, "OnEnable");
                else if (!mb.isActiveAndEnabled && was)
                {
                    Call(mb, "OnDisable");
                    if (!now) StopCoroutines(mb, c => true);
                }
            }
        }

        /// <summary>Runs Awake and OnEnable on every component of a tree built while callbacks were held back.</summary>
        public static void Activate(GameObject root)
        {
            if (suspended > 0) return;
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true).OrderBy(Order))
                if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        /// <summary>Builds a scene: the objects made in build get Awake/OnEnable only once all of them exist.</summary>
        public static void LoadScene(Action build)
        {
            suspended++;
            var existing = new HashSet<GameObject>(GameObject.all);
            try { build(); }
            finally { suspended--; }
            foreach (var mb in GameObject.all.Where(g => !existing.Contains(g)).SelectMany(g => g.GetComponents<MonoBehaviour>()).OrderBy(Order).ToList())
                if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Guard(MonoBehaviour mb, string name)
        {
            if (mb.destroyed || !mb.isActiveAndEnabled) return;
            CallMethod(mb, name);
        }

        /// <summary>Calls act on each behaviour registered now, over a pooled copy (a scene of many pooled objects allocates no large array each frame).</summary>
        static void Each(Action<MonoBehaviour> act)
        {
            int n = live.Count;
            var copy = System.Buffers.ArrayPool<MonoBehaviour>.Shared.Rent(n);
            live.CopyTo(copy);
            try { for (int i = 0; i < n; i++) act(copy[i]); }
            finally { Array.Clear(copy, 0, n); System.Buffers.ArrayPool<MonoBehaviour>.Shared.Return(copy); }
        }

        static void RunStarts()
        {
            bool again = true;
            while (again)
            {
                again = false;
                Each(mb =>
                {
                    if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                    {
                        mb.started = true; again = true;
                        CallMethod(mb, "Start");
                    }
                });
            }
        }

        /// <summary>Runs one frame of dt unscaled seconds.</summary>
        public static void Step(float dt = -1)
        {
            if (dt < 0) dt = FrameTime;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;
            Input.NextFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                Each(mb => { if (mb.started) Guard(mb, "FixedUpdate"); });
                Time.inFixed = false;
                Resume(y => y is WaitForFixedUpdate);
            }
            Each(mb => { if (mb.started) Guard(mb, "Update"); });
            RunInvokes();
            Resume(y => !(y is WaitForEndOfFrame) && !(y is WaitForFixedUpdate));
            RunStarts();
            Animator.Animate();
            Each(mb => { if (mb.started) Guard(mb, "LateUpdate"); });
            try { Tick?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Resume(y => y is WaitForEndOfFrame);
            FlushDestroyed();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; s(); }
        }

        /// <summary>Runs frames for the given seconds of unscaled time (or until Application.Quit when seconds &lt;= 0).</summary>
        public static void Run(float seconds)
        {
            var clock = Stopwatch.StartNew();
            float elapsed = 0;
            while (!QuitRequested && (seconds <= 0 || elapsed < seconds))
            {
                Step();
                elapsed += FrameTime;
                if (RealTime)
                {
                    var wait = elapsed - (float)clock.Elapsed.TotalSeconds;
                    if (wait > 0) System.Threading.Thread.Sleep((int)(wait * 1000));
                }
            }
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour, as the engine does when the player closes.</summary>
        public static void Quit()
        {
            foreach (var mb in live.ToArray()) if (!mb.destroyed) CallMethod(mb, "OnApplicationQuit");
        }

        /// <summary>Runs the static methods marked [RuntimeInitializeOnLoadMethod] of the given load types.</summary>
        public static void RunInitializers(params RuntimeInitializeLoadType[] types)
        {
            foreach (var t in typeof(StandInLoop).Assembly.GetTypes())
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && types.Contains(a.loadType))
                        try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.frame = Time.frameCount;
                c.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case null: return c.frame < Time.frameCount;
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Resume(Func<object, bool> phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed) { c.done = true; coroutines.Remove(c); continue; }
                if (phase(c.wait) && Ready(c)) Advance(c);
                if (c.done) coroutines.Remove(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == (object)owner && which(c)) { c.done = true; coroutines.Remove(c); }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            if (FindMethod(owner.GetType(), method) == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called."); return; }
            invokes.Add((owner, method, Time.time + time, rate));
        }
        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv)) continue;
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (Time.time < inv.at) continue;
                invokes.Remove(inv);
                if (inv.rate >= 0) invokes.Add((inv.owner, inv.method, inv.at + Mathf.Max(inv.rate, 0.0001f), inv.rate));
                if (inv.owner.gameObject.activeInHierarchy || inv.rate < 0) CallMethod(inv.owner, inv.method);
            }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            // A second Destroy of the same object keeps the earlier time (Destroy(go, 5) then Destroy(go) destroys it now).
            var i = doomed.FindIndex(d => ReferenceEquals(d.obj, obj));
            if (i < 0) doomed.Add((obj, Time.time + t));
            else if (Time.time + t < doomed[i].at) doomed[i] = (obj, Time.time + t);
        }

        static void FlushDestroyed()
        {
            foreach (var d in doomed.ToArray())
                if (Time.time >= d.at) { doomed.Remove(d); if (!d.obj.destroyed) DestroyNow(d.obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                    if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                    if (mb.awoken) CallMethod(mb, "OnDestroy");
                go.transform.Detach();
                Kill(go);
                live.RemoveAll(mb => mb.destroyed); // once per destroyed tree, not once per object
                GameObject.all.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    if (mb.awoken) CallMethod(mb, "OnDestroy");
                    live.Remove(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                CallMethod(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (Transform child in go.transform) Kill(child.gameObject);
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvokes(mb, null); }
            }
            go.destroyed = true;
        }

        /// <summary>Destroys every object, kept ones too, drops pending work and sets the clocks back: a fresh start.</summary>
        public static void Clear()
        {
            foreach (var go in GameObject.all.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            coroutines.Clear(); invokes.Clear(); doomed.Clear(); pendingScene = null; QuitRequested = false;
            Time.timeScale = 1; fixedAccumulator = 0;
            Time.time = Time.unscaledTime = Time.fixedTime = Time.deltaTime = Time.unscaledDeltaTime = 0; Time.frameCount = 0;
        }

        /// <summary>Destroys every object that DontDestroyOnLoad did not keep (a scene unload).</summary>
        internal static void UnloadScene()
        {
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        static float frameDelta;
        public static float deltaTime { get => inFixed ? fixedDeltaTime : frameDelta; internal set => frameDelta = value; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static double timeAsDouble => time;
        internal static bool inFixed;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator first;
        internal object wait;
        internal int frame;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; first = routine; stack.Push(routine); }
        internal bool Started(IEnumerator routine) => ReferenceEquals(first, routine);
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Finish() { isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => true;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "SampleScene", buildIndex = 0 };
        /// <summary>The host's builder of a scene by name (the engine would load it from the build).</summary>
        public static Action<string> SceneBuilder;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex == active.buildIndex ? active.name : "Scene" + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            StandInLoop.pendingScene = () =>
            {
                StandInLoop.UnloadScene();
                active = new Scene { name = sceneName, buildIndex = sceneName == active.name ? active.buildIndex : active.buildIndex + 1 };
                if (SceneBuilder != null) StandInLoop.LoadScene(() => SceneBuilder(sceneName));
                op.Finish();
            };
            return op;
        }
    }
}
