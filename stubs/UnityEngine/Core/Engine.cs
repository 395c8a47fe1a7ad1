// Stand-in for Unity's player loop: the driver the host and tests call (scenes, frames, input), message dispatch, coroutines, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void ResetPhysics(); static partial void ResetRendering(); static partial void ResetAudio();
        static partial void ResetUI(); static partial void AdvanceAudio(); static partial void AdvanceAnimation();
        static partial void RepaintUI(); static partial void BeginGUIPass(); static partial void EndGUIPass();
        internal static void ResetAreas() { ResetPhysics(); ResetRendering(); ResetAudio(); ResetUI(); }
        internal static void AfterLateUpdate() { AdvanceAudio(); AdvanceAnimation(); }
        internal static void Repaint() { RepaintUI(); }
        internal static void BeginGUI() { BeginGUIPass(); }
        internal static void EndGUI() { EndGUIPass(); }
    }

    // Messages a type answers, found by name (private or public, inherited), and its [DefaultExecutionOrder].
    internal sealed class Msgs
    {
        static readonly Dictionary<Type, Msgs> cache = new();
        internal MethodInfo awake, enable, start, fixd, update, late, gui, disable, destroy, quit;
        internal int order;
        internal bool frame;

        internal static Msgs For(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            m = new Msgs
            {
                awake = Find(t, "Awake"), enable = Find(t, "OnEnable"), start = Find(t, "Start"), fixd = Find(t, "FixedUpdate", true),
                update = Find(t, "Update", true), late = Find(t, "LateUpdate", true), gui = Find(t, "OnGUI", true),
                disable = Find(t, "OnDisable"), destroy = Find(t, "OnDestroy"), quit = Find(t, "OnApplicationQuit"),
                order = ((DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true))?.order ?? 0,
            };
            m.frame = m.start != null || m.fixd != null || m.update != null || m.late != null || m.gui != null;
            return cache[t] = m;
        }

        static MethodInfo Find(Type type, string name, bool voidOnly = false)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return voidOnly && m.ReturnType != typeof(void) ? null : m;
            }
            return null;
        }
    }

    public static class Engine
    {
        static readonly List<GameObject> objects = new();
        static readonly List<Component> all = new(), frameList = new(), starts = new();
        static readonly List<Object> doomed = new();
        static readonly List<Coroutine> routines = new();
        static readonly HashSet<string> keysNext = new(StringComparer.OrdinalIgnoreCase);
        static Component[] frameArr = Array.Empty<Component>();
        static bool objectsDirty, allDirty, frameDirty, quitPending, quitDone;
        static Vector2 mouseNext;
        static List<(MethodInfo m, RuntimeInitializeLoadType t)> inits;
        internal static bool inFrame;
        internal static int suspend;

        public static bool QuitRequested { get; private set; }
        public static event Action<string> UrlOpened;

        public static void Reset(string persistentDataPath)
        {
            inFrame = false; suspend = 0;
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
            {
                foreach (var g in objects.ToArray()) if (!g.m_Destroyed && g.m_T.m_Parent is null) Kill(g);
                FlushDestroys();
                objects.RemoveAll(g => g.m_Destroyed);
            }
            objects.Clear(); all.Clear(); frameList.Clear(); starts.Clear(); doomed.Clear(); routines.Clear();
            frameArr = Array.Empty<Component>(); objectsDirty = allDirty = frameDirty = false;
            SceneManager.ResetState();
            Time.ResetState();
            keysNext.Clear(); mouseNext = default; Keyboard.current = new Keyboard(); Mouse.current = new Mouse();
            Cursor.ResetState();
            Application.persistentDataPath = persistentDataPath ?? Application.DefaultPath();
            PlayerPrefs.Load();
            Resources.Clear();
            QuitRequested = quitPending = quitDone = false;
            UrlOpened = null;
            Random.Reset();
            EngineHooks.ResetAreas();
        }

        public static void RegisterScene(string name, Action build) => SceneManager.scenes.Add((name, build));

        public static void Boot()
        {
            RunInit(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInit(RuntimeInitializeLoadType.BeforeSceneLoad);
            if (SceneManager.scenes.Count > 0) SceneManager.LoadNow(0, false);
            RunInit(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Frame()
        {
            inFrame = true;
            try
            {
                Time.Advance();
                Keyboard.current.Tick(keysNext);
                Mouse.current.m_Delta.m_Value = mouseNext; mouseNext = default;
                RunStarts();
                // At most 20 fixed steps run per frame here, and any fixed time left over is
                // carried to later frames. Unity limits catch-up through Time.maximumDeltaTime
                // rather than a step count.
                for (int n = 0; n < 20 && Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-7; n++)
                {
                    Time.fixedTimeD += Time.fixedDeltaTime; Time.inFixed = true;
                    try { foreach (var c in Frames()) if (c.m_Fixed != null && c.m_Live && c.m_Started) Run(c.m_Fixed); }
                    finally { Time.inFixed = false; }
                }
                foreach (var c in Frames()) if (c.m_Update != null && c.m_Live && c.m_Started) Run(c.m_Update);
                RunRoutines(false);
                foreach (var c in Frames()) if (c.m_Late != null && c.m_Live && c.m_Started) Run(c.m_Late);
                Run(EngineHooks.AfterLateUpdate); Run(EngineHooks.Repaint); Run(EngineHooks.BeginGUI);
                // OnGUI runs once per frame here. Unity calls it at least twice per frame, for
                // layout and for repaint, and once more for each input event.
                foreach (var c in Frames()) if (c.m_GUI != null && c.m_Live && c.m_Started) Run(c.m_GUI);
                Run(EngineHooks.EndGUI);
                RunRoutines(true);
                FlushDestroys();
                SceneManager.EndOfFrame();
                if (quitPending) DoQuit();
            }
            finally { inFrame = false; }
        }

        public static void Wait(float seconds)
        {
            int n = (int)Math.Ceiling(seconds * 60.0 - 1e-6);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void SetKeys(params string[] keys)
        {
            keysNext.Clear();
            foreach (var k in keys ?? Array.Empty<string>())
            {
                if (!Keyboard.Known(k)) throw new ArgumentException("Unknown key '" + k + "' (use Input System names such as w, leftShift, escape, f5, space, digit1)");
                keysNext.Add(k);
            }
        }

        public static void MoveMouse(Vector2 delta) => mouseNext += delta;

        public static void Quit()
        {
            QuitRequested = true;
            if (inFrame) quitPending = true; else DoQuit();
        }

        static void DoQuit()
        {
            quitPending = false;
            if (quitDone) return;
            quitDone = true;
            foreach (var c in Live()) if (c.m_Msgs.quit != null && c.m_GO.m_ActiveH) Send(c, c.m_Msgs.quit);
            foreach (var g in objects.ToArray()) if (!g.m_Destroyed && g.m_T.m_Parent is null) Kill(g);
            FlushDestroys();
            PlayerPrefs.Save();
        }

        internal static void OpenUrl(string url) => UrlOpened?.Invoke(url);

        // ---- registry ----
        internal static void Register(GameObject g) => objects.Add(g);

        internal static void Added(Component c)
        {
            all.Add(c);
            var m = c.m_Msgs = Msgs.For(c.GetType());
            if (!m.frame) return;
            if (m.update != null) c.m_Update = (Action)Delegate.CreateDelegate(typeof(Action), c, m.update);
            if (m.late != null) c.m_Late = (Action)Delegate.CreateDelegate(typeof(Action), c, m.late);
            if (m.fixd != null) c.m_Fixed = (Action)Delegate.CreateDelegate(typeof(Action), c, m.fixd);
            if (m.gui != null) c.m_GUI = (Action)Delegate.CreateDelegate(typeof(Action), c, m.gui);
            int i = frameList.Count;
            while (i > 0 && frameList[i - 1].m_Msgs.order > m.order) i--;
            frameList.Insert(i, c);
            frameDirty = true;
            starts.Add(c);
        }

        static Component[] Frames()
        {
            if (frameDirty) { frameList.RemoveAll(c => c.m_Destroyed); frameArr = frameList.ToArray(); frameDirty = false; }
            return frameArr;
        }

        static List<Component> Live() { if (allDirty) { all.RemoveAll(c => c.m_Destroyed); allDirty = false; } return all.ToList(); }

        internal static void Find<T>(List<T> into, bool first)
        {
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
            {
                if (objectsDirty) { objects.RemoveAll(g => g.m_Destroyed); objectsDirty = false; }
                foreach (var g in objects) if (g.m_ActiveH && !g.m_Destroyed && g is T t) { into.Add(t); if (first) return; }
                if (typeof(T) == typeof(GameObject)) return;
            }
            if (allDirty) { all.RemoveAll(c => c.m_Destroyed); allDirty = false; }
            foreach (var c in all) if (c is T t && !c.m_Destroyed && c.m_GO.m_ActiveH) { into.Add(t); if (first) return; }
        }

        // ---- messages ----
        static void Run(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        static object Send(Object o, MethodInfo m)
        {
            try { return m.Invoke(o, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity and enabled flag.
        internal static void Refresh(Component c)
        {
            var go = c.m_GO;
            if (suspend > 0 || c.m_Destroyed || c.m_Dying || go.m_Dying) return;
            if (!c.m_Awoken)
            {
                if (!go.m_ActiveH) return;
                c.m_Awoken = true;
                if (c.m_Msgs.awake != null) { Send(c, c.m_Msgs.awake); if (c.m_Destroyed || c.m_Dying) return; }
            }
            bool want = go.m_ActiveH && (c is not Behaviour b || b.m_Enabled);
            if (want && !c.m_Live) { c.m_Live = true; if (c.m_Msgs.enable != null) Send(c, c.m_Msgs.enable); }
            else if (!want && c.m_Live) { c.m_Live = false; if (c.m_Msgs.disable != null) Send(c, c.m_Msgs.disable); }
            if (!go.m_ActiveH && c is MonoBehaviour mb) StopRoutines(mb);
        }

        internal static void ActivateAll()
        {
            if (suspend > 0) return;
            foreach (var c in Live().OrderBy(c => c.m_Msgs.order).ThenBy(c => c.m_Id)) Refresh(c);
        }

        internal static void ActivateTree(GameObject root)
        {
            if (suspend > 0) return;
            var l = new List<Component>();
            GameObject.Collect(root.m_T, l, true, false);
            foreach (var c in l) Refresh(c);
        }

        internal static void AwakeAsset(Object o)
        {
            var m = Msgs.For(o.GetType());
            if (m.awake != null) Send(o, m.awake);
            if (m.enable != null && !o.m_Destroyed) Send(o, m.enable);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10 && starts.Exists(c => c.m_Live || c.m_Destroyed); pass++)
            {
                var batch = starts.OrderBy(c => c.m_Msgs.order).ThenBy(c => c.m_Id).ToArray();
                starts.Clear();
                bool any = false;
                foreach (var c in batch)
                {
                    if (c.m_Destroyed) continue;
                    if (!c.m_Live) { starts.Add(c); continue; }
                    c.m_Started = any = true;
                    if (c.m_Msgs.start == null) continue;
                    var r = Send(c, c.m_Msgs.start);
                    if (r is IEnumerator e && c is MonoBehaviour mb && mb) StartRoutine(mb, e);
                }
                if (!any) break;
            }
        }

        // ---- destruction ----
        internal static void DestroyObject(Object o, bool now)
        {
            if (o is null || o.m_Destroyed || o.m_Dying) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (now) Kill(o); else if (!doomed.Contains(o)) doomed.Add(o);
        }

        static void FlushDestroys()
        {
            while (doomed.Count > 0)
            {
                var batch = doomed.ToArray(); doomed.Clear();
                foreach (var o in batch) Kill(o);
            }
        }

        static void Kill(Object o)
        {
            if (o.m_Destroyed || o.m_Dying) return;
            if (o is GameObject g) { KillGo(g); return; }
            o.m_Dying = true;
            if (o is Component c)
            {
                if (c.m_Live) { c.m_Live = false; if (c.m_Msgs.disable != null) Send(c, c.m_Msgs.disable); }
                if (c.m_Awoken && c.m_Msgs.destroy != null) Send(c, c.m_Msgs.destroy);
                Dead(c);
                c.m_GO.m_Comps.Remove(c);
                return;
            }
            if (o is ScriptableObject)
            {
                var m = Msgs.For(o.GetType());
                if (m.disable != null) Send(o, m.disable);
                if (m.destroy != null) Send(o, m.destroy);
            }
            o.m_Destroyed = true;
        }

        static void KillGo(GameObject g)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.m_GO); t.m_GO.m_Dying = true; foreach (var k in t.m_Kids) Walk(k); }
            Walk(g.m_T);
            foreach (var x in list)
                foreach (var c in x.m_Comps.ToArray())
                    if (c.m_Live) { c.m_Live = false; if (c.m_Msgs.disable != null) Send(c, c.m_Msgs.disable); }
            foreach (var x in list)
                foreach (var c in x.m_Comps.ToArray())
                    if (c.m_Awoken && !c.m_Dying && c.m_Msgs.destroy != null) { c.m_Dying = true; Send(c, c.m_Msgs.destroy); }
            foreach (var x in list)
            {
                foreach (var c in x.m_Comps) Dead(c);
                x.m_Destroyed = true; x.m_ActiveH = false;
            }
            g.m_T.m_Parent?.m_Kids.Remove(g.m_T);
            objectsDirty = true;
        }

        static void Dead(Component c)
        {
            c.m_Dying = c.m_Destroyed = true; c.m_Live = false;
            if (c is MonoBehaviour mb) StopRoutines(mb);
            allDirty = true;
            if (c.m_Msgs.frame) frameDirty = true;
        }

        internal static void UnloadScene()
        {
            foreach (var g in objects.ToArray()) if (!g.m_Destroyed && !g.m_Dying && g.m_T.m_Parent is null && !g.m_Ddol) Kill(g);
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!owner.m_GO.m_ActiveH || owner.m_Dying)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            routines.Add(co);
            owner.m_Routines++;
            Step(co);
            return co;
        }


        internal static void StopRoutines(MonoBehaviour mb)
        {
            if (mb.m_Routines == 0) return;
            foreach (var co in routines) if (co.m_Owner == (object)mb) co.m_Done = true;
            mb.m_Routines = 0;
        }

        static void Step(Coroutine co)
        {
            co.m_Frame = Time.frameCount; co.m_Mode = 0; co.m_Wait = null;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); if (co.m_Stack.Count == 0) { Finish(co); return; } continue; }
                switch (top.Current)
                {
                    case IEnumerator inner: co.m_Stack.Push(inner); continue;
                    case WaitForSeconds w: co.m_Mode = 1; co.m_Until = Time.timeD + w.m_Seconds; return;
                    case WaitForEndOfFrame: co.m_Mode = 2; return;
                    case AsyncOperation op: co.m_Mode = 3; co.m_Wait = op; return;
                    case Coroutine other: co.m_Mode = 4; co.m_Wait = other; return;
                    default: return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            if (co.m_Owner.m_Routines > 0) co.m_Owner.m_Routines--;
        }

        static void RunRoutines(bool endOfFrame)
        {
            if (routines.Count == 0) return;
            int now = Time.frameCount;
            foreach (var co in routines.ToArray())
            {
                if (co.m_Done) continue;
                bool ready = endOfFrame ? co.m_Mode == 2 : co.m_Frame != now && co.m_Mode switch
                {
                    0 => true,
                    1 => Time.timeD + 1e-7 >= co.m_Until,
                    3 => ((AsyncOperation)co.m_Wait).isDone,
                    4 => ((Coroutine)co.m_Wait).m_Done,
                    _ => false,
                };
                if (ready) Step(co);
            }
            routines.RemoveAll(co => co.m_Done);
        }

        // ---- start-up ----
        static void RunInit(RuntimeInitializeLoadType type)
        {
            inits ??= FindInits();
            foreach (var (m, t) in inits)
                if (t == type)
                {
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> FindInits()
        {
            var found = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            var seen = new HashSet<string>();
            var todo = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (Assembly.GetEntryAssembly() is Assembly entry) todo.Push(entry);
            foreach (var s in SceneManager.scenes) todo.Push(s.build.Method.Module.Assembly);
            string self = typeof(Object).Assembly.GetName().Name;
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                var an = a.GetName();
                if (!seen.Add(an.FullName) || Skip(an.Name)) continue;
                var refs = a.GetReferencedAssemblies();
                foreach (var r in refs) if (!Skip(r.Name) && !seen.Contains(r.FullName)) { try { todo.Push(Assembly.Load(r)); } catch { } }
                if (!refs.Any(r => r.Name == self)) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } attr && m.GetParameters().Length == 0)
                            found.Add((m, attr.loadType));
            }
            return found;
        }

        static bool Skip(string n) => n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n == "netstandard" || n == "mscorlib" || n == "UnityEngine";
    }
}
