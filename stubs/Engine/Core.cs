// Stand-in for Unity's engine core (UnityEngine): objects, hierarchy, MonoBehaviour life cycle,
// Invoke, coroutines and the frame loop that the example host drives. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        public override string ToString() { return name; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            GameObject clone = Cloner.Clone(source, parent);
            if (original is GameObject)
                return (T)(object)clone;
            int index = source.components.IndexOf((Component)(object)original);
            return (T)(object)clone.components[index];
        }

        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            // A GameObject waits in the destroy queue until the end of the frame, as in Unity, but
            // a component here is disabled and removed at once, whereas Unity delays every
            // destruction until after the current Update loop; a Transform is silently skipped,
            // where Unity logs an error.
            if (obj is GameObject go)
                EngineLoop.destroyQueue.Add(go);
            else if (obj is Component c && !(c is Transform))
            {
                EngineLoop.Disable(c);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineLoop.objects.ToList())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                    if (c is T t)
                        return t;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeField = true;
        [NonSerialized] Transform _transform;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject in this stub starts with a RectTransform, whereas a new GameObject
            // in Unity gets a plain Transform.
            _transform = new RectTransform();
            _transform.gameObject = this;
            components.Add(_transform);
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeField; } }

        public bool activeInHierarchy
        {
            get { return activeField && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeField == value)
                return;
            bool was = activeInHierarchy;
            activeField = value;
            bool now = activeInHierarchy;
            if (!was && now)
                EngineLoop.Activate(this);
            else if (was && !now)
                EngineLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null)
                    AddComponent(req.type);
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            c.OnAdded();
            if (activeInHierarchy && !EngineLoop.loading)
                EngineLoop.Wake(c);
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children)
                if (child.gameObject.activeSelf)
                    Collect(child.gameObject, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        /// <summary>The active object of that name (a top-level one first).</summary>
        public static GameObject Find(string name)
        {
            // Matches the whole name only, while Unity's GameObject.Find treats a '/' in the name
            // as a path through the hierarchy.
            return EngineLoop.objects.Where(g => g.name == name && g.activeInHierarchy).OrderBy(g => g.transform.parent == null ? 0 : 1).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that was never defined gives an empty array in this stub, unlike Unity, which
            // throws when the tag is not defined.
            return EngineLoop.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
        public Transform transform { get { return _gameObject.transform; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        internal virtual void OnAdded() { }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it calls neither OnEnable nor OnDisable, unlike Unity's
        /// enabled property; Broadcast and Wake only read it.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineLoop.coroutines.Where(co => co.owner == this))
                co.done = true;
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { EngineLoop.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub, so a yield on any AsyncOperation resumes on the next frame,
        /// while Unity's isDone reports whether the operation has finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitOn;
        float _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal bool Ready()
        {
            if (_waitOn is AsyncOperation op)
                return op.isDone;
            if (_waitOn is Coroutine co)
                return co.done;
            return Time.time >= _resumeAt;
        }

        internal void Step()
        {
            while (!done)
            {
                if (_stack.Count == 0) { done = true; return; }
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext()) { _stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { _stack.Push(nested); continue; }
                _waitOn = current;
                // Any other yield (null, WaitForFixedUpdate or anything else) resumes on the next
                // Frame: with deltaTime 1/60 the resume time is now plus 1/120, which the next
                // Frame passes. There is no FixedUpdate step, so WaitForFixedUpdate does not wait
                // for one as it does in Unity.
                _resumeAt = current is WaitForSeconds w ? Time.time + w.seconds : Time.time + Time.deltaTime * 0.5f;
                return;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Plain writable fields that only EngineLoop.Frame and Reset change, where Unity's
        /// Time.time and Time.frameCount are read-only.
        /// </summary>
        public static float time;
        public static float deltaTime = 1f / 60f;
        public static int frameCount;
    }

    /// <summary>The frame loop that the host drives (Unity's player loop).</summary>
    public static class EngineLoop
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<GameObject> destroyQueue = new List<GameObject>();
        static List<Func<bool>> _hooks = new List<Func<bool>>();
        public static bool loading;

        /// <summary>Runs step on every frame, after Update, until it answers true (for plugin stand-ins).</summary>
        public static void EveryFrame(Func<bool> step) { _hooks.Add(step); }
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Forgets every object and resets the clock (a fresh player).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && o.activeInHierarchy).ToList())
                Deactivate(go);
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                    c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); _hooks.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            Time.time = 0; Time.frameCount = 0; loading = false;
        }

        /// <summary>Wakes the scene built while <see cref="loading"/> was set.</summary>
        public static void LoadScene()
        {
            loading = false;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList())
                if (go.activeInHierarchy)
                    Activate(go);
        }

        public static object Call(object target, string method, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
                return null;
            }
        }

        public static MethodInfo FindMethod(Type type, string name, int parameterCount = 0)
        {
            if (_methods.TryGetValue((type, name + parameterCount), out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            _methods[(type, name + parameterCount)] = found;
            return found;
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToList())
            {
                if (!go.activeInHierarchy)
                    return;
                Wake(c);
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeField)
                    Activate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            // A disabled MonoBehaviour gets no Awake in this stub, while Unity calls Awake even on
            // a disabled script of an active GameObject.
            if (!(c is MonoBehaviour mb) || !mb.enabled || mb.destroyed)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.enableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                behaviours.Add(mb);
                Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
                Disable(c);
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeField)
                    Deactivate(child.gameObject);
        }

        internal static void Disable(Component c)
        {
            if (!(c is MonoBehaviour mb) || !mb.enableCalled)
                return;
            mb.enableCalled = false;
            behaviours.Remove(mb);
            mb.StopAllCoroutines();
            Call(mb, "OnDisable");
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (mb.started || !mb.enableCalled)
                    continue;
                mb.started = true;
                if (Call(mb, "Start") is IEnumerator routine)
                    mb.StartCoroutine(routine);
            }

            Broadcast("Update");
            foreach (Func<bool> hook in _hooks.ToList())
                if (hook())
                    _hooks.Remove(hook);

            foreach (Invocation inv in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList())
            {
                if (!invokes.Contains(inv))
                    continue;
                if (inv.repeat > 0)
                    inv.due += inv.repeat;
                else
                    invokes.Remove(inv);
                if (inv.owner.destroyed)
                    invokes.Remove(inv);
                else
                    Call(inv.owner, inv.method);
            }

            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && co.Ready())
                    co.Step();
            coroutines.RemoveAll(co => co.done);

            Broadcast("LateUpdate");
            GUILayout.labels.Clear();
            // OnGUI runs once per frame here, while Unity may call it several times per frame,
            // once per GUI event.
            Broadcast("OnGUI");
            Input.EndFrame();

            foreach (GameObject go in destroyQueue.ToList())
                DestroyNow(go);
            destroyQueue.Clear();
        }

        static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.enableCalled && mb.started && mb.enabled)
                    Call(mb, method);
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
                return;
            if (go.activeInHierarchy)
                Deactivate(go);
            go.transform.SetParent(null);
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                invokes.RemoveAll(i => i.owner == c);
            }
            foreach (Transform child in go.transform.children.ToList())
                MarkDestroyed(child.gameObject);
        }
    }

    /// <summary>Copies a hierarchy as Instantiate does, pointing references inside it at the copy.</summary>
    static class Cloner
    {
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            bool wasLoading = EngineLoop.loading;
            EngineLoop.loading = true;
            GameObject clone = CopyTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                CopyFields(pair.Key, pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent);
            EngineLoop.loading = wasLoading;
            if (!wasLoading && clone.activeInHierarchy)
                EngineLoop.Activate(clone);
            return clone;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, activeField = source.activeField };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform);
            return go;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // The loop stops before Transform's own fields, and localPosition and localRotation
            // are non-serialized anyway, so a clone starts at zero local position and identity
            // rotation; Unity's Instantiate copies the source's position and rotation.
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Transform) && t != null; t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Events.UnityEventBase unityEvent)
            {
                // Listeners on objects inside the copied hierarchy follow to the copies, as
                // Inspector-wired (persistent) listeners do; others stay behind.
                var copy = (Events.UnityEventBase)Activator.CreateInstance(value.GetType());
                foreach (Delegate d in unityEvent.listeners)
                    if (d.Target is Object target && map.TryGetValue(target, out Object mapped))
                        copy.listeners.Add(Delegate.CreateDelegate(d.GetType(), mapped, d.Method));
                return copy;
            }
            if (value is Array array && !(value is byte[]))
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any other reference value, such as an instance of a serializable class, is shared
            // between source and clone in this stub, while Unity gives the clone its own copy of
            // serializable class values.
            return value;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        [NonSerialized] public Vector3 localPosition;
        [NonSerialized] public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return parentField; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        /// <summary>
        /// worldPositionStays is ignored: localPosition and localRotation are kept as they are, so
        /// the world position shifts with the new parent, which Unity does only when the argument
        /// is false.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (parentField == newParent)
                return;
            bool was = gameObject.activeInHierarchy;
            if (parentField != null)
                parentField.children.Remove(this);
            parentField = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            bool now = gameObject.activeInHierarchy;
            if (!was && now && !EngineLoop.loading)
                EngineLoop.Activate(gameObject);
            else if (was && !now)
                EngineLoop.Deactivate(gameObject);
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public void SetAsLastSibling() { if (parentField != null) { parentField.children.Remove(this); parentField.children.Add(this); } }
        public void SetAsFirstSibling() { if (parentField != null) { parentField.children.Remove(this); parentField.children.Insert(0, this); } }

        public Vector3 position
        {
            // World position here is the parents' local positions summed, ignoring parent rotation
            // and scale, whereas Unity applies the parent's full transform.
            get { return parentField == null ? localPosition : parentField.position + localPosition; }
            set { localPosition = parentField == null ? value : value - parentField.position; }
        }

        public Quaternion rotation
        {
            get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
            set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = Vector2.zero;
        public Vector2 anchorMax = Vector2.one;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta
        {
            get { return offsetMax - offsetMin; }
            set { Vector2 d = value - sizeDelta; offsetMin -= Vector2.Scale(d, pivot); offsetMax += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = parentField is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
                Vector2 size = Vector2.Scale(anchorMax - anchorMin, parentSize) + sizeDelta;
                return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
            }
        }
    }
}
