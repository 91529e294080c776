// Stand-in for the Unity engine's player loop (Unity is not available here): wakes components, runs Start, FixedUpdate,
// Update, coroutines, Invokes, LateUpdate and the end-of-frame destroys, and clones objects as Instantiate does.
// `Engine` is the start's handle on it (not a Unity type): Frame/Frames run the loop, Reset clears the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public static class Engine
    {
        public static string[] Args = new string[0];
        public static Action<string> SceneBuilder;
        public static int FrameCount { get; private set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>(), started = new HashSet<Component>();
        internal static int buildingAsset, suspendAwake;
        private static double fixedAccumulator;

        internal sealed class Invocation
        {
            public readonly MonoBehaviour owner; public readonly string method; public float due; public readonly float repeat;
            public Invocation(MonoBehaviour owner, string method, float due, float repeat) { this.owner = owner; this.method = method; this.due = due; this.repeat = repeat; }
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Frame()
        {
            FrameCount++;
            Time.time = FrameCount * Time.deltaTime;
            Input.BeginFrame();
            RunStarts();
            for (fixedAccumulator += Time.deltaTime; fixedAccumulator >= Time.fixedDeltaTime - 1e-6; fixedAccumulator -= Time.fixedDeltaTime)
            {
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            CallAll("Update");
            StepCoroutines(false);
            RunInvokes();
            CallAll("LateUpdate");
            PlayerLoop.current.updateDelegate?.Invoke();
            Gizmos.Recorded.Clear();
            CallAll("OnDrawGizmos");
            while (pendingDestroy.Count > 0) // a Destroy called from OnDestroy is carried out in this frame too
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            StepCoroutines(true);
        }

        /// <summary>Destroys every object of the scene and starts time again from zero.</summary>
        public static void Reset()
        {
            foreach (var go in SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()) DestroyNow(go);
            pendingDestroy.Clear(); coroutines.Clear(); invokes.Clear();
            FrameCount = 0; Time.time = 0; fixedAccumulator = 0;
            PlayerLoop.current = PlayerLoop.GetDefaultPlayerLoop();
            Input.Reset();
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.isAsset && g.activeInHierarchy).ToList();

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return LiveObjects().Cast<T>();
            return LiveObjects().SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToList();
        }

        // ---- lifecycle ----

        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methodCache[(type, name)] = m;
        }

        /// <summary>Calls a message method (Awake, Update, OnTriggerEnter, ...) by name, as Unity does; exceptions are logged.</summary>
        public static void Call(Component c, string name, object arg = null)
        {
            var m = Find(c.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Wake(Component c)
        {
            var go = c.gameObject;
            if (go.isAsset || !go.activeInHierarchy || c.destroyed) return;
            if (awoken.Add(c)) Call(c, "Awake");
            if (c is Behaviour b && b.isEnabled && !c.destroyed) Call(c, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var c in go.components.ToList())
            {
                if (nowActive) Wake(c);
                else if (c is Behaviour b && b.isEnabled && awoken.Contains(c)) Call(c, "OnDisable");
            }
            if (!nowActive) foreach (var co in coroutines.Where(co => co.owner.gameObject == go)) co.done = true;
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.selfActive) ActiveChanged(child.gameObject, nowActive);
        }

        private static bool Runs(Component c) => !c.destroyed && (!(c is Behaviour b) || b.isEnabled) && c.gameObject.activeInHierarchy && !c.gameObject.isAsset;

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = LiveObjects().SelectMany(g => g.components).Where(c => c is Behaviour && awoken.Contains(c) && !started.Contains(c) && Runs(c)).ToList();
                if (pending.Count == 0) return;
                foreach (var c in pending)
                    if (Runs(c) && started.Add(c)) Call(c, "Start");
            }
        }

        private static void CallAll(string name)
        {
            foreach (var c in LiveObjects().SelectMany(g => g.components).Where(c => started.Contains(c)).ToList())
                if (Runs(c)) Call(c, name);
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            co.lastFrame = FrameCount;
            co.waitingOn = null;
            while (co.stack.Count > 0 && !co.done)
            {
                bool more;
                try { more = co.stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                var y = co.stack.Peek().Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y is WaitForSeconds w ? Time.time + w.seconds : y;
                return;
            }
            co.done = true;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                bool ready = co.waitingOn switch
                {
                    WaitForEndOfFrame _ => endOfFrame,
                    float until => !endOfFrame && Time.time >= until - 1e-5f,
                    Coroutine inner => !endOfFrame && inner.done,
                    _ => !endOfFrame && co.lastFrame < FrameCount
                };
                if (ready) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void RunInvokes()
        {
            foreach (var inv in invokes.Where(i => i.due <= Time.time + 1e-5f).ToList())
            {
                if (!invokes.Contains(inv)) continue;
                if (!inv.owner) { invokes.Remove(inv); continue; }
                if (inv.repeat > 0) inv.due += inv.repeat; else invokes.Remove(inv);
                Call(inv.owner, inv.method);
            }
        }

        // ---- destroying ----

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.SetParent(null, false);
                objects.Remove(go);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (awoken.Contains(c))
            {
                if (c is Behaviour b && b.isEnabled && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            awoken.Remove(c); started.Remove(c);
            c.destroyed = true;
            invokes.RemoveAll(i => i.owner == (object)c);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is Component comp)
            {
                var goCopy = (GameObject)Clone(comp.gameObject, parent, position, rotation);
                return goCopy.components[comp.gameObject.components.IndexOf(comp)];
            }
            var map = new Dictionary<object, object>();
            if (!(original is GameObject src))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            suspendAwake++;
            GameObject root;
            try
            {
                root = CopyHierarchy(src, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component s && !(s is Transform)) CopyFields(s, pair.Value, map);
            }
            finally { suspendAwake--; }
            root.name = src.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            WakeTree(root);
            return root;
        }

        internal static void WakeTree(GameObject go)
        {
            foreach (var c in go.components.ToList()) Wake(c);
            foreach (var child in go.transform.children.ToList()) WakeTree(child.gameObject);
        }

        private static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, selfActive = src.selfActive, isAsset = false };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                CopyHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        private static readonly Assembly stubAssembly = typeof(Engine).Assembly;

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engineType = t.Assembly == stubAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engineType) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) continue;
                    if (!CopyValue(f.GetValue(src), f.FieldType, map, engineType, out var value)) continue;
                    f.SetValue(dst, value);
                }
            }
        }

        private static bool CopyValue(object v, Type type, Dictionary<object, object> map, bool engineType, out object result)
        {
            result = v;
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (v is Delegate) return false;
            if (type.IsValueType) return true;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (CopyValue(arr.GetValue(i), arr.GetType().GetElementType(), map, engineType, out var e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            var vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)v)
                    if (CopyValue(item, vt.GetGenericArguments()[0], map, engineType, out var e)) list.Add(e);
                result = list;
                return true;
            }
            if (vt.IsSerializable && vt.Assembly != typeof(object).Assembly || vt.Assembly == stubAssembly && !(v is IEnumerable))
            {
                var copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(vt, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(v, copy, map);
                result = copy;
                return true;
            }
            return engineType;
        }
    }
}
