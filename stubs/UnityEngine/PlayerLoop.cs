// Stand-in-only driver of Unity's player loop (no public Unity counterpart): the host and tests step frames of
// 1/60 s; it keeps the scene's objects, sends the messages found by reflection and runs coroutines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>
        /// Every Step advances time by exactly this amount, whatever wall time has passed, whereas
        /// Unity's deltaTime follows real frame time.
        /// </summary>
        const double FrameTime = 1.0 / 60;
        public static bool Running { get; private set; } = true;
        internal static long stepIndex;
        internal static bool loading, quitRequested;
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Component> loop = new List<Component>();
        static readonly List<Component> pendingLoad = new List<Component>();
        static readonly Dictionary<(Type, bool), Array> found = new Dictionary<(Type, bool), Array>();
        static bool initialized, dirty;

        // One frame: input → scene reload → Start → Update → coroutines → LateUpdate → OnGUI → destroys.
        public static void Step()
        {
            if (!Running) return;
            EnsureInitialized();
            stepIndex++;
            Time.Advance(FrameTime);
            InputDriver.BeginFrame();
            if (SceneManager.reloadRequested) SceneManager.Reload();
            WakePending();
            var current = loop.ToArray();
            foreach (var c in current)
                if (!c.startCalled && Live(c)) { c.startCalled = true; Send(c, Messages.Of(c.GetType()).start); }
            foreach (var c in current)
                if (c.startCalled && Live(c)) Send(c, Messages.Of(c.GetType()).update);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.Ready) c.Resume();
            coroutines.RemoveAll(c => c.done);
            foreach (var c in loop.ToArray())
                if (c.startCalled && Live(c)) Send(c, Messages.Of(c.GetType()).lateUpdate);
            GUIDriver.RunFrame(InvokeOnGUI);
            ProcessDestroys();
            InputDriver.EndFrame();
            Time.frameCount++;
            if (quitRequested) Quit();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60 - 1e-3);
            for (int i = 0; i < frames && Running; i++) Step();
        }

        // For tests: the running scene ends as when the application closes (OnDisable and OnDestroy are sent),
        // assets are dropped and the statics start over.
        public static void Reset()
        {
            DestroyScene();
            foreach (var go in sceneObjects)
            {
                foreach (var c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            sceneObjects.Clear(); loop.Clear(); pendingLoad.Clear(); pendingDestroys.Clear(); coroutines.Clear();
            Changed();
            loading = quitRequested = false;
            Running = true;
            stepIndex = 0;
            Time.Reset(); Screen.Reset(); Cursor.Reset(); Resources.Reset(); SceneManager.Reset(); PlayerPrefs.Reset();
            initialized = false;
            EnsureInitialized();
        }

        // Each script keeps its own GUI.depth: higher depths are drawn first (below), lower depths get input first.
        static void InvokeOnGUI()
        {
            var scripts = loop.Where(c => Live(c) && Messages.Of(c.GetType()).onGUI != null).ToArray();
            bool repaint = Event.current == null || Event.current.type == EventType.Repaint;
            foreach (var c in repaint ? scripts.OrderByDescending(c => c.guiDepth) : scripts.OrderBy(c => c.guiDepth))
            {
                if (!Live(c)) continue;
                GUI.depth = c.guiDepth;
                Send(c, Messages.Of(c.GetType()).onGUI);
                c.guiDepth = GUI.depth;
            }
        }

        static bool Live(Component c) => c.enableCalled && !c.destroyed && !c.isAsset;

        internal static void Changed() { found.Clear(); dirty = true; }

        internal static void AddGameObject(GameObject go)
        {
            sceneObjects.Add(go);
            Changed();
        }

        // Behaviours with loop messages are kept sorted by [DefaultExecutionOrder], then creation order.
        internal static void AddComponent(Component c)
        {
            var m = Messages.Of(c.GetType());
            if (m.loop)
            {
                int i = loop.Count;
                while (i > 0 && Messages.Of(loop[i - 1].GetType()).order > m.order) i--;
                loop.Insert(i, c);
            }
            if (loading) pendingLoad.Add(c);
        }

        internal static void WakePending()
        {
            if (loading || pendingLoad.Count == 0) return;
            var pending = pendingLoad.ToArray();
            pendingLoad.Clear();
            foreach (var c in pending) Wake(c);
        }

        // Awake once, then OnEnable, for a component on an active scene object.
        internal static void Wake(Component c)
        {
            if (loading || c.destroyed || c.isAsset || !c.go.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Send(c, Messages.Of(c.GetType()).awake); }
            Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c.enableCalled || !c.awoken || c.destroyed || c.isAsset || !c.Enabled || !c.go.activeInHierarchy) return;
            c.enableCalled = true;
            Send(c, Messages.Of(c.GetType()).onEnable);
        }

        internal static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            if (!c.destroyed) Send(c, Messages.Of(c.GetType()).onDisable);
        }

        // The root just became active in the hierarchy: wake its active subtree, parents first.
        internal static void Activate(GameObject root)
        {
            if (loading || root.isAsset || !root.activeInHierarchy) return;
            foreach (var c in root.components.ToArray()) Wake(c);
            foreach (var child in root.transform.children.ToArray())
                if (child.go.activeSelf) Activate(child.go);
        }

        // The root is leaving the active hierarchy: OnDisable on its active subtree; their coroutines stop.
        internal static void Deactivate(GameObject root)
        {
            var gone = new HashSet<GameObject>();
            Collect(root, gone);
            foreach (var c in coroutines) if (gone.Contains(c.owner.go)) c.done = true;
        }

        static void Collect(GameObject go, HashSet<GameObject> gone)
        {
            gone.Add(go);
            foreach (var c in go.components.ToArray()) Disable(c);
            foreach (var child in go.transform.children.ToArray())
                if (child.go.activeSelf) Collect(child.go, gone);
        }

        // A message that throws is logged, as Unity does, and the loop goes on.
        internal static void Send(Component c, MethodInfo m)
        {
            if (m == null) return;
            // The return value is dropped, so an IEnumerator Start only runs up to its first yield
            // and does not continue as a coroutine, whereas Unity keeps running it.
            try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static T[] Find<T>(bool includeInactive) where T : Object
        {
            var key = (typeof(T), includeInactive);
            if (!found.TryGetValue(key, out var all))
            {
                var list = new List<T>();
                foreach (var go in sceneObjects)
                {
                    if (go.destroyed || go.isAsset || !includeInactive && !go.activeInHierarchy) continue;
                    if (go is T g) list.Add(g);
                    else foreach (var c in go.components) if (c is T match && !c.destroyed) list.Add(match);
                }
                found[key] = all = list.ToArray();
            }
            return (T[])all.Clone();
        }

        static void ProcessDestroys()
        {
            for (int round = 0; round < 100 && pendingDestroys.Count > 0; round++)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var o in batch) { o.pendingDestroy = false; Object.DestroyImmediate(o); }
            }
            if (!dirty) return;
            dirty = false;
            loop.RemoveAll(c => c.destroyed);
            sceneObjects.RemoveAll(g => g.destroyed);
        }

        // Every scene object (not assets) gets OnDisable and OnDestroy.
        internal static void DestroyScene()
        {
            foreach (var go in sceneObjects.ToArray())
                if (!go.destroyed && !go.isAsset && go.transform.parentRaw == null) go.DestroyNow();
            ProcessDestroys();
        }

        internal static void Load(Action build)
        {
            EnsureInitialized();
            Time.LevelLoaded();
            loading = true;
            try { build?.Invoke(); }
            finally { loading = false; }
            WakePending();
        }

        static void Quit()
        {
            quitRequested = false;
            foreach (var c in Find<Component>(false)) if (c.awoken) Send(c, Messages.Of(c.GetType()).onApplicationQuit);
            PlayerPrefs.Save();
            DestroyScene();
            Running = false;
        }

        static void EnsureInitialized()
        {
            if (initialized) return;
            initialized = true;
            var assemblies = new HashSet<Assembly>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(UsesEngine).ToArray())
            {
                assemblies.Add(asm);
                foreach (var name in asm.GetReferencedAssemblies())
                {
                    try { var r = Assembly.Load(name); if (UsesEngine(r)) assemblies.Add(r); } catch (Exception) { }
                }
            }
            var methods = new List<MethodInfo>();
            foreach (var asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) methods.Add(m);
            }
            foreach (var m in methods) m.Invoke(null, null);
        }

        static bool UsesEngine(Assembly a) => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine");

        // The messages of a component type (private ones included, from base classes too) and its execution order.
        internal sealed class Messages
        {
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
            /// <summary>
            /// FixedUpdate, OnValidate and the trigger and collision messages are never looked up,
            /// so scripts here never receive them, whereas Unity sends them.
            /// </summary>
            internal MethodInfo awake, onEnable, start, update, lateUpdate, onGUI, onDisable, onDestroy, onApplicationQuit;
            internal int order;
            internal bool loop;

            internal static Messages Of(Type t)
            {
                if (cache.TryGetValue(t, out var m)) return m;
                m = new Messages
                {
                    awake = Find(t, "Awake"), onEnable = Find(t, "OnEnable"), start = Find(t, "Start"), update = Find(t, "Update"),
                    lateUpdate = Find(t, "LateUpdate"), onGUI = Find(t, "OnGUI"), onDisable = Find(t, "OnDisable"),
                    onDestroy = Find(t, "OnDestroy"), onApplicationQuit = Find(t, "OnApplicationQuit"),
                    order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
                };
                m.loop = m.start != null || m.update != null || m.lateUpdate != null || m.onGUI != null;
                cache[t] = m;
                return m;
            }

            static MethodInfo Find(Type t, string name)
            {
                for (var k = t; k != null && k != typeof(Component); k = k.BaseType)
                {
                    var m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
        }
    }
}
