// Stand-in for Unity: the player loop. Messages found by name, the frame (FixedUpdate, physics,
// Update, coroutines, destroys, scene load), Instantiate's deep clone and scene loading. The members
// marked "host-facing" are what a start program uses to drive it; the rest is internal.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameSeconds = 0.02f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static bool Building;
        private static int _deferred;
        private static long _frame;
        private static readonly List<Object> PendingDestroys = new List<Object>();
        private static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        private static int? _pendingScene;
        private static HashSet<long> _touching = new HashSet<long>();
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new Dictionary<(Type, string), MethodInfo>();

        // --- host-facing ---

        /// <summary>Names of the clips played as one-shots, in order, since the host last cleared it.</summary>
        public static readonly List<string> Sounds = new List<string>();
        /// <summary>Names of the particle systems played, in order, since the host last cleared it.</summary>
        public static readonly List<string> Effects = new List<string>();
        public static bool QuitRequested { get; internal set; }
        public static int ActiveScene { get; private set; }

        public static void RegisterScene(int buildIndex, Action build) => Scenes[buildIndex] = build;

        /// <summary>Drops every object, coroutine and scene, and sets time and instance ids back to zero.</summary>
        public static void Reset()
        {
            Objects.Clear();
            Object.nextId = 0;
            Coroutines.Clear();
            PendingDestroys.Clear();
            Scenes.Clear();
            Sounds.Clear();
            Effects.Clear();
            _touching.Clear();
            _pendingScene = null;
            _frame = 0;
            Building = false;
            _deferred = 0;
            QuitRequested = false;
            ActiveScene = 0;
            Time.Set(0f);
        }

        /// <summary>Runs one frame of FrameSeconds game time.</summary>
        public static void Frame()
        {
            _frame++;
            Time.Set((float)(_frame * (double)FrameSeconds));
            // Every frame sends FixedUpdate exactly once and never sends Start or LateUpdate.
            // Unity can run zero or more fixed steps in a frame, calls Start before a behaviour's
            // first Update, and calls LateUpdate after Update.
            SendToAll("FixedUpdate");
            PhysicsStep();
            SendToAll("Update");
            RunCoroutines();
            var destroys = PendingDestroys.ToArray();
            PendingDestroys.Clear();
            foreach (Object o in destroys) DestroyNow(o);
            if (_pendingScene is int index)
            {
                _pendingScene = null;
                LoadScene(index);
            }
        }

        /// <summary>Destroys every scene object, then builds the scene again with its registered builder.</summary>
        public static void LoadScene(int buildIndex)
        {
            foreach (GameObject go in Objects.ToArray())
                if (go.sceneObject && go.transform.parent is null) DestroyNow(go);
            ActiveScene = buildIndex;
            Building = true;
            _deferred++;
            try { Scenes[buildIndex](); }
            finally { _deferred--; Building = false; }
            foreach (GameObject go in Objects.ToArray())
                if (go.sceneObject && go.transform.parent is null) Refresh(go);
        }

        // --- internal ---

        internal static void RequestScene(int buildIndex) => _pendingScene = buildIndex;

        internal static void Added(MonoBehaviour behaviour)
        {
            if (_deferred == 0) Enable(behaviour);
        }

        internal static void ActivationChanged(GameObject root)
        {
            if (_deferred == 0) Refresh(root);
        }

        /// <summary>Brings each behaviour in the tree in line with its object's activeInHierarchy.</summary>
        private static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    if (active) Enable(b);
                    else Disable(b);
                }
            foreach (Transform child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        private static void Enable(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (!b.isEnabled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.isEnabled = true;
                Send(b, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            if (!b.isEnabled) return;
            b.isEnabled = false;
            Send(b, "OnDisable");
            foreach (Coroutine co in Coroutines)
                if (co.owner == (object)b) co.stopped = true;
        }

        private static bool Send(MonoBehaviour b, string message, object arg = null)
        {
            Type type = b.GetType();
            if (!MessageCache.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                MessageCache[(type, message)] = method;
            }
            if (method == null) return false;
            try
            {
                method.Invoke(b, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in one message is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        private static void SendToAll(string message)
        {
            foreach (GameObject go in Objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour b && b.isEnabled && !b.destroyed) Send(b, message);
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.stopped)
            {
                IEnumerator top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.stopped = true;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.resumeFrame = _frame + 1;
                co.resumeAt = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                return;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
                if (!co.stopped && _frame >= co.resumeFrame && Time.time >= co.resumeAt) Advance(co);
            Coroutines.RemoveAll(co => co.stopped);
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (obj != null) PendingDestroys.Add(obj);
        }

        /// <summary>
        /// Destroying a behaviour here sends OnDisable but never OnDestroy, unlike Unity, which
        /// also sends OnDestroy to destroyed behaviours.
        /// </summary>
        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is Component component && !(obj is Transform))
            {
                if (component is MonoBehaviour b) Disable(b);
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            go.SetActive(false);
            go.transform.SetParent(null, false);
            MarkDestroyed(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            Objects.Remove(go);
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        /// <summary>
        /// Bodies here move only by their velocities, with no gravity, drag or collision response.
        /// Unity applies gravity to dynamic bodies and resolves contacts between solid colliders.
        /// </summary>
        private static void PhysicsStep()
        {
            var colliders = new List<Collider2D>();
            foreach (GameObject go in Objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is Rigidbody2D rb)
                    {
                        rb.transform.position += (Vector3)(rb.linearVelocity * FrameSeconds);
                        if (!rb.freezeRotation) rb.transform.rotation *= Quaternion.Euler(0f, 0f, rb.angularVelocity * FrameSeconds);
                    }
                    if (c is Collider2D col) colliders.Add(col);
                }
            }

            var touching = new HashSet<long>();
            // Every overlapping pair of active colliders gets trigger messages here, whether or
            // not either side has a Rigidbody2D, and no OnTriggerExit2D or OnCollision messages
            // are ever sent. In Unity, one side of the pair needs a Rigidbody2D, OnTriggerExit2D
            // is sent when a pair parts, and collision messages are sent for non-trigger pairs.
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.Overlaps(b)) continue;
                    long key = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
                    touching.Add(key);
                    string message = _touching.Contains(key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    SendTrigger(a, b, message);
                    SendTrigger(b, a, message);
                }
            _touching = touching;
        }

        private static void SendTrigger(Collider2D self, Collider2D other, string message)
        {
            foreach (Component c in self.gameObject.components.ToArray())
            {
                // A call whose object went inactive or was destroyed earlier in the step is skipped.
                if (!self.gameObject.activeInHierarchy || self.destroyed || !other.gameObject.activeInHierarchy || other.destroyed) return;
                if (c is MonoBehaviour b) Send(b, message, other);
            }
        }

        internal static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (GameObject go in Objects)
                if (!go.destroyed && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (Component c in go.components)
                        if (c is Collider2D col && col.Contains(point)) return col;
            return null;
        }

        // --- Instantiate ---

        internal static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            _deferred++;
            GameObject root;
            try
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, pair.Value, map);
                root.transform.SetParent(parent, false);
                place?.Invoke(root.transform);
            }
            finally { _deferred--; }
            Refresh(root);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                sceneObject = true,
                layer = source.layer,
            };
            if (!source.activeSelf) go.SetActive(false);
            Transform from = source.transform, to = go.transform;
            to.localPosition = from.localPosition;
            to.rotation = from.rotation;
            to.localScale = from.localScale;
            map[source] = go;
            map[from] = to;
            foreach (Component c in source.components)
                if (!(c is Transform)) map[c] = go.AddComponent(c.GetType());
            foreach (Transform child in from.children)
                CloneTree(child.gameObject, map).transform.SetParent(to, false);
            return go;
        }

        /// <summary>Copies the fields Unity serializes: public or [SerializeField], not readonly.</summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // A public field marked [NonSerialized] is still copied here, which Unity's
                    // Instantiate does not do.
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object clone) ? clone : o;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                    return copy;
            }
            Type type = value.GetType();
            // A field holding an instance of a class without [Serializable] is shared between the
            // original and the clone here. Unity does not copy such a field, so its clone keeps
            // the field's own initial value.
            if (type.IsValueType || type == typeof(string) || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object instance = Activator.CreateInstance(type);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
