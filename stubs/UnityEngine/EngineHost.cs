// Headless stand-in for the Unity engine (see README): EngineHost, the frame loop, scenes, object registry and queued input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        // ---- settings -------------------------------------------------------------------------

        public static float FrameTime = 1f / 30f;
        public static Action<string> Output = Console.WriteLine;
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
        public static int ScreenWidth = 960;
        public static int ScreenHeight = 640;
        public static bool QuitRequested;
        public static string PendingText;

        public static int FrameCount { get; private set; }
        public static string CurrentScene { get; private set; }
        public static event Action<string> LevelLoaded;
        // Raised at the end of each frame, before destroyed objects go and pending levels load.
        public static event Action FrameEnding;

        // ---- state ----------------------------------------------------------------------------

        enum Phase { Idle, Start, Fixed, Update, LateUpdate, GUI, EndOfFrame }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static int s_NextOrder;
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<(Object obj, float due)> s_DelayedDestroy = new List<(Object, float)>();
        static readonly List<Component> s_PendingAwake = new List<Component>();
        static int s_DeferAwake;
        static bool s_InFrame;
        static Phase s_Phase = Phase.Idle;
        static int s_FixedStep;
        static readonly List<(string name, bool additive)> s_PendingLoads = new List<(string, bool)>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly List<string> s_SceneOrder = new List<string>();

        sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float due;
        }

        enum InputKind { Down, Drag, Up }

        struct InputEvent
        {
            public InputKind kind;
            public float x, y;      // top-left origin
        }

        // index 0 = the next frame's events
        static readonly List<List<InputEvent>> s_InputFrames = new List<List<InputEvent>>();
        static List<InputEvent> s_FrameInput = new List<InputEvent>();
        static Vector2 s_LastGuiMouse;

        // ---- scenes ---------------------------------------------------------------------------

        public static void RegisterScene(string name, Action build)
        {
            if (!s_Scenes.ContainsKey(name)) s_SceneOrder.Add(name);
            s_Scenes[name] = build;
        }

        // An object that is not in the scene (a prefab or asset): it gets no messages until instantiated.
        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        public static bool HasScene(string name) => name != null && s_Scenes.ContainsKey(name);

        internal static int SceneIndex(string name) => name == null ? -1 : s_SceneOrder.IndexOf(name);
        internal static bool IsLoadPending => s_PendingLoads.Count > 0;

        public static void LoadScene(string name, bool additive = false)
        {
            if (!HasScene(name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (s_InFrame) { s_PendingLoads.Add((name, additive)); return; }
            DoLoad(name, additive);
        }

        static void DoLoad(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in s_Objects.ToArray())
                {
                    if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.m_DontDestroyOnLoad) continue;
                    DestroyGameObjectNow(go);
                }
                CurrentScene = name;
                Time.s_LevelLoadTime = Time.s_Time;
            }
            Build(s_Scenes[name]);
            LevelLoaded?.Invoke(name);
        }

        // Objects made inside `a` get Awake/OnEnable after it returns, so builders can set fields first.
        public static void Build(Action a)
        {
            BeginDeferAwake();
            try { a(); }
            finally { EndDeferAwake(); }
        }

        internal static void BeginDeferAwake() => s_DeferAwake++;

        internal static void EndDeferAwake()
        {
            s_DeferAwake--;
            if (s_DeferAwake > 0) return;
            while (s_PendingAwake.Count > 0)
            {
                Component[] batch = s_PendingAwake.ToArray();
                s_PendingAwake.Clear();
                foreach (Component c in batch) AwakeComponent(c);
            }
        }

        // ---- registry -------------------------------------------------------------------------

        internal static void RegisterObject(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        public static IEnumerable<GameObject> AllObjects => new List<GameObject>(LiveObjects());

        public static IReadOnlyList<GUIDraw> LastRepaint => GUI.lastRepaint;

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void ComponentAdded(Component comp)
        {
            GameObject go = comp.m_GameObject;
            if (go.m_IsAsset) return;
            if (comp is MonoBehaviour mb)
            {
                mb.m_Order = ++s_NextOrder;
                s_Behaviours.Add(mb);
            }
            if (s_DeferAwake > 0) s_PendingAwake.Add(comp);
            else AwakeComponent(comp);
        }

        static void AwakeComponent(Component comp)
        {
            if (comp.m_Awoken || comp.m_Destroyed) return;
            GameObject go = comp.m_GameObject;
            if (go == null || go.m_IsAsset || !go.activeInHierarchy) return;   // awoken when the object is activated
            comp.m_Awoken = true;
            if (!(comp is MonoBehaviour mb)) return;
            Messages.Call(mb, "Awake");
            if (mb.m_Enabled && !mb.m_Destroyed && go.activeInHierarchy) Messages.Call(mb, "OnEnable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed) return;
            if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            Messages.Call(mb, mb.m_Enabled ? "OnEnable" : "OnDisable");
        }

        // Recomputes activeInHierarchy below `go`, then sends Awake/OnEnable/OnDisable for what changed.
        internal static void UpdateActiveState(GameObject go)
        {
            if (go.m_IsAsset || go.m_Destroyed) return;
            var changed = new List<(GameObject go, bool active)>();
            Recompute(go, changed);
            foreach (var (g, active) in changed)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (active)
                    {
                        if (g.m_ActiveInHierarchy != active) break;
                        if (!c.m_Awoken)
                        {
                            if (s_DeferAwake > 0) s_PendingAwake.Add(c);
                            else AwakeComponent(c);
                        }
                        else if (c is MonoBehaviour mb && mb.m_Enabled) Messages.Call(mb, "OnEnable");
                    }
                    else
                    {
                        if (c is MonoBehaviour mb)
                        {
                            if (mb.m_Awoken && mb.m_Enabled) Messages.Call(mb, "OnDisable");
                            StopCoroutines(mb);
                        }
                    }
                }
            }
        }

        static void Recompute(GameObject go, List<(GameObject, bool)> changed)
        {
            bool now = go.ComputeActiveInHierarchy();
            if (now != go.m_ActiveInHierarchy)
            {
                go.m_ActiveInHierarchy = now;
                changed.Add((go, now));
            }
            foreach (Transform child in go.m_Transform.m_Children) Recompute(child.m_GameObject, changed);
        }

        // ---- destruction ----------------------------------------------------------------------

        internal static void QueueDestroy(Object obj)
        {
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void QueueDelayedDestroy(Object obj, float t) => s_DelayedDestroy.Add((obj, Time.s_Time + t));

        static void ProcessDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            if (o is GameObject go) DestroyGameObjectNow(go);
            else if (o is Component c) DestroyComponentNow(c, true);
            else o.m_Destroyed = true;
        }

        static void DestroyGameObjectNow(GameObject root)
        {
            if (root.m_Destroyed) return;
            var tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree)
            {
                if (!go.m_ActiveInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && mb.m_Enabled && !mb.m_Destroyed) Messages.Call(mb, "OnDisable");
            }
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Messages.Call(mb, "OnDestroy");
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components.ToArray()) DestroyComponentNow(c, false);
                go.m_Destroyed = true;
                go.m_ActiveInHierarchy = false;
                s_Objects.Remove(go);
            }
            Transform t = root.m_Transform;
            t.m_Parent?.m_Children.Remove(t);
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) CollectTree(child.m_GameObject, list);
        }

        static void DestroyComponentNow(Component c, bool callbacks)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (callbacks && mb.m_Awoken)
                {
                    if (mb.m_Enabled && mb.m_GameObject.activeInHierarchy) Messages.Call(mb, "OnDisable");
                    Messages.Call(mb, "OnDestroy");
                }
                StopCoroutines(mb);
                s_Invokes.RemoveAll(e => ReferenceEquals(e.target, mb));
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            if (!(c is Transform)) c.m_GameObject?.m_Components.Remove(c);
        }

        // ---- coroutines -----------------------------------------------------------------------

        static int NextFrame => s_InFrame ? FrameCount + 1 : FrameCount;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
                if (ReferenceEquals(co.m_Owner, owner)) co.m_Done = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                co.m_WaitObject = null;
                switch (y)
                {
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.Wait.Seconds;
                        co.m_Until = Time.s_Time + w.m_Seconds;
                        co.m_MinFrame = NextFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = Coroutine.Wait.Fixed;
                        co.m_MinFrame = s_FixedStep;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Coroutine.Wait.EndOfFrame;
                        co.m_MinFrame = s_InFrame && s_Phase >= Phase.EndOfFrame ? FrameCount + 1 : FrameCount;
                        return;
                    case Coroutine other:
                        co.m_Wait = Coroutine.Wait.Routine;
                        co.m_WaitObject = other;
                        co.m_MinFrame = FrameCount;
                        return;
                    case WWW _:
                    case AsyncOperation _:
                        co.m_Wait = Coroutine.Wait.Done;
                        co.m_WaitObject = y;
                        co.m_MinFrame = NextFrame;
                        return;
                    default:
                        co.m_Wait = Coroutine.Wait.NextFrame;
                        co.m_MinFrame = NextFrame;
                        return;
                }
            }
        }

        static bool OwnerAlive(Coroutine co)
        {
            MonoBehaviour o = co.m_Owner;
            return !o.m_Destroyed && o.m_GameObject != null && o.m_GameObject.activeInHierarchy;
        }

        static void RunCoroutines(Coroutine.Wait kind)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!OwnerAlive(co)) { co.m_Done = true; continue; }
                bool ready;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.NextFrame:
                        ready = kind == Coroutine.Wait.NextFrame && FrameCount >= co.m_MinFrame;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = kind == Coroutine.Wait.NextFrame && FrameCount >= co.m_MinFrame && Time.s_Time >= co.m_Until;
                        break;
                    case Coroutine.Wait.Done:
                        ready = kind == Coroutine.Wait.NextFrame && FrameCount >= co.m_MinFrame &&
                                (co.m_WaitObject is WWW www ? www.isDone : ((AsyncOperation)co.m_WaitObject).isDone);
                        break;
                    case Coroutine.Wait.Routine:
                        ready = kind == Coroutine.Wait.NextFrame && ((Coroutine)co.m_WaitObject).m_Done;
                        break;
                    case Coroutine.Wait.Fixed:
                        ready = kind == Coroutine.Wait.Fixed && s_FixedStep > co.m_MinFrame;
                        break;
                    case Coroutine.Wait.EndOfFrame:
                        ready = kind == Coroutine.Wait.EndOfFrame && FrameCount >= co.m_MinFrame;
                        break;
                    default:
                        ready = false;
                        break;
                }
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ---------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour mb, string method, float time)
            => s_Invokes.Add(new InvokeEntry { target = mb, method = method, due = Time.s_Time + time });

        internal static void CancelInvoke(MonoBehaviour mb, string method)
            => s_Invokes.RemoveAll(e => ReferenceEquals(e.target, mb) && (method == null || e.method == method));

        internal static bool IsInvoking(MonoBehaviour mb, string method)
            => s_Invokes.Exists(e => ReferenceEquals(e.target, mb) && (method == null || e.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.due > Time.s_Time || !s_Invokes.Contains(e)) continue;
                s_Invokes.Remove(e);
                if (e.target.m_Destroyed) continue;
                MethodInfo mi = Messages.Find(e.target.GetType(), e.method);
                if (mi == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                    continue;
                }
                Messages.Invoke(e.target, mi, null);
            }
        }

        // ---- input ----------------------------------------------------------------------------

        static List<InputEvent> LastInputFrame()
        {
            if (s_InputFrames.Count == 0) s_InputFrames.Add(new List<InputEvent>());
            return s_InputFrames[s_InputFrames.Count - 1];
        }

        public static void MouseDown(float x, float y) => LastInputFrame().Add(new InputEvent { kind = InputKind.Down, x = x, y = y });
        public static void MouseDrag(float x, float y) => LastInputFrame().Add(new InputEvent { kind = InputKind.Drag, x = x, y = y });
        public static void MouseUp(float x, float y) => LastInputFrame().Add(new InputEvent { kind = InputKind.Up, x = x, y = y });

        // Down in one frame, up in the next.
        public static void Tap(float x, float y)
        {
            MouseDown(x, y);
            s_InputFrames.Add(new List<InputEvent>());
            MouseUp(x, y);
        }

        public static void TypeText(string text) => PendingText = text;

        static void BeginFrameInput()
        {
            if (s_InputFrames.Count > 0)
            {
                s_FrameInput = s_InputFrames[0];
                s_InputFrames.RemoveAt(0);
            }
            else s_FrameInput = new List<InputEvent>();

            Input.s_Down = Input.s_Up = Input.s_Moved = false;
            Vector2 before = Input.s_MousePosition;
            foreach (InputEvent e in s_FrameInput)
            {
                Input.s_MousePosition = new Vector2(e.x, ScreenHeight - e.y);
                s_LastGuiMouse = new Vector2(e.x, e.y);
                switch (e.kind)
                {
                    case InputKind.Down: Input.s_Down = true; Input.s_Held = true; break;
                    case InputKind.Drag: Input.s_Moved = true; break;
                    case InputKind.Up: Input.s_Up = true; Input.s_Held = false; break;
                }
            }
            Input.s_MouseDelta = Input.s_MousePosition - before;
        }

        // ---- the frame ------------------------------------------------------------------------

        static bool CanRun(MonoBehaviour mb)
            => !mb.m_Destroyed && mb.m_Started && mb.m_Enabled && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy;

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!CanRun(mb)) continue;
                MethodInfo mi = Messages.Find(mb.GetType(), message);
                if (mi != null) Messages.Invoke(mb, mi, null);
            }
        }

        // Cameras render after LateUpdate (nothing is drawn): scripts on an enabled camera's object get OnPostRender.
        static void RunPostRender()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!CanRun(mb)) continue;
                MethodInfo mi = Messages.Find(mb.GetType(), "OnPostRender");
                if (mi == null) continue;
                Camera camera = mb.m_GameObject.GetComponent<Camera>();
                if (camera != null && camera.enabled) Messages.Invoke(mb, mi, null);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Awoken || mb.m_Destroyed || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy) continue;
                    mb.m_Started = true;
                    any = true;
                    MethodInfo mi = Messages.Find(mb.GetType(), "Start");
                    if (mi == null) continue;
                    object r = Messages.Invoke(mb, mi, null);
                    if (r is IEnumerator routine && mb.m_GameObject.activeInHierarchy) StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        static void RunFixed()
        {
            float end = Time.s_Time + Time.s_DeltaTime;
            float fdt = Time.fixedDeltaTime;
            if (fdt <= 0f) return;
            // At most 10 fixed steps run per frame here, unlike Unity, which limits catch-up by
            // Time.maximumDeltaTime. Any time not reached stays behind in s_FixedTime and is made
            // up in later frames.
            for (int n = 0; n < 10 && Time.s_FixedTime + fdt <= end + 1e-6f; n++)
            {
                Time.s_FixedTime += fdt;
                s_FixedStep++;
                Time.s_InFixed = true;
                try
                {
                    CallAll("FixedUpdate");
                    Physics.Step(fdt);
                    RunCoroutines(Coroutine.Wait.Fixed);
                }
                finally { Time.s_InFixed = false; }
            }
        }

        static void RunGUI()
        {
            var events = new List<Event>();
            // Only one Layout event is sent per frame, ahead of all the input events and the
            // Repaint. Unity instead calls OnGUI with a Layout event before each other event.
            events.Add(new Event { type = EventType.Layout, mousePosition = s_LastGuiMouse });
            Vector2 prev = s_LastGuiMouse;
            foreach (InputEvent e in s_FrameInput)
            {
                var pos = new Vector2(e.x, e.y);
                EventType type = e.kind == InputKind.Down ? EventType.MouseDown : e.kind == InputKind.Drag ? EventType.MouseDrag : EventType.MouseUp;
                events.Add(new Event { type = type, mousePosition = pos, delta = pos - prev, button = 0, clickCount = 1 });
                prev = pos;
            }
            events.Add(new Event { type = EventType.Repaint, mousePosition = s_LastGuiMouse });

            foreach (Event evt in events)
            {
                GUI.BeginEvent(evt);
                try
                {
                    foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                    {
                        if (!CanRun(mb)) continue;
                        MethodInfo mi = Messages.Find(mb.GetType(), "OnGUI");
                        if (mi == null) continue;
                        GUI.currentOwner = mb;
                        try { Messages.Invoke(mb, mi, null); }
                        finally { GUI.currentOwner = null; }
                    }
                }
                finally { GUI.EndEvent(); }
            }
        }

        static void ProcessDelayedDestroys()
        {
            if (s_DelayedDestroy.Count == 0) return;
            foreach (var d in s_DelayedDestroy.ToArray())
            {
                if (d.due > Time.s_Time) continue;
                s_DelayedDestroy.Remove(d);
                if (d.obj) QueueDestroy(d.obj);
            }
        }

        public static void Step()
        {
            if (s_InFrame) throw new InvalidOperationException("EngineHost.Step called inside a frame");
            s_InFrame = true;
            try
            {
                BeginFrameInput();
                // deltaTime is always the fixed FrameTime scaled by timeScale, and the clocks
                // advance by that same amount after each frame. In Unity both follow the measured
                // length of the frame.
                Time.s_DeltaTime = FrameTime * Time.timeScale;

                s_Phase = Phase.Start;
                RunStarts();

                s_Phase = Phase.Fixed;
                RunFixed();

                s_Phase = Phase.Update;
                CallAll("Update");
                RunCoroutines(Coroutine.Wait.NextFrame);
                RunInvokes();
                Animation.StepAll(Time.s_DeltaTime);

                s_Phase = Phase.LateUpdate;
                CallAll("LateUpdate");
                RunPostRender();

                s_Phase = Phase.GUI;
                RunGUI();

                s_Phase = Phase.EndOfFrame;
                RunCoroutines(Coroutine.Wait.EndOfFrame);
                FrameEnding?.Invoke();
                ProcessDelayedDestroys();
                ProcessDestroyQueue();
                while (s_PendingLoads.Count > 0)
                {
                    var (name, additive) = s_PendingLoads[0];
                    s_PendingLoads.RemoveAt(0);
                    DoLoad(name, additive);
                    ProcessDestroyQueue();
                }
            }
            finally
            {
                s_Phase = Phase.Idle;
                s_InFrame = false;
                Time.s_Time += FrameTime * Time.timeScale;
                Time.s_Realtime += FrameTime;
                FrameCount++;
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        // Destroys every object (DontDestroyOnLoad ones too) and clears all queues; registered scenes stay.
        public static void Reset()
        {
            s_PendingLoads.Clear();
            // again while OnDestroy handlers make new objects (a singleton's Instance getter called while the world ends)
            for (int pass = 0; pass < 8 && s_Objects.Exists(go => !go.m_Destroyed); pass++)
            {
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyGameObjectNow(go);
                ProcessDestroyQueue();
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroy.Clear();
            s_PendingAwake.Clear();
            s_PendingLoads.Clear();
            s_InputFrames.Clear();
            s_FrameInput = new List<InputEvent>();
            s_LastGuiMouse = Vector2.zero;
            s_DeferAwake = 0;
            s_FixedStep = 0;
            Input.s_MousePosition = Input.s_MouseDelta = Vector2.zero;
            Input.s_Held = Input.s_Down = Input.s_Up = Input.s_Moved = false;
            Time.s_Time = Time.s_Realtime = Time.s_FixedTime = Time.s_LevelLoadTime = Time.s_DeltaTime = 0f;
            Time.s_TimeScale = 1f;
            Time.s_InFixed = false;
            FrameCount = 0;
            QuitRequested = false;
            PendingText = null;
            CurrentScene = null;
            Random.ResetSeed();
            Resources.ClearCache();
            GUI.lastRepaint?.Clear();
        }
    }
}
