// Stand-in for the Unity engine's player loop: the host-facing API (Frame, Reset, AllObjects, MakePrefab) and the lifecycle, coroutines, Destroy and Instantiate behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int frame, suspended;
        static bool endOfFrame;

        // ---- host-facing ----

        /// <summary>Live scene objects (not prefabs), in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed && !o.transform.root.gameObject.asset).ToArray();

        /// <summary>True while a WWW request waits for its answer.</summary>
        public static bool NetworkBusy => WWW.pending > 0;

        /// <summary>True once Application.Quit() was called.</summary>
        public static bool QuitRequested => Application.quitting;

        /// <summary>Marks a GameObject (or a component's GameObject) as a prefab asset: it is never awake, only copied by Instantiate.</summary>
        public static T MakePrefab<T>(T obj) where T : Object
        {
            GameObject go = obj as GameObject ?? (obj as Component).gameObject;
            go.asset = true;
            Refresh(go);
            return obj;
        }

        /// <summary>Gives an Animator the state machine behaviours its controller would hold (they get OnStateExit when a trigger fires,
        /// and at each loop's end of a clip of clipLength seconds).</summary>
        public static void AddStateMachineBehaviour(Animator animator, StateMachineBehaviour behaviour, float clipLength = 0)
        {
            animator.stateBehaviours.Add(behaviour);
            animator.clipLength = clipLength;
        }

        /// <summary>Adds a listener as the scene's persistent one: called first, kept by RemoveAllListeners.</summary>
        public static void AddPersistentListener(UnityEvent e, UnityAction call) => e.listeners.Insert(e.persistent++, call);
        public static void AddPersistentListener<T0>(UnityEvent<T0> e, UnityAction<T0> call) => e.listeners.Insert(e.persistent++, call);

        /// <summary>Runs one frame: scene activation, Start, Update, coroutines, end-of-frame coroutines, deferred destroys.</summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            Time.unscaledDeltaTime = deltaTime;
            // The host's step is used as given, with no cap, unlike Unity, which limits deltaTime
            // to Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            SceneManager.Tick();
            foreach (Behaviour b in behaviours.ToArray())
                if (b.isOn && !b.started)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine && b is MonoBehaviour m) m.StartCoroutine(routine);
                }
            // Only Update runs each frame here; LateUpdate and FixedUpdate, which Unity also
            // calls, are never invoked by this loop.
            foreach (Behaviour b in behaviours.ToArray())
                if (b.isOn && b.started) Call(b, "Update");
            StepCoroutines();
            Animator.Tick();
            endOfFrame = true;
            StepCoroutines();
            endOfFrame = false;
            // Destroys queued during the frame happen only here, after end-of-frame coroutines.
            // Unity completes them before rendering, so end-of-frame code there no longer sees
            // those objects.
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        /// <summary>Destroys everything and forgets scenes, prefabs, resources and the loaded PlayerPrefs (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear();
            SceneManager.Clear();
            Resources.Clear();
            PlayerPrefs.prefs = null;
            Animator.pending.Clear();
            suspended = 0;
            frame = 0;
            Time.time = 0;
            Time.timeScale = 1;
            Application.quitting = false;
            Application.ClearLogHandlers();
        }

        // ---- lifecycle ----

        internal static void Added(Component c)
        {
            if (c is Behaviour b) { behaviours.Add(b); Refresh(b); }
        }

        internal static void Refresh(GameObject go)
        {
            if (suspended > 0) return;
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b) Refresh(b);
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(Behaviour b)
        {
            if (suspended > 0 || b.destroyed) return;
            if (b.gameObject.activeInHierarchy && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            bool on = b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;
            if (on == b.isOn) return;
            b.isOn = on;
            if (!on && b is MonoBehaviour m && !b.gameObject.activeInHierarchy) StopAllCoroutines(m);
            Call(b, on ? "OnEnable" : "OnDisable");
        }

        /// <summary>Runs <paramref name="build"/> with the lifecycle held back, then wakes what it made (as a scene load does, so fields can be wired first).</summary>
        public static void Build(Action build)
        {
            suspended++;
            try { build(); }
            finally { suspended--; }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.destroyed) Refresh(go);
        }

        internal static void Broadcast(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.isOn) Call(b, message);
        }

        static object Call(Behaviour b, string name)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        // ---- destroy ----

        internal static void Destroy(Object obj)
        {
            if (obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        internal static void DestroyImmediate(Object obj) => DestroyNow(obj);

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Subtree(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.isOn) { b.isOn = false; Call(b, "OnDisable"); }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform._parent?.children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.isOn) { b.isOn = false; Call(b, "OnDisable"); }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.awoken) Call(b, "OnDestroy");
                if (b is MonoBehaviour m) StopAllCoroutines(m);
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children) Subtree(child.gameObject, list);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner) StopCoroutine(c);
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (Ready(c)) Step(c);
        }

        static bool Ready(Coroutine c)
        {
            if (c.done || frame < c.resumeFrame) return false;
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= c.until;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                case AsyncOperation a: return !endOfFrame && a.isDone;
                case Coroutine n: return !endOfFrame && n.done;
                default: return !endOfFrame;
            }
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            // as in Unity, a coroutine waiting on this one goes on as soon as it ends
            if (!more || c.done) { StopCoroutine(c); foreach (Coroutine p in coroutines.ToArray()) if (p.wait == (object)c) Step(p); return; }
            object y = c.routine.Current;
            // as in Unity, coroutines resume in the order they yielded: one started by another yields first, runs first
            coroutines.Remove(c);
            coroutines.Add(c);
            c.resumeFrame = frame + 1;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction)) y = StartCoroutine(c.owner, nested);
            if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
            if (y is WaitForEndOfFrame && !endOfFrame) c.resumeFrame = frame;
            c.wait = y;
        }

        // ---- instantiate ----

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = original.CloneRaw();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            suspended++;
            GameObject root;
            try
            {
                root = CopyTree(src, map);
                foreach (object o in map.Values.ToArray())
                    if (o is Component c) RemapFields(c, c.GetType(), map);
                root._name = src._name + "(Clone)";
                root.transform._parent = null;
                root.transform.SetParent(parent, false);
            }
            finally { suspended--; }
            Refresh(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src._name, true) { activeSelfState = src.activeSelfState };
            map[src] = go;
            foreach (Component c in src.components)
            {
                var copy = (Component)c.CloneRaw();
                if (copy is MonoBehaviour) Unserialized(copy);
                copy._go = go;
                if (copy is Behaviour b) { b.awoken = b.started = b.isOn = false; behaviours.Add(b); }
                if (copy is Transform t) { go.transform = t; t.children = new List<Transform>(); }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                Transform t = CopyTree(child.gameObject, map).transform;
                t._parent = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        // As in Unity, a copy keeps only a script's serialized fields (public or [SerializeField]); the others start as in a new instance.
        static void Unserialized(Component copy)
        {
            object fresh = null;
            for (Type t = copy.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized)
                        f.SetValue(copy, f.GetValue(fresh ??= Activator.CreateInstance(copy.GetType(), true)));
        }

        static void RemapFields(object obj, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Transform)) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsPrimitive && f.FieldType != typeof(string))
                        f.SetValue(obj, Remap(f.GetValue(obj), map));
            }
        }

        // Inside the copied hierarchy: the copies; lists, arrays, dictionaries, materials and [Serializable] data: fresh copies (as Unity's serialization makes); the rest: unchanged.
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            Type type = v.GetType();
            if (v is UnityEventBase e) return e.CloneFor(map);
            // Every material reached this way is copied, including one held in a script's field,
            // where Unity's Instantiate keeps a reference to the same material.
            if (v is Material mat) return map[v] = mat.Copy();
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object x in (IList)v) copy.Add(Remap(x, map));
                return copy;
            }
            // Dictionary contents are carried into the copy, whereas Unity does not serialize
            // dictionaries, so there a public dictionary field starts as in a new instance.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry x in (IDictionary)v) copy[x.Key] = Remap(x.Value, map);
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is Object) && !(v is Delegate) && type.Assembly != typeof(object).Assembly)
            {
                object copy = memberwiseClone.Invoke(v, null);
                // Recording the copy makes two fields that shared one object share its single
                // copy, unlike Unity's inline serialization, which gives each field its own.
                map[v] = copy;
                RemapFields(copy, type, map);
                return copy;
            }
            return v;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
