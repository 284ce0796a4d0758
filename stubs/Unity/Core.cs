// Stand-in for the Unity engine's core: objects, components, the frame loop, coroutines, scenes and resources.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : objectName; }
            // Setting name on a component stores it where the getter never looks, so the component
            // keeps reporting its object's name; in Unity the setter renames the GameObject.
            set { objectName = value; }
        }

        public static void Destroy(Object obj)
        {
            if (obj) Engine.destroyQueue.Add(obj);
        }

        public static Object Instantiate(Object original)
        {
            return Instantiate(original, null, false);
        }

        /// <summary>A prefab is built afresh under the parent; any other asset is shared as it is.</summary>
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            // Anything not loaded by Resources as a prefab comes back as the very same object in
            // this stub, whereas Unity's Instantiate always returns a new copy; worldPositionStays
            // is ignored here.
            var go = original as GameObject;
            if (go?.prefab == null) return original;
            GameObject copy = null;
            Engine.Build(() => copy = Resources.FromPrefab(go.prefab, parent));
            return copy;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return $"{name} ({GetType().FullName})";
        }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>Set on a prefab loaded by Resources: it lives outside the scene.</summary>
        internal JObject prefab;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // Every object gets a RectTransform here, even outside any canvas; Unity gives a new
            // GameObject a plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (inScene) Engine.roots.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && prefab == null && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal IEnumerable<Component> Components => components.ToList();

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Refresh(this);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        }

        /// <summary>The first active object of that name in the scene.</summary>
        public static GameObject Find(string name)
        {
            return Engine.AllObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Engine.Refresh(gameObject);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// position is a stored value with no tie to the parent, so moving a parent leaves its
        /// children's positions unchanged; in Unity position is world space and follows the parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 lossyScale
        {
            get
            {
                var s = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// worldPositionStays is ignored and no position, rotation or scale is recomputed, unlike
        /// Unity, which adjusts the local values to keep the world pose when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else if (gameObject.prefab == null) Engine.roots.Add(gameObject);
            Engine.Refresh(gameObject);
        }

        public void Translate(float x, float y, float z)
        {
            // Adds the offset as given, ignoring rotation; Unity's Translate with these arguments
            // moves along the object's own axes.
            position += new Vector3(x, y, z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0, 0);
        public Vector2 anchorMax { get; set; } = new Vector2(1, 1);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;

        public bool isDone
        {
            get { return done; }
            internal set { done = value; }
        }
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        int steppedFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
        }

        /// <summary>
        /// A coroutine goes on running while its object is inactive; Unity stops a MonoBehaviour's
        /// coroutines when its GameObject is deactivated.
        /// </summary>
        internal bool Alive => !done && (ReferenceEquals(owner, null) || (owner && owner.gameObject));

        bool Ready
        {
            get
            {
                switch (waitingOn)
                {
                    case WaitForSeconds _: return Time.time >= resumeAt;
                    case AsyncOperation op: return op.isDone;
                    case Coroutine c: return !c.Alive;
                    default: return true;
                }
            }
        }

        internal void Step()
        {
            if (!Alive || steppedFrame == Time.frameCount || !Ready) return;
            steppedFrame = Time.frameCount;
            while (stack.Count > 0 && Alive)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = top.Current;
                if (waitingOn is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine($"[Error] {message}");
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine($"[Exception] {exception.GetType().Name}: {exception.Message} {exception.StackTrace?.Split('\n')[0].Trim()}");
        }
    }

    /// <summary>
    /// The engine's main loop, driven by the host: scenes are built by the builders the host registers,
    /// and each call of Frame runs one frame on the calling (main) thread.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();
        static int building;

        public static string CurrentScene { get; private set; }

        public static void RegisterScene(string name, Action build)
        {
            builders[name] = build;
        }

        /// <summary>Destroys the current scene's objects and builds the named one at once.</summary>
        public static void LoadScene(string name)
        {
            foreach (var root in roots.ToList()) DestroyNow(root);
            coroutines.RemoveAll(c => !c.Alive);
            CurrentScene = name;
            Build(builders[name]);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            Post(() =>
            {
                LoadScene(name);
                op.isDone = true;
            });
            return op;
        }

        /// <summary>Objects made inside build wake (Awake, OnEnable) only once it is done.</summary>
        public static void Build(Action build)
        {
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            foreach (var root in roots.ToList()) Refresh(root);
        }

        /// <summary>Runs an action on the main thread at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        public static IEnumerable<GameObject> Roots => roots.ToList();

        /// <summary>Every object of the scene, depth first, inactive ones included.</summary>
        public static IEnumerable<GameObject> AllObjects()
        {
            return roots.ToList().SelectMany(r => Unity.Linq.GameObjectExtensions.Descendants(r).Prepend(r));
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            for (var n = posted.Count; n > 0 && posted.TryDequeue(out var action); n--) Guard(action);
            foreach (var mb in Behaviours().Where(b => !b.started && b.onEnabled).ToList())
            {
                if (!mb.onEnabled || mb.destroyed) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (var mb in Behaviours().Where(b => b.started && b.onEnabled).ToList())
            {
                if (mb.onEnabled && !mb.destroyed) Call(mb, "Update");
            }
            foreach (var c in coroutines.ToList()) c.Step();
            coroutines.RemoveAll(c => !c.Alive);
            var destroys = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var o in destroys) DestroyNow(o);
        }

        /// <summary>Runs a callback of a script; an exception is logged and the frame goes on.</summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return AllObjects().SelectMany(o => o.Components).OfType<MonoBehaviour>();
        }

        static void Call(MonoBehaviour mb, string method)
        {
            var key = (mb.GetType(), method);
            if (!callbacks.TryGetValue(key, out var info))
            {
                for (var t = mb.GetType(); t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                callbacks[key] = info;
            }
            if (info == null) return;
            Guard(() =>
            {
                if (info.Invoke(mb, null) is IEnumerator routine) StartCoroutine(mb, routine);
            });
        }

        /// <summary>Calls Awake, OnEnable and OnDisable where an object's active state has changed.</summary>
        internal static void Refresh(GameObject go)
        {
            if (building > 0 || !go) return;
            foreach (var o in Unity.Linq.GameObjectExtensions.Descendants(go).Prepend(go).ToList())
            {
                foreach (var mb in o.Components.OfType<MonoBehaviour>())
                {
                    // A disabled script is never awoken here; Unity calls Awake on a disabled
                    // script as soon as its GameObject is active.
                    var on = !mb.destroyed && mb.enabled && o.activeInHierarchy;
                    if (on && !mb.awoken)
                    {
                        mb.awoken = true;
                        Call(mb, "Awake");
                    }
                    on = !mb.destroyed && mb.enabled && o.activeInHierarchy;
                    if (on && !mb.onEnabled)
                    {
                        mb.onEnabled = true;
                        Call(mb, "OnEnable");
                    }
                    else if (!on && mb.onEnabled)
                    {
                        mb.onEnabled = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var d in Unity.Linq.GameObjectExtensions.Descendants(go).Prepend(go).ToList())
                {
                    foreach (var c in d.Components)
                        DestroyNow(c);
                    d.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                return;
            }
            // Only OnDisable runs on destruction in this stub; Unity also calls OnDestroy on a
            // script it destroys.
            if (o is MonoBehaviour mb && mb.onEnabled)
            {
                mb.onEnabled = false;
                Call(mb, "OnDisable");
            }
            o.destroyed = true;
            if (o is Component comp && !(o is Transform)) comp.gameObject.RemoveComponent(comp);
        }

        /// <summary>Clears the scene, the queues and the clock (for a fresh start in tests).</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToList()) DestroyNow(root);
            roots.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            while (posted.TryDequeue(out _)) { }
            CurrentScene = null;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Reads Resources/PATH.prefab (a JSON tree) or Resources/PATH.mat; null when neither exists.</summary>
        public static Object Load(string path)
        {
            var file = Path.Combine(Root, path);
            // Each call builds a new GameObject or Material, while Unity hands back the same
            // loaded asset for repeated loads of one path.
            if (File.Exists(file + ".prefab"))
            {
                var json = JObject.Parse(File.ReadAllText(file + ".prefab"));
                return new GameObject((string)json["name"], false) { prefab = json };
            }
            if (File.Exists(file + ".mat")) return new Material { name = Path.GetFileName(path) };
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Frees nothing and is done at once; Unity's version unloads unreferenced assets and
            // completes in a later frame.
            return new AsyncOperation { isDone = true };
        }

        internal static GameObject FromPrefab(JObject json, Transform parent)
        {
            var go = new GameObject((string)json["name"]);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var typeName in json["components"]?.Values<string>() ?? Enumerable.Empty<string>())
            {
                var c = go.AddComponent(ComponentType(typeName));
                if (c is UI.Text text) text.text = (string)json["text"] ?? string.Empty;
            }
            foreach (var child in json["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                FromPrefab(child, go.transform);
            return go;
        }

        static Type ComponentType(string name)
        {
            if (!componentTypes.TryGetValue(name, out var type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
                componentTypes[name] = type;
            }
            return type;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.LoadSceneAsync(sceneName);
        }
    }
}
