// Stand-in for the Unity player's own loop, which the host (the example, or a test) drives: scene
// start, the frame loop with its messages, coroutines and Invokes, serialized defaults, Instantiate,
// and trigger and collision events between box colliders. Not part of Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> liveObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly HashSet<string> loggedErrors = new HashSet<string>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static readonly List<Action> later = new List<Action>();
        static bool sceneStarted, instantiating, inEndOfFrame;
        public static int frameCount { get; private set; }

        internal class Invocation { public string method; public double due; public float rate; }

        /// <summary>Destroys every object of the last scene and sets the clock and input back.</summary>
        public static void NewScene()
        {
            foreach (var g in liveObjects) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
            liveObjects.Clear(); behaviours.Clear(); touching.Clear(); loggedErrors.Clear(); later.Clear();
            sceneStarted = false; frameCount = 0;
            Time.Reset(); Input.Reset();
            Advertisements.Advertisement.testReady = true;
            Advertisements.Advertisement.testResult = Advertisements.ShowResult.Finished;
        }

        /// <summary>Awakens the objects built so far, in creation order, as Unity does on loading a scene.</summary>
        public static void StartScene()
        {
            sceneStarted = true;
            foreach (var g in liveObjects.ToList())
                if (!g.destroyed && g.activeInHierarchy) Enable(g, false);
        }

        /// <summary>One frame: Start, FixedUpdate and physics, Update, coroutines and Invokes, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            frameCount++;
            Input.BeginFrame();
            var answers = later.ToList();
            later.Clear();
            answers.ForEach(a => a());
            for (int round = 0; round < 10; round++)
            {
                var pending = behaviours.Where(m => m.awoken && !m.started && Runs(m)).ToList();
                if (pending.Count == 0) break;
                foreach (var m in pending) { m.started = true; Send(m, "Start"); }
            }
            Time.Advance();
            // FixedUpdate and the physics step run once per frame, and only when time advanced.
            // Unity runs them zero or more times per frame at the fixed timestep.
            if (Time.deltaTime > 0)
            {
                Each("FixedUpdate");
                Physics();
            }
            Each("Update");
            foreach (var m in behaviours.ToList())
            {
                if (m.destroyed) continue;
                foreach (var c in m.coroutines.ToList())
                    if (m.coroutines.Contains(c) && c.resumeFrame <= frameCount && (c.waitFor == null || c.waitFor is double due && Time.timeAsDouble >= due - 1e-6))
                        Step(m, c);
                foreach (var i in m.invokes.ToList())
                {
                    if (Time.timeAsDouble < i.due - 1e-6 || !m.invokes.Contains(i)) continue;
                    if (i.rate < 0) m.invokes.Remove(i); else i.due += Math.Max(i.rate, FrameTime);
                    Send(m, i.method);
                }
            }
            Each("LateUpdate");
            inEndOfFrame = true;
            foreach (var m in behaviours.ToList())
                foreach (var c in m.coroutines.ToList())
                    if (m.coroutines.Contains(c) && c.waitFor is WaitForEndOfFrame && c.resumeFrame <= frameCount) Step(m, c);
            inEndOfFrame = false;
        }

        /// <summary>Sends a message such as OnApplicationFocus to every awakened script on an active object.</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var m in behaviours.ToList())
                if (!m.destroyed && m.awoken && m.gameObject.activeInHierarchy) Send(m, message, arg);
        }

        public static IEnumerable<GameObject> Objects => liveObjects;

        /// <summary>Runs an action at the start of the next frame (the services' answers).</summary>
        internal static void Later(Action action) => later.Add(action);

        static bool Runs(MonoBehaviour m) => !m.destroyed && m.enabled && m.gameObject.activeInHierarchy;

        static void Each(string message)
        {
            foreach (var m in behaviours.ToList())
                if (m.started && Runs(m)) Send(m, message);
        }

        internal static void Send(MonoBehaviour m, string name, object arg = null)
        {
            var type = m.GetType();
            int args = arg == null ? 0 : 1;
            if (!methods.TryGetValue((type, name, args), out var mi))
            {
                for (var t = type; mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= args)
                        .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                methods[(type, name, args)] = mi;
            }
            if (mi == null) return;
            try { mi.Invoke(m, mi.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        /// <summary>Logs an exception as Unity's console would, once for each place it comes from.</summary>
        public static void LogException(Exception e)
        {
            var place = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            // Each exception type and first stack line is printed once per scene. Unity's console
            // logs every occurrence.
            if (loggedErrors.Add(e.GetType().Name + place)) Console.WriteLine($"[error] {e.GetType().Name}: {e.Message} {place}");
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject g) =>
            new[] { g }.Concat(g.transform.children.SelectMany(c => Hierarchy(c.gameObject)));

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour m)) return;
            behaviours.Add(m);
            FillDefaults(m, 0);
            if (sceneStarted && !instantiating && m.gameObject.activeInHierarchy) { m.awoken = true; Send(m, "Awake"); Send(m, "OnEnable"); }
        }

        internal static void ActivationChanged(GameObject g, bool active)
        {
            if (!sceneStarted) return;
            if (active) Enable(g, true); else Disable(g);
        }

        static void Enable(GameObject g, bool children)
        {
            if (!g.activeSelf) return;
            foreach (var m in g.components.OfType<MonoBehaviour>().ToList())
            {
                bool wasAwake = m.awoken;
                if (!wasAwake) { m.awoken = true; Send(m, "Awake"); }
                if (m.enabled && g.activeInHierarchy && (children || !wasAwake)) Send(m, "OnEnable");
            }
            if (children) foreach (var c in g.transform.children.ToList()) Enable(c.gameObject, true);
        }

        static void Disable(GameObject g)
        {
            foreach (var m in g.components.OfType<MonoBehaviour>())
            {
                m.coroutines.Clear();
                if (m.awoken && m.enabled) Send(m, "OnDisable");
            }
            foreach (var c in g.transform.children.ToList()) if (c.gameObject.activeSelf) Disable(c.gameObject);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine)
        {
            if (!m.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{m.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = routine };
            m.coroutines.Add(c);
            Step(m, c);
            return c;
        }

        static void Step(MonoBehaviour m, Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (!more) { m.coroutines.Remove(c); return; }
            var y = c.routine.Current;
            // Only WaitForSeconds and WaitForEndOfFrame are actually waited on. Any other yielded
            // value resumes on the next frame, including a Coroutine or a nested IEnumerator.
            // Unity waits for a yielded coroutine to finish.
            c.resumeFrame = frameCount + (y is WaitForEndOfFrame && !inEndOfFrame ? 0 : 1);
            c.waitFor = y is WaitForSeconds w ? Time.timeAsDouble + w.seconds : y is WaitForEndOfFrame ? y : null;
        }

        // ---- serialized fields ----

        static bool IsEngineType(Type t) => t.Assembly == typeof(Host).Assembly;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                if (t != typeof(MonoBehaviour)) foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngineType(t) && typeof(Component).IsAssignableFrom(t) || !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) &&
                        (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
                   t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>Null serialized arrays, Lists, strings and plain [Serializable] classes get empty values, as Unity's loader gives them.</summary>
        static void FillDefaults(object o, int depth)
        {
            if (depth > 6 || IsEngineType(o.GetType()) && o is Component) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                object v = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t == typeof(string) ? "" :
                    typeof(Object).IsAssignableFrom(t) || t.IsValueType ? null : Activator.CreateInstance(t, true);
                if (v == null) continue;
                f.SetValue(o, v);
                if (!(v is IList) && !(v is string)) FillDefaults(v, depth + 1);
            }
        }

        // ---- Instantiate ----

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            instantiating = true;
            GameObject copy;
            try { copy = CloneObjects(source, parent, map); }
            finally { instantiating = false; }
            copy.name += "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                foreach (var f in SerializedFields(pair.Key.GetType()))
                    f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), map));
            if (sceneStarted && copy.activeInHierarchy) Enable(copy, true);
            return (T)map[original];
        }

        static GameObject CloneObjects(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            g.tag = src.tag;
            g.SetActive(src.activeSelf);
            map[src] = g; map[src.transform] = g.transform;
            g.transform.SetParent(parent, false);
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1)) map[c] = g.AddComponent(c.GetType());
            foreach (var child in src.transform.children) CloneObjects(child.gameObject, g.transform, map);
            return g;
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Copy(e, map));
                    return list;
                case IEnumerable _: return Activator.CreateInstance(v.GetType());
            }
            var type = v.GetType();
            if (type.IsValueType) return v;
            var n = Activator.CreateInstance(type, true);
            foreach (var f in SerializedFields(type)) f.SetValue(n, Copy(f.GetValue(v), map));
            return n;
        }

        // ---- physics ----

        static void Physics()
        {
            var active = liveObjects.Where(g => g.activeInHierarchy).ToList();
            var bodies = active.SelectMany(g => g.components.OfType<Rigidbody>()).ToList();
            // Gravity moves the transform directly and nothing stops a body at a collider. Unity's
            // physics resolves the contact.
            foreach (var rb in bodies.Where(b => !b.isKinematic && b.useGravity))
            {
                rb.velocity += Vector3.up * (-9.81f * Time.deltaTime);
                rb.transform.position += rb.velocity * Time.deltaTime;
            }
            // Only BoxColliders take part. Unity also tests sphere, capsule and mesh colliders.
            var colliders = active.SelectMany(g => g.components.OfType<BoxCollider>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (ra == rb || !trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            // Only the first frame of an overlap sends a message. Unity also sends OnTriggerStay
            // and OnTriggerExit, and OnCollisionStay and OnCollisionExit, which never come here.
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                if (!a.enabled || !b.enabled || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                bool trigger = a.isTrigger || b.isTrigger;
                Notify(a, trigger ? (object)b : new Collision(b), trigger);
                Notify(b, trigger ? (object)a : new Collision(a), trigger);
            }
            touching = now;
        }

        static void Notify(Collider self, object arg, bool trigger)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var g in targets)
                foreach (var m in g.components.OfType<MonoBehaviour>().ToList())
                    if (m.awoken && !m.destroyed) Send(m, trigger ? "OnTriggerEnter" : "OnCollisionEnter", arg);
        }

        /// <summary>Separating-axis test of two oriented boxes.</summary>
        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            a.WorldBox(out var ca, out var axA, out var ha);
            b.WorldBox(out var cb, out var axB, out var hb);
            var axes = new List<Vector3>(axA.Concat(axB));
            foreach (var x in axA) foreach (var y in axB) { var c = Vector3.Cross(x, y); if (c.magnitude > 1e-4f) axes.Add(c.normalized); }
            var d = cb - ca;
            foreach (var axis in axes)
            {
                float ra = 0, rb = 0;
                for (int k = 0; k < 3; k++) { ra += ha[k] * Math.Abs(Vector3.Dot(axA[k], axis)); rb += hb[k] * Math.Abs(Vector3.Dot(axB[k], axis)); }
                if (Math.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
    }
}
