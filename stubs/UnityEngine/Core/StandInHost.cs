// Stand-in for Unity (the player loop, Time, Debug), written for this project from its callers.
// StandInHost is the stand-in's own entry: the host (example, tests) drives frames with Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class StandInHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        public static IEnumerable<GameObject> SceneObjects => objects.Where(g => !g.isPrefab).ToArray();

        // One frame: Start for new components, FixedUpdate, physics, Update, coroutines, LateUpdate, OnGUI,
        // then the objects destroyed this frame go and the input edges clear.
        public static void Step(float dt)
        {
            Time.frameCount++;
            // fixedDeltaTime is overwritten with dt and FixedUpdate runs exactly once per Step,
            // whereas Unity keeps fixedDeltaTime as a setting and runs FixedUpdate zero or more
            // times a frame, advancing fixedTime by that step each time.
            Time.deltaTime = Time.fixedDeltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt;
            Time.fixedTime += dt;
            Time.unscaledTime += dt;
            RunStarts();
            Broadcast("FixedUpdate");
            Physics.StandInStep(dt);
            RunStarts();
            Broadcast("Update");
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                if (co.Ready()) co.Run();
                if (co.done) coroutines.Remove(co);
            }
            Broadcast("LateUpdate");
            // OnGUI is sent once per frame here; Unity can send it several times a frame, once per
            // GUI event.
            Broadcast("OnGUI");
            ProcessDestroyQueue();
            Input.StandInNextFrame();
        }

        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();

        // Destroys every scene object (prefabs and DontDestroyOnLoad objects stay).
        public static void Reset()
        {
            ProcessDestroyQueue();   // the destroys already due (e.g. made while loading content) still happen
            foreach (var go in objects.ToArray())
                if (!go.destroyed && !go.isPrefab && go.transform.parent == null && !kept.Contains(go)) DestroyNow(go);
            destroyQueue.Clear();
            coroutines.Clear();
        }

        // Takes an object (and its children) out of the scene: it becomes a template that gets no messages.
        public static void MarkPrefab(GameObject go)
        {
            go.outOfScene = true;
            RefreshTree(go);
        }

        static readonly Dictionary<KeyValuePair<Type, string>, Object> placeholders = new Dictionary<KeyValuePair<Type, string>, Object>();

        public static T Placeholder<T>(string name) where T : Object => (T)Placeholder(typeof(T), name);

        // A blank asset of the asked type named after the asset (the same one for the same type and name).
        // GameObjects and components come back as prefabs.
        public static Object Placeholder(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (placeholders.TryGetValue(key, out var found) && found) return found;
            Object o;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = GameObject.Bare(name);
                go.AttachNew(typeof(Transform));
                o = type == typeof(GameObject) ? go : (Object)go.GetComponent(type) ?? go.AddComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(1, 1);
            else if (type == typeof(Material)) o = new Material(Placeholder<Shader>("Standard"));
            else if (type == typeof(Sprite)) o = new Sprite { texture = Placeholder<Texture2D>(name) };
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            placeholders[key] = o;
            return o;
        }

        static void RunStarts()
        {
            foreach (var c in components.ToArray())
                if (c.onEnabled && !c.started && !c.destroyed) { c.started = true; Send(c, "Start"); }
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        static int Order(Type t)
        {
            if (!orders.TryGetValue(t, out int o))
                orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        static void Broadcast(string message)
        {
            var due = components.Where(c => c.onEnabled && c.started && Msg(c.GetType(), message) != null).OrderBy(c => Order(c.GetType())).ToArray();
            foreach (var c in due) if (c.onEnabled && !c.destroyed) Send(c, message);
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // A Unity message: the most derived parameterless method of that name, of any visibility.
        static MethodInfo Msg(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (messages.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[key] = m;
        }

        internal static void Send(Object target, string name)
        {
            var m = Msg(target.GetType(), name);
            if (m == null) return;
            object r;
            try { r = m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            // Any message that returns an IEnumerator is started as a coroutine, Update and Awake
            // included; Unity accepts a coroutine only for Start and some event messages, and logs
            // an error for an Update coroutine.
            if (r is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        // Brings a component's messages in line with its state: Awake once it is first live (in the scene and
        // active), then OnEnable/OnDisable as it becomes live-and-enabled or stops being so.
        internal static void Refresh(Component c)
        {
            if (c.destroyed) return;
            var go = c.gameObject;
            if (!c.awoken && !go.isPrefab && go.activeInHierarchy)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed) return;
            }
            bool want = c.awoken && !go.isPrefab && go.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
            if (want == c.onEnabled) return;
            c.onEnabled = want;
            Send(c, want ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float time) => destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));

        static void ProcessDestroyQueue()
        {
            while (true)
            {
                var due = destroyQueue.Where(kv => kv.Value <= Time.time).ToArray();
                if (due.Length == 0) return;
                foreach (var kv in due) destroyQueue.Remove(kv);
                foreach (var kv in due) if (kv.Key) DestroyNow(kv.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (var c in all) if (c.onEnabled) { c.onEnabled = false; Send(c, "OnDisable"); }
                foreach (var c in all) if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.destroyed = true;
                foreach (var c in all) { components.Remove(c); c.destroyed = true; }
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                if (c.onEnabled) { c.onEnabled = false; Send(c, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.comps.Remove(c);
                components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }
    }

    public static partial class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// There is no time scale here, so deltaTime always equals unscaledDeltaTime and time moves
        /// with unscaledTime; in Unity the scaled values follow Time.timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static partial class Debug
    {
        // Errors and exceptions, kept for the host to check.
        public static readonly List<string> standInErrors = new List<string>();

        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) { standInErrors.Add(message?.ToString()); Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { standInErrors.Add(e.ToString()); Console.Error.WriteLine(e); }
    }
}
