// Part of the stand-in of the Unity engine: objects, components, transforms, the frame loop,
// coroutines, time, logs and saved preferences. Plain behaviour of what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static List<Component> all = new List<Component>();
        internal static List<Object> pending = new List<Object>();
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool la = a, lb = b;
            return la && lb ? ReferenceEquals(a, b) : la == lb;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        internal static IEnumerable<T> Live<T>() where T : Component => all.ToArray().OfType<T>().Where(c => c.gameObject.inScene);

        public static T FindObjectOfType<T>() where T : Object => Live<Component>().OfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Live<Component>().OfType<T>().ToArray();

        public static void Destroy(Object o)
        {
            if (o) pending.Add(o);
        }

        /// <summary>
        /// This stub sends OnDisable where it is due but never sends OnDestroy. Unity sends
        /// OnDestroy to each script of a destroyed object.
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) g.Changed(true, false);
                g.transform.parent?.children.Remove(g.transform);
                g.Kill();
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour m && m.enabled && c.gameObject.inScene) Engine.Call(m, "OnDisable");
                c.gameObject.components.Remove(c);
                all.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = Copy(src, null, map);
            copy.name = src.name + "(Clone)";
            copy.transform.localPosition = src.transform.position;
            copy.transform.localRotation = src.transform.rotation;
            copy.transform.localScale = src.transform.lossyScale;
            // Every instance field of each script is copied, private and unserialized ones
            // included, and lists and dictionaries are rebuilt. Unity clones only serialized
            // fields and leaves the others at their defaults.
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform))
                    for (var t = sc.GetType(); t != typeof(Component); t = t.BaseType)
                        if (t != typeof(MonoBehaviour))
                            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                f.SetValue(pair.Value, Remap(f.GetValue(sc), map));
            // The clone's scripts get OnEnable only. Unity calls Awake on them before OnEnable.
            copy.Changed(false, true);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = Instantiate(original);
            var t = (c as GameObject)?.transform ?? ((Component)(Object)c).transform;
            t.position = position;
            t.rotation = rotation;
            return c;
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { active = src.active, layer = src.layer, tag = src.tag };
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.parentT = parent;
            parent?.children.Add(g.transform);
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1))
                map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true), false);
            foreach (var child in src.transform.children) Copy(child.gameObject, g.transform, map);
            return g;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) n.Add(Remap(x, map));
                return n;
            }
            if (v is IDictionary d && v.GetType().IsGenericType) return Activator.CreateInstance(v.GetType(), d);
            return v;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public int layer;
        public string tag = "Untagged";
        public bool isPrefab;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform(), false);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool inScene => activeInHierarchy && !prefab;

        bool prefab
        {
            get
            {
                var t = transform;
                while (t.parent != null) t = t.parent;
                return t.gameObject.isPrefab;
            }
        }

        internal Component Attach(Component c, bool live)
        {
            c.gameObject = this;
            components.Add(c);
            all.Add(c);
            if (!live) return c;
            foreach (RequireComponent r in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            // A script added live gets only OnEnable here. Unity calls Awake on it first.
            if (c is MonoBehaviour m && inScene) Engine.Call(m, "OnEnable");
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type, true), true);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInParent<T>()
        {
            var c = GetComponent<T>();
            return c != null || transform.parent == null ? c : transform.parent.gameObject.GetComponentInParent<T>();
        }

        /// <summary>
        /// Only a whole name of a live object matches here. Unity also accepts a slash-separated
        /// path.
        /// </summary>
        public static GameObject Find(string name) => Live<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Changed(was, !was);
        }

        internal void Changed(bool disable, bool enable)
        {
            if (prefab || !(disable || enable) || (enable && !inScene)) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour m && m.enabled)
                {
                    if (disable) Engine.routines.RemoveAll(r => r.owner == m);
                    Engine.Call(m, disable ? "OnDisable" : "OnEnable");
                }
                else if (enable && c is AudioSource a && a.enabled && a.playOnAwake) a.Play();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Changed(disable, enable);
        }

        internal void Kill()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
            foreach (var c in components)
            {
                c.destroyed = true;
                all.Remove(c);
            }
            Engine.routines.RemoveAll(r => r.owner.gameObject == this);
            destroyed = true;
        }

        internal void Send(string method, object arg)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour m && m.enabled && activeInHierarchy) Engine.Call(m, method, arg);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;

        public virtual bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour m && gameObject.inScene) Engine.Call(m, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// This stub returns nothing. Unity returns a Coroutine, which can be handed to
        /// StopCoroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Engine.Routine { owner = this, e = routine };
            if (Engine.Advance(r)) Engine.routines.Add(r);
        }

        public void StartCoroutine(string methodName, object value) => StartCoroutine((IEnumerator)Engine.Call(this, methodName, value));
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentT;
            set
            {
                bool was = gameObject.activeInHierarchy;
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                parentT?.children.Remove(this);
                parentT = value;
                value?.children.Add(this);
                position = pos;
                rotation = rot;
                localScale = value == null ? scale : Div(scale, value.lossyScale);
                gameObject.Changed(was && !gameObject.activeInHierarchy, !was && gameObject.activeInHierarchy);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only direct children are searched, by exact name. Unity's Find also follows a
        /// slash-separated path into deeper children.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
        public Transform FindChild(string name) => Find(name);

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            var dir = target.position - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? v : parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p) =>
            Div(Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition), localScale);

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal Type type;
        public RequireComponent(Type type) => this.type = type;
    }

    public class ExecuteInEditMode : Attribute { }
    public class HideInInspector : Attribute { }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// The value is fixed at 0.02 seconds and is read-only. In Unity it can be set and only
        /// defaults to 0.02.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// The path comes from the GAME_DATA_PATH variable, or else a data folder under the working
        /// directory. It is not the per-platform location Unity uses.
        /// </summary>
        public static string persistentDataPath => Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "data");
        public static bool isEditor => false;
        /// <summary>
        /// The address is only printed, not opened as Unity would open it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        internal static void Reset() => values = null;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File))
                    {
                        var p = line.Split('\t');
                        var s = Uri.UnescapeDataString(p[2]);
                        values[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? int.Parse(s) : p[1] == "f" ? float.Parse(s, CultureInfo.InvariantCulture) : (object)s;
                    }
                return values;
            }
        }

        static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out var v) && v is T t ? t : fallback;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        /// <summary>
        /// Values reach the file only through this call. Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(File, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" +
                Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }

    // The frame loop: the host (the example, or a test) calls Step with the frame's length.
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator e;
            public float wakeAt;
            public int frame;
            public bool endOfFrame;
        }

        internal static List<Routine> routines = new List<Routine>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static float fixedTime;

        internal static object Call(MonoBehaviour m, string name, object arg = null)
        {
            var key = m.GetType().FullName + "." + name;
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = m.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return null;
            try
            {
                return method.Invoke(m, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Error(e.InnerException);
                return null;
            }
        }

        static void Error(Exception e) => Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace?.Split('\n')[0]);

        internal static bool Advance(Routine r)
        {
            try
            {
                if (!r.e.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Error(e);
                return false;
            }
            var y = r.e.Current;
            r.wakeAt = y is WaitForSeconds w ? Time.time + w.seconds - 1e-4f : 0;
            r.endOfFrame = y is WaitForEndOfFrame;
            r.frame = Time.frameCount;
            return true;
        }

        static void Tick(bool endOfFrame)
        {
            foreach (var r in routines.ToArray())
                if (routines.Contains(r) && r.endOfFrame == endOfFrame && (endOfFrame || (r.frame < Time.frameCount && r.wakeAt <= Time.time)) && !Advance(r))
                    routines.Remove(r);
        }

        static void Each(string message)
        {
            foreach (var m in Object.Live<MonoBehaviour>())
                if (m && m.started && m.enabled && m.gameObject.inScene) Call(m, message);
        }

        public static void Step(float seconds)
        {
            Time.frameCount++;
            foreach (var m in Object.Live<MonoBehaviour>())
                if (!m.started && m.enabled && m.gameObject.inScene)
                {
                    m.started = true;
                    if (Call(m, "Start") is IEnumerator e) m.StartCoroutine(e);
                }
            float end = Time.time + seconds;
            while (fixedTime + Time.fixedDeltaTime <= end + 1e-4f)
            {
                Time.time = fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.time = end;
            Time.deltaTime = seconds;
            // This loop has no LateUpdate pass after Update, though Unity runs one every frame.
            Each("Update");
            Tick(false);
            // Each live Animator's object gets OnAnimatorIK once a frame, with layer 0. Unity
            // sends it only for layers whose IK pass is turned on, once for each such layer.
            foreach (var a in Object.Live<Animator>()) a.gameObject.Send("OnAnimatorIK", 0);
            Tick(true);
            var doomed = Object.pending.ToArray();
            Object.pending.Clear();
            foreach (var o in doomed) Object.DestroyImmediate(o);
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-3f; t += Time.fixedDeltaTime) Step(Time.fixedDeltaTime);
        }

        public static void Reset()
        {
            foreach (var t in Object.all.OfType<Transform>().Where(t => t.parent == null).ToArray()) Object.DestroyImmediate(t.gameObject);
            Object.all.Clear();
            Object.pending.Clear();
            routines.Clear();
            Time.time = fixedTime = 0;
            Time.frameCount = 0;
            Physics.Reset();
            PlayerPrefs.Reset();
        }
    }
}
