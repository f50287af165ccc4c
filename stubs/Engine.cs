// Stand-in for the Unity engine, not the engine: the frame loop, the life cycle of components,
// scene loading, and EngineHost, the controls that the start program and the tests drive it by.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.InputSystem;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>As in the engine, the scene is swapped at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!Engine.Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.PendingScene = sceneName;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Runs every continuation posted to the main thread once a frame.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal readonly Queue<(SendOrPostCallback, object)> Queue = new Queue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) { lock (Queue) Queue.Enqueue((d, state)); }
        /// <summary>
        /// The callback runs at once on the calling thread, whereas the engine's context, when
        /// called from another thread, queues it and waits for the main thread to run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
    }

    internal static class Engine
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static MainThreadContext Context = new MainThreadContext();
        internal static string PendingScene, ActiveScene;
        internal static bool QuitRequested, HasQuit;

        private static readonly List<Component> pendingAwake = new List<Component>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(double due, TaskCompletionSource<bool> tcs)> Timers = new List<(double, TaskCompletionSource<bool>)>();
        internal static readonly List<TaskCompletionSource<bool>> EndOfFrame = new List<TaskCompletionSource<bool>>();
        private static int loading;
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static double lastFrame;

        internal static double Now => Clock.Elapsed.TotalSeconds;

        internal static void Added(Component c)
        {
            Bind(c);
            if (loading > 0) pendingAwake.Add(c);
            else if (c.gameObject.activeInHierarchy) Awake(c);
        }

        // Finds the engine messages of a component by name, from the most derived class down.
        private static void Bind(Component c)
        {
            Action Find(string name)
            {
                for (var t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                {
                    var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null && m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), c, m);
                }
                return null;
            }
            // Only these six messages are ever found and sent; OnEnable, LateUpdate, FixedUpdate
            // and the other messages the engine sends are never called here.
            c.awake = Find("Awake"); c.start = Find("Start"); c.update = Find("Update");
            c.onDisable = Find("OnDisable"); c.onDestroy = Find("OnDestroy"); c.onApplicationQuit = Find("OnApplicationQuit");
        }

        private static void Awake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Call(c.awake);
        }

        internal static void AwakeTree(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components.ToList()) Awake(c);
            foreach (Transform child in t) AwakeTree(child);
        }

        private static bool Enabled(Component c) => !(c is Behaviour b) || b.enabled;

        internal static void Disable(GameObject go, bool wasActive)
        {
            if (!wasActive) return;
            foreach (var c in go.GetComponentsInChildren<Component>())
                if (c.awoken && Enabled(c)) Call(c.onDisable);
        }

        internal static void Call(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go) Teardown(new[] { go });
            else if (obj is Component c)
            {
                End(new List<Component> { c });
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        private static void Teardown(IEnumerable<GameObject> roots)
        {
            var all = roots.SelectMany(g => g.GetComponentsInChildren<Component>(true)).ToList();
            End(all);
            foreach (var t in all.OfType<Transform>())
            {
                t.gameObject.destroyed = true;
                Objects.Remove(t.gameObject);
                if (t.parent != null && !t.parent.gameObject.destroyed) t.SetParent(null);
            }
        }

        // As in the engine: OnDisable on every active, enabled component of the whole hierarchy,
        // then OnDestroy, and only after that do they compare equal to null.
        private static void End(List<Component> all)
        {
            foreach (var c in all)
                if (c.awoken && c.gameObject.activeInHierarchy && Enabled(c)) Call(c.onDisable);
            foreach (var c in all)
                if (c.awoken) Call(c.onDestroy);
            foreach (var c in all) c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            if (Step(co)) coroutines.Add(co);
            return co;
        }

        // Every yielded value waits one frame, as `yield return null` does.
        private static bool Step(Coroutine co)
        {
            // Starting a coroutine on an inactive object just returns a Coroutine that never runs,
            // where the engine logs an error instead.
            if (co.owner == null || !co.owner.gameObject.activeInHierarchy) return false;
            try { return co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); return false; }
        }

        /// <summary>Copies a hierarchy and the serialized fields of its components.</summary>
        internal static Dictionary<Object, Object> Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            loading++;
            CloneTree(original, parent, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            ((GameObject)map[original]).name = original.name + "(Clone)";
            loading--;
            if (loading == 0) AwakePending();
            return map;
        }

        private static void CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.transform.SetParent(parent);
            if (!original.activeSelf) copy.SetActive(false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Skip(1)) map[c] = copy.AddComponent(c.GetType());
            foreach (Transform child in original.transform) CloneTree(child.gameObject, copy.transform, map);
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // The enabled flag of a Behaviour is never among the copied fields, and AddComponent
            // made the copy enabled, so a disabled component comes out enabled in the copy,
            // whereas the engine keeps it disabled.
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!JsonUtility.Serialized(f)) continue;
                    object v = f.GetValue(from);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                    else if (v is Events.UnityEventBase) v = Activator.CreateInstance(f.FieldType);
                    // Values that are not engine objects are shared rather than deep copied, so a
                    // serialized list or class instance is the same object in the original and the
                    // copy, unlike Instantiate in the engine, which copies them.
                    f.SetValue(to, v);
                }
            }
        }

        private static void AwakePending()
        {
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var c in list)
                if (c.gameObject.activeInHierarchy) Awake(c);
        }

        internal static void LoadNow(string sceneName)
        {
            PendingScene = null;
            Teardown(Objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList());
            ActiveScene = sceneName;
            Debug.Log($"[Scene] {sceneName}");
            loading++;
            try { Builders[sceneName](); }
            finally { loading--; }
            AwakePending();
        }

        internal static IEnumerable<Component> Live() =>
            Objects.ToList().SelectMany(g => g.components.ToList()).Where(c => !c.destroyed);

        /// <summary>One frame: input, scene swap, Start, Update, timers, coroutines, continuations, end of frame.</summary>
        internal static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            double now = Now;
            Time.deltaTime = (float)(now - lastFrame);
            lastFrame = now;
            InputState.BeginFrame();
            if (PendingScene != null) LoadNow(PendingScene);

            foreach (var c in Live())
            {
                if (!c.awoken || c.started || c.destroyed || !c.gameObject.activeInHierarchy || !Enabled(c)) continue;
                c.started = true;
                Call(c.start);
            }
            foreach (var c in Live())
                if (c.started && !c.destroyed && c.gameObject.activeInHierarchy && Enabled(c)) Call(c.update);

            foreach (var timer in Timers.Where(t => t.due <= now).ToList())
            {
                Timers.Remove(timer);
                timer.tcs.TrySetResult(true);
            }
            foreach (var co in coroutines.ToList())
                if (!Step(co)) coroutines.Remove(co);
            RunPosted();

            foreach (var tcs in EndOfFrame.ToList())
            {
                EndOfFrame.Remove(tcs);
                tcs.TrySetResult(true);
            }
            RunPosted();
            foreach (var obj in destroyQueue.ToList()) DestroyNow(obj);
            destroyQueue.Clear();
        }

        private static void RunPosted()
        {
            int count;
            lock (Context.Queue) count = Context.Queue.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback d, object state) item;
                lock (Context.Queue) item = Context.Queue.Dequeue();
                try { item.d(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Reset()
        {
            Teardown(Objects.Where(g => g.transform.parent == null).ToList());
            Objects.Clear(); pendingAwake.Clear(); destroyQueue.Clear(); coroutines.Clear();
            Timers.Clear(); EndOfFrame.Clear(); Builders.Clear();
            Context = new MainThreadContext();
            PendingScene = ActiveScene = null;
            QuitRequested = HasQuit = false;
            PlayerPrefs.Unload();
            InputState.Clear();
            Screen.Reset();
        }
    }

    /// <summary>
    /// The host's side of the stand-in: what the start program and the tests call in place of the
    /// engine's player, scenes and input devices.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameSeconds = 1f / 60f;

        public static void RegisterScene(string sceneName, Action build) => Engine.Builders[sceneName] = build;

        /// <summary>Forgets every object, scene, pref cache and device state, for a fresh start in the same process.</summary>
        public static void Reset() => Engine.Reset();

        /// <summary>Runs the game's [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] methods, then loads the first scene.</summary>
        public static void Boot(Assembly game, string firstScene)
        {
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            foreach (var m in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (a != null && a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) m.Invoke(null, null);
            }
            Engine.lastFrame = Engine.Now;
            Engine.LoadNow(firstScene);
        }

        public static bool QuitRequested => Engine.QuitRequested;
        public static string ActiveScene => Engine.PendingScene ?? Engine.ActiveScene;

        /// <summary>Runs one frame, then sleeps out the rest of its 1/60 s.</summary>
        public static void Step()
        {
            double start = Engine.Now;
            Engine.Frame();
            double left = FrameSeconds - (Engine.Now - start);
            if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
        }

        /// <summary>Runs frames for the given real time, or until the game quits.</summary>
        public static void Run(float seconds)
        {
            double end = Engine.Now + seconds;
            do Step(); while (Engine.Now < end && !Engine.QuitRequested);
        }

        /// <summary>Runs frames until the condition holds or the time is up; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            double end = Engine.Now + timeoutSeconds;
            while (!condition())
            {
                if (Engine.Now >= end || Engine.QuitRequested) return false;
                Step();
            }
            return true;
        }

        /// <summary>Ends the game as the engine does: OnApplicationQuit on every behaviour, then the prefs are written.</summary>
        public static void Quit()
        {
            if (Engine.HasQuit) return;
            Engine.HasQuit = true;
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            // Objects are not destroyed after this, so no OnDisable or OnDestroy follows, unlike
            // the engine, which tears down every object after OnApplicationQuit.
            foreach (var c in Engine.Live()) Engine.Call(c.onApplicationQuit);
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        /// <summary>The left mouse button goes down in the next frame.</summary>
        public static void Click() => InputState.Press(Mouse.current.leftButton);

        /// <summary>"space" or "f5" goes down in the next frame.</summary>
        public static bool Key(string key)
        {
            var control = key.ToLowerInvariant() switch { "space" => Keyboard.current.spaceKey, "f5" => Keyboard.current.f5Key, _ => null };
            if (control != null) InputState.Press(control);
            return control != null;
        }

        /// <summary>Finds an active object by name; "Name#2" is the second of that name, in hierarchy order.</summary>
        public static GameObject Find(string name)
        {
            var all = Walk().ToList();
            foreach (var (go, label) in Label(all))
                if (label == name) return go;
            return null;
        }

        private static IEnumerable<GameObject> Walk()
        {
            IEnumerable<GameObject> Down(Transform t) =>
                t.gameObject.activeInHierarchy
                    ? new[] { t.gameObject }.Concat(t.children.ToList().SelectMany(Down))
                    : Enumerable.Empty<GameObject>();
            return Engine.Objects.Where(g => g.transform.parent == null).ToList().SelectMany(g => Down(g.transform));
        }

        private static IEnumerable<(GameObject, string)> Label(List<GameObject> all)
        {
            var total = all.GroupBy(g => g.name).ToDictionary(g => g.Key, g => g.Count());
            var seen = new Dictionary<string, int>();
            foreach (var go in all)
            {
                seen[go.name] = seen.TryGetValue(go.name, out var n) ? n + 1 : 1;
                yield return (go, total[go.name] > 1 ? $"{go.name}#{seen[go.name]}" : go.name);
            }
        }

        /// <summary>Presses a button as a pointer would: only an active, interactable one reacts.</summary>
        public static string Press(string buttonName)
        {
            var button = Find(buttonName)?.GetComponent<UI.Button>();
            if (button == null) return $"no button '{buttonName}'";
            if (!button.interactable) return $"{buttonName} is not interactable";
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            button.onClick.Invoke();
            return null;
        }

        /// <summary>Drags a slider to a value, which fires its onValueChanged.</summary>
        public static string Slide(string sliderName, float value)
        {
            var slider = Find(sliderName)?.GetComponent<UI.Slider>();
            if (slider == null) return $"no slider '{sliderName}'";
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            slider.value = value;
            return null;
        }

        private static string Rect(GameObject go)
        {
            var rect = (RectTransform)go.transform;
            return $"{rect.sizeDelta.x:0}x{rect.sizeDelta.y:0} at {rect.anchoredPosition}";
        }

        /// <summary>What the screen would show: each active text, image, raw image, slider and button, by object name.</summary>
        public static string Describe()
        {
            var lines = new List<string> { $"== {ActiveScene} | {Screen.width}x{Screen.height} {(Screen.fullScreen ? "fullscreen" : "windowed")}" };
            foreach (var (go, label) in Label(Walk().ToList()))
            {
                foreach (var c in go.components.Where(c => !c.destroyed && (!(c is Behaviour b) || b.enabled)))
                {
                    switch (c)
                    {
                        case TMPro.TMP_Text t: lines.Add($"[Text] {label}: {t.text}"); break;
                        case UI.Image i: lines.Add($"[Image] {label}: {(i.sprite == null ? "(none)" : i.sprite.name)} {Rect(go)}"); break;
                        case UI.RawImage r: lines.Add($"[RawImage] {label}: {(r.texture == null ? "(none)" : $"{r.texture.width}x{r.texture.height}")}"); break;
                        case UI.Slider s: lines.Add($"[Slider] {label}: {s.value:0.###}"); break;
                        case UI.Button b: lines.Add($"[Button] {label}{(b.interactable ? "" : " (locked)")}"); break;
                    }
                }
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
