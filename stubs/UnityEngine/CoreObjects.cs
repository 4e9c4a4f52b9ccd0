// Stand-in for the game engine's core object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject): objects, components and their lifecycle, run by StandInLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);
        public override int GetHashCode() => instanceId;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, (position, rotation));
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            StandInLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) StandInLoop.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go) go.transform.root.gameObject.keptOnLoad = true;
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType<Object>(false).Where(type.IsInstanceOfType).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Adds to whatever the list already holds; Unity clears the results list before it fills
        /// it.
        /// </summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => results.AddRange(owner.GetComponentsInChildren<T>(includeInactive));
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                bool was = isActiveAndEnabled;
                isEnabled = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && mb.awoken && was != isActiveAndEnabled)
                    StandInLoop.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && !destroyed && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;
        internal long seq;
        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return StandInLoop.StartCoroutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)StandInLoop.FindMethod(GetType(), methodName).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) => StandInLoop.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => StandInLoop.StopCoroutines(this, c => c.Started(routine));
        public void StopAllCoroutines() => StandInLoop.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => StandInLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StandInLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => StandInLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => StandInLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => StandInLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => StandInLoop.IsInvoking(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillSerialized(so, 0);
            so.name = "";
            StandInLoop.CallMethod(so, "Awake");
            StandInLoop.CallMethod(so, "OnEnable");
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        bool selfActive = true;
        public Transform transform { get; private set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a script sets a tag that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transform = rect ? new RectTransform() : new Transform();
            transform.owner = this;
            this.components.Add(transform);
            all.Add(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal static GameObject Blank(string name, bool rect)
        {
            var go = new GameObject(name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            return go;
        }

        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            var before = StandInLoop.Snapshot(this);
            selfActive = value;
            StandInLoop.ApplyActivation(before);
        }
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillSerialized(c, 0);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb) StandInLoop.Register(mb);
            return c;
        }

        void ReplaceTransform()
        {
            var old = transform;
            var rt = new RectTransform { owner = this };
            rt.CopyFrom(old);
            components[components.IndexOf(old)] = rt;
            transform = rt;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>
        /// A name starting with '/' finds nothing here, because only a slash after the first
        /// character is read as a path; in Unity, "/A/B" walks the path from a root object named A.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in all.ToArray())
                if (!go.destroyed && go.activeInHierarchy && go.transform.parent == null)
                {
                    if (go.name == name) return go;
                    int slash = name.IndexOf('/');
                    if (slash > 0 && go.name == name.Substring(0, slash)) { var t = go.transform.Find(name.Substring(slash + 1)); if (t) return t.gameObject; }
                }
            foreach (var go in all.ToArray()) if (!go.destroyed && go.activeInHierarchy && go.name == name) return go;
            return null;
        }
        /// <summary>
        /// A tag that is not defined simply gives null here, while Unity throws for it.
        /// </summary>
        public static GameObject FindWithTag(string tag) => all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type a) { m_Type0 = a; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }

    /// <summary>Copies an object tree as Instantiate does: serialized fields, with references inside the tree remapped.</summary>
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3, Quaternion)? place)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // The true flag copies every instance field, private and non-serialized ones too,
                // while Unity's Instantiate copies only the serialized data of such an object.
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            StandInLoop.suspended++;
            GameObject clone;
            try
            {
                clone = CloneTree(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map, false);
                if (parent != null) clone.transform.SetParent(parent, worldSpace);
                if (place.HasValue) { clone.transform.position = place.Value.Item1; clone.transform.rotation = place.Value.Item2; }
            }
            finally { StandInLoop.suspended--; }
            StandInLoop.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = GameObject.Blank(source.name, source.transform is RectTransform);
            go.SetActive(source.activeSelf);
            go.layer = source.layer; go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyFrom(source.transform);
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                if (copy is MonoBehaviour mb) { mb.enabled = ((Behaviour)c).enabled; StandInLoop.Register(mb); }
                else if (copy is Behaviour b) b.enabled = ((Behaviour)c).enabled;
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        // Reflection answers cached per type and field: a scene of many pooled clones copies the same types thousands of times.
        static readonly Dictionary<Type, bool> engineTypes = new Dictionary<Type, bool>(), serializableTypes = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<FieldInfo, bool> serialized = new Dictionary<FieldInfo, bool>();

        internal static bool IsEngineType(Type t)
        {
            if (!engineTypes.TryGetValue(t, out bool engine))
                engineTypes[t] = engine = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));
            return engine;
        }

        static bool IsSerializable(Type t)
        {
            if (!serializableTypes.TryGetValue(t, out bool yes)) serializableTypes[t] = yes = t.IsDefined(typeof(SerializableAttribute));
            return yes;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (!fields.TryGetValue(type, out var list)) fields[type] = list = AllFields(type).ToArray();
            return list;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (!serialized.TryGetValue(f, out bool yes))
                serialized[f] = yes = !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
            return yes;
        }

        /// <summary>As the engine's serializer does, a new component's serialized strings, lists, arrays and
        /// serializable class fields start empty instead of null.</summary>
        internal static void FillSerialized(object target, int depth)
        {
            // Filling stops below seven levels of nested serializable classes, while Unity's
            // serializer allows ten levels before it stops.
            if (depth > 6) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (IsEngineType(f.DeclaringType) || !Serialized(f) || f.GetValue(target) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                         && (t.IsDefined(typeof(SerializableAttribute)) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                         && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(t);
                    if (!t.IsGenericType) FillSerialized(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, bool allFields)
        {
            foreach (var f in Fields(from.GetType()))
            {
                bool all = allFields || IsEngineType(f.DeclaringType);
                if (!all && !Serialized(f)) continue;
                if (all && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, all));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Delegate _: return null;
                case YieldInstruction _: return null;
                case IEnumerator _: return null;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, engine), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                if (typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0])) return copy;
                foreach (var item in list) copy.Add(CopyValue(item, map, engine));
                return copy;
            }
            if (type.IsValueType && !IsSerializable(type) && !IsEngineType(type)) return v;
            if (!IsSerializable(type) && !IsEngineType(type)) return engine ? v : null;
            if (map.TryGetValue(v, out var done)) return done;
            if (!type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return engine ? v : null;
            object clone = type.IsValueType ? v : Activator.CreateInstance(type, true);
            if (!type.IsValueType) map[v] = clone;
            CopyFields(v, clone, map, engine || IsEngineType(type));
            return clone;
        }
    }
}
