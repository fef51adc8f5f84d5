// Host-facing part of the engine stand-in (not a Unity API): owns the scene objects, runs each
// frame as Unity does (Start, FixedUpdate + 2D contacts, Update, coroutines, LateUpdate,
// end-of-frame coroutines, pending Destroys, pending level load) on a single-threaded task
// scheduler, and calls script messages by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
    public static class EngineLoop {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static readonly FrameScheduler scheduler = new FrameScheduler();
        static string pendingLevel;

        internal static double time, unscaledTime, fixedTime, fixedAccum, levelLoadTime;
        internal static float deltaTime, unscaledDeltaTime;
        internal static int frameCount;
        internal static bool inFixed, inEndOfFrame;

        /// <summary>
        /// Each frame advances the clocks by this fixed value, while Unity measures the real time
        /// that passed since the last frame.
        /// </summary>
        public static float FrameTime { get; set; } = 0.02f;
        public static bool QuitRequested { get; internal set; }

        public static IEnumerable<GameObject> RootObjects {
            get { return objects.Where(g => g.IsLive && (object)g.transform.parentTransform == null).ToArray(); }
        }

        // ---- Host API ----
        public static void Init(string dataFolder) {
            foreach (var go in objects.ToArray()) {
                if (!go.destroyed && (object)go.transform.parentTransform == null) DestroyTree(go);
            }
            objects.Clear();
            pendingDestroys.Clear();
            pendingLevel = null;
            Coroutines.Clear();
            Physics2D.Reset();
            scheduler.Clear();
            time = unscaledTime = fixedTime = fixedAccum = levelLoadTime = 0;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
            Time.timeScale = 1f;
            Input.Reset();
            QuitRequested = false;
            Application.loadedLevelName = "";
            Application.loadedLevel = -1;
            string folder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(folder);
            Application.dataFolder = folder;
            PlayerPrefs.Load();
        }

        public static void RegisterScene(string name, Action builder) {
            if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
            scenes[name] = builder;
        }

        public static GameObject MakePrefab(GameObject go) {
            go.assetFlag = true;
            return go;
        }

        public static void Frame() { Run(FrameBody); }

        // Runs host code (outside a frame) on the engine's scheduler, so task continuations made
        // by it run on the main loop too; they are drained before this returns.
        public static void Run(Action action) {
            scheduler.mainThread = Environment.CurrentManagedThreadId;
            var task = new Task(action);
            task.Start(scheduler);
            scheduler.RunPending();
            if (task.IsFaulted) LogScriptException(task.Exception.InnerException, null, "engine");
        }

        static void FrameBody() {
            frameCount++;
            unscaledDeltaTime = FrameTime;
            deltaTime = FrameTime * Time.timeScale;
            time += deltaTime;
            unscaledTime += FrameTime;
            Input.BeginFrame();

            RunStarts();
            float step = Time.fixedDeltaTime;
            if (step > 0) {
                fixedAccum += deltaTime;
                // Here, fixed steps run for all of the accumulated time with no cap, while Unity
                // limits each frame's time by Time.maximumDeltaTime.
                while (fixedAccum >= step - 1e-6) {
                    fixedAccum -= step;
                    fixedTime += step;
                    inFixed = true;
                    RunStarts();
                    CallAll("FixedUpdate");
                    Physics2D.Step();
                    inFixed = false;
                    scheduler.RunPending();
                }
            }
            RunStarts();
            CallAll("Update");
            scheduler.RunPending();
            Coroutines.ResumeAfterUpdate();
            scheduler.RunPending();
            CallAll("LateUpdate");
            scheduler.RunPending();
            inEndOfFrame = true;
            Coroutines.ResumeEndOfFrame();
            inEndOfFrame = false;
            scheduler.RunPending();
            ProcessDestroys();
            ProcessLevelLoad();
        }

        // ---- Scene registry ----
        internal static void Register(GameObject go) { objects.Add(go); }

        // Live scene objects (not destroyed, not assets) in creation order.
        internal static GameObject[] SceneObjects() { return objects.Where(g => g.IsLive).ToArray(); }


        internal static void RequestLoad(string name) { pendingLevel = name; }

        internal static string SceneName(int index) {
            return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : "#" + index;
        }

        // ---- Per-frame calls ----
        static IEnumerable<MonoBehaviour> ActiveBehaviours() {
            foreach (var go in SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray()) {
                    if (c is MonoBehaviour mb) yield return mb;
                }
            }
        }

        static void RunStarts() {
            foreach (var mb in ActiveBehaviours()) {
                if (mb.started || !mb.enableCalled || mb.destroyed || !mb.go.activeInHierarchy) continue;
                mb.started = true;
                var m = Messages.Find(mb.GetType(), "Start", 0);
                if (m == null) continue;
                if (Messages.Call(mb, m, null) is IEnumerator routine && mb.go.activeInHierarchy) mb.StartCoroutine(routine);
            }
        }

        static void CallAll(string message) {
            foreach (var mb in ActiveBehaviours()) {
                var m = Messages.Find(mb.GetType(), message, 0);
                if (m == null) continue;
                if (mb.started && mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy) Messages.Call(mb, m, null);
            }
        }

        // ---- Life cycle ----
        // Brings every component under go in line with its object's activeInHierarchy: Awake and
        // OnEnable for what became active, OnDisable (and coroutines stopped) for what did not.
        internal static void SyncSubtree(GameObject go) {
            if (!go.IsLive) return;
            if (go.activeInHierarchy) {
                foreach (var c in go.components.ToArray()) {
                    if (!go.activeInHierarchy) return;
                    if (!c.destroyed) ActivateComponent(c);
                }
                foreach (var child in go.transform.children.ToArray()) {
                    if (child.go.activeSelfFlag && ReferenceEquals(child.parentTransform, go.transform)) SyncSubtree(child.go);
                }
            } else {
                foreach (var c in go.components.ToArray()) DeactivateComponent(c);
                foreach (var child in go.transform.children.ToArray()) {
                    if (child.go.activeSelfFlag) SyncSubtree(child.go);
                }
            }
        }

        internal static void ActivateComponent(Component c) {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) {
                b.awoken = true;
                Messages.CallIfAny(b, "Awake");
            }
            if (b.m_Enabled && !b.enableCalled && !b.destroyed && b.go.activeInHierarchy) {
                b.enableCalled = true;
                Messages.CallIfAny(b, "OnEnable");
            }
        }

        static void DeactivateComponent(Component c) {
            if (c is Behaviour b && b.enableCalled) {
                b.enableCalled = false;
                Messages.CallIfAny(b, "OnDisable");
            }
            if (c is MonoBehaviour mb) Coroutines.Stop(mb, co => true);
        }

        internal static void SyncBehaviour(Behaviour b) {
            if (b.destroyed || !b.go.IsLive || !b.go.activeInHierarchy || !b.awoken) return;
            if (b.m_Enabled && !b.enableCalled) {
                b.enableCalled = true;
                Messages.CallIfAny(b, "OnEnable");
            } else if (!b.m_Enabled && b.enableCalled) {
                b.enableCalled = false;
                Messages.CallIfAny(b, "OnDisable");
            }
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object obj, float delay) {
            if ((object)obj == null || obj.destroyed) return;
            GameObject go = obj as GameObject ?? (obj as Component)?.go;
            if ((object)go != null && go.IsAsset) {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
        }

        static void ProcessDestroys() {
            while (true) {
                var due = pendingDestroys.Where(p => p.Value <= time + 1e-9).ToList();
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(p => p.Value <= time + 1e-9);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj) {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject go) {
                DestroyTree(go);
            } else if (obj is Transform) {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            } else if (obj is Component c) {
                if (c is Behaviour b && c.go.IsLive) {
                    if (b.enableCalled) {
                        b.enableCalled = false;
                        Messages.CallIfAny(b, "OnDisable");
                    }
                    if (b.awoken) Messages.CallIfAny(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
                if (c is MonoBehaviour mb) {
                    Coroutines.Stop(mb, co => true);
                }
            } else {
                obj.destroyed = true;
            }
        }

        static void Collect(GameObject go, List<GameObject> list) {
            list.Add(go);
            foreach (var child in go.transform.children) Collect(child.go, list);
        }

        static void DestroyTree(GameObject go) {
            var list = new List<GameObject>();
            Collect(go, list);
            if (go.IsLive) {
                foreach (var g in list) {
                    foreach (var c in g.components.ToArray()) {
                        if (c is Behaviour b && b.enableCalled && !b.destroyed) {
                            b.enableCalled = false;
                            Messages.CallIfAny(b, "OnDisable");
                        }
                    }
                }
                foreach (var g in list) {
                    foreach (var c in g.components.ToArray()) {
                        if (c is Behaviour b && b.awoken && !b.destroyed) Messages.CallIfAny(b, "OnDestroy");
                    }
                }
            }
            var parent = go.transform.parentTransform;
            if ((object)parent != null) parent.children.Remove(go.transform);
            go.transform.parentTransform = null;
            foreach (var g in list) {
                g.destroyed = true;
                foreach (var c in g.components) {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) {
                        Coroutines.Stop(mb, co => true);
                    }
                }
            }
            objects.RemoveAll(g => g.destroyed);
        }

        // ---- Level loading ----
        static void ProcessLevelLoad() {
            if (pendingLevel == null) return;
            string name = pendingLevel;
            pendingLevel = null;
            Action builder;
            if (!scenes.TryGetValue(name, out builder)) {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in RootObjects.ToArray()) {
                if (!root.destroyed && !root.keepOnLoad) DestroyTree(root);
            }
            int index = sceneOrder.IndexOf(name);
            Application.loadedLevelName = name;
            Application.loadedLevel = index;
            levelLoadTime = time;
            try {
                builder();
            } catch (Exception e) {
                LogScriptException(e, null, "scene builder '" + name + "'");
            }
            foreach (var mb in ActiveBehaviours()) {
                if (mb.destroyed) continue;
                var m = Messages.Find(mb.GetType(), "OnLevelWasLoaded", 1);
                if (m != null) Messages.Call(mb, m, new object[] { index });
            }
        }

        // ---- Errors ----
        internal static void LogScriptException(Exception e, Object context, string where) {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string at = "";
            if (e.StackTrace != null) {
                // Only the first stack frame is logged, while Unity logs the whole stack trace
                // with the exception.
                var first = e.StackTrace.Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
                if (first != null) at = " " + first.Trim();
            }
            string ctx = (object)context != null ? " (" + where + " of " + context.GetType().Name + " on '" + context.name + "')" : " (" + where + ")";
            Debug.LogError(e.GetType().Name + ": " + e.Message + ctx + at);
        }

        // ---- Messages found by reflection ----
        internal static class Messages {
            static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

            // The most derived method of that name taking `arity` parameters, public or not.
            internal static MethodInfo Find(Type type, string name, int arity) {
                var key = (type, name, arity);
                MethodInfo found;
                if (cache.TryGetValue(key, out found)) return found;
                for (var t = type; t != null && found == null; t = t.BaseType) {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == arity) {
                            found = m;
                            break;
                        }
                    }
                }
                cache[key] = found;
                return found;
            }

            internal static object Call(Component target, MethodInfo m, object[] args) {
                try {
                    return m.Invoke(target, args);
                } catch (Exception e) {
                    LogScriptException(e, target, m.Name);
                    return null;
                }
            }

            internal static void CallIfAny(Component target, string name) {
                var m = Find(target.GetType(), name, 0);
                if (m != null) Call(target, m, null);
            }

            // SendMessage: every component of go having the method; the value is passed when the
            // method takes one parameter. Returns whether any component received it.
            internal static bool Send(GameObject go, string name, object value) {
                bool received = false;
                foreach (var c in go.components.ToArray()) {
                    if (c.destroyed) continue;
                    var m1 = Find(c.GetType(), name, 1);
                    var m0 = Find(c.GetType(), name, 0);
                    if (value != null && m1 != null && m1.GetParameters()[0].ParameterType.IsInstanceOfType(value)) {
                        Call(c, m1, new[] { value });
                    } else if (m0 != null) {
                        Call(c, m0, null);
                    } else if (m1 != null && value == null) {
                        Type p = m1.GetParameters()[0].ParameterType;
                        Call(c, m1, new[] { p.IsValueType ? Activator.CreateInstance(p) : null });
                    } else if (m1 != null) {
                        Debug.LogError("Failed to call function " + name + " of class " + c.GetType().Name + ": argument type mismatch (" + value.GetType().Name + ")");
                    } else {
                        continue;
                    }
                    received = true;
                }
                return received;
            }
        }

        // A single-threaded scheduler: the frame and the task continuations it causes run here,
        // on the thread that calls Frame.
        sealed class FrameScheduler : TaskScheduler {
            readonly Queue<Task> queue = new Queue<Task>();
            readonly object gate = new object();
            internal int mainThread = -1;

            public override int MaximumConcurrencyLevel { get { return 1; } }

            protected override void QueueTask(Task task) {
                lock (gate) queue.Enqueue(task);
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
                return Environment.CurrentManagedThreadId == mainThread && TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks() {
                lock (gate) return queue.ToArray();
            }

            internal void RunPending() {
                while (true) {
                    Task t;
                    lock (gate) {
                        if (queue.Count == 0) return;
                        t = queue.Dequeue();
                    }
                    TryExecuteTask(t);
                }
            }

            internal void Clear() {
                lock (gate) queue.Clear();
            }
        }
    }
}
