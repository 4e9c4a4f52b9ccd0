// Stand-in for the engine's asset import: the data assets and prefabs shipped under Resources/ as JSON files.
// A data asset holds the fields JsonUtility writes; a reference to another asset is that asset's Resources path.
// "m_Script" names the asset's class where a field refers to it by an abstract base (as the engine's asset file does).
// A prefab holds {"name", "active", "components": {"Type": {fields}}, "children": [objects]}: a reference that
// starts with "/" is a path inside the prefab from its root ("/" is the root), any other string a Resources path.
// Empty engine-typed references of the game's components get a child object holding that type (the parts a
// prefab holds). A .png file is a blank sprite or texture, a .wav file a silent clip: placeholders for the art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class StandInAssets
    {
        static GameObject shelf;
        static Dictionary<string, Type> types;

        internal static Object Placeholder(string extension, Type type)
        {
            if (extension == ".wav") return type.IsAssignableFrom(typeof(AudioClip)) ? new AudioClip() : null;
            if (type.IsAssignableFrom(typeof(Sprite))) return Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(.5f, .5f));
            return type.IsAssignableFrom(typeof(Texture2D)) ? new Texture2D(100, 100) : null;
        }

        internal static Object Read(string text, Type type)
        {
            var json = JObject.Parse(text);
            if (json["components"] != null)
                return type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? Prefab(json) : null;
            if (json["m_Script"] != null) type = Type((string)json["m_Script"]);
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(ScriptableObject) || type.IsAbstract) return null;
            var so = ScriptableObject.CreateInstance(type);
            Apply(so, json, path => null);
            return so;
        }

        /// <summary>A prefab: an inactive template that Instantiate copies.</summary>
        static GameObject Prefab(JObject json)
        {
            if (!shelf) { shelf = new GameObject("Resources"); shelf.SetActive(false); Object.DontDestroyOnLoad(shelf); }
            var fields = new List<(Component, JObject)>();
            var root = Node(json, shelf.transform, fields);
            foreach (var (c, values) in fields) Apply(c, values, p => p == "/" ? root.transform : root.transform.Find(p.Substring(1)));
            foreach (var (c, _) in fields) if (!Cloner.IsEngineType(c.GetType())) Fill(c);
            return root;
        }

        static GameObject Node(JObject json, Transform parent, List<(Component, JObject)> fields)
        {
            var go = new GameObject((string)json["name"] ?? "prefab", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive((bool?)json["active"] ?? true);
            if (json["components"] is JObject components)
                foreach (var p in components.Properties())
                {
                    var type = Type(p.Name);
                    fields.Add((go.GetComponent(type) ?? go.AddComponent(type), (JObject)p.Value));
                }
            if (json["children"] is JArray children)
                foreach (JObject child in children) Node(child, go.transform, fields);
            return go;
        }

        static Type Type(string name)
        {
            types ??= typeof(Object).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t))
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.OrderBy(t => t.Namespace != null).First());
            return types.TryGetValue(name, out var t) ? t : throw new ArgumentException("No script type " + name);
        }

        /// <summary>Sets target's fields from json: values as JsonUtility reads them, then the references by path.</summary>
        static void Apply(object target, JObject json, Func<string, Transform> inPrefab)
        {
            JsonUtility.FromJsonOverwrite(json.ToString(), target);
            Link(target, json, inPrefab);
        }

        static void Link(object target, JObject json, Func<string, Transform> inPrefab)
        {
            foreach (var p in json.Properties())
            {
                var f = Field(target.GetType(), p.Name);
                if (f == null) continue;
                var t = f.FieldType;
                var element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(t)) f.SetValue(target, Ref((string)p.Value, t, inPrefab));
                else if (element != null && typeof(Object).IsAssignableFrom(element))
                {
                    var refs = ((JArray)p.Value).Select(v => Ref((string)v, element, inPrefab)).ToList();
                    IList list = t.IsArray ? Array.CreateInstance(element, refs.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < refs.Count; i++) { if (t.IsArray) list[i] = refs[i]; else list.Add(refs[i]); }
                    f.SetValue(target, list);
                }
                else if (p.Value is JObject o && f.GetValue(target) is object inner) { Link(inner, o, inPrefab); if (t.IsValueType) f.SetValue(target, inner); }
                else if (p.Value is JArray a && f.GetValue(target) is IList items)
                    for (int i = 0; i < a.Count && i < items.Count; i++)
                        if (a[i] is JObject io && items[i] is object item) { Link(item, io, inPrefab); if (item.GetType().IsValueType) items[i] = item; } // structs: linked boxed, written back
            }
        }

        static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
            return null;
        }

        static Object Ref(string path, Type type, Func<string, Transform> inPrefab)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (!path.StartsWith("/")) return Resources.Load(path, type);
            var t = inPrefab(path);
            return t == null ? null : type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? t : t.GetComponent(type);
        }

        /// <summary>
        /// Fills c as its prefab or scene holds it: each empty GameObject or engine-typed component reference (and each
        /// named own-typed one, or all with "*", filled the same way) gets a child object of that type; selectables get an Image.
        /// </summary>
        public static Component Fill(Component c, params string[] own)
        {
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var t = f.FieldType;
                if (f.GetValue(c) is object v && !(v is Object o && !o)) continue;
                bool engine = Cloner.IsEngineType(t);
                if (t != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(t) && (engine || own.Contains(f.Name) || own.Contains("*")))) continue;
                var child = new GameObject(f.Name, typeof(RectTransform));
                child.transform.SetParent(c.transform, false);
                if (typeof(UI.Selectable).IsAssignableFrom(t)) child.AddComponent<UI.Image>();
                f.SetValue(c, t == typeof(GameObject) ? child : engine ? child.GetComponent(t) ?? child.AddComponent(t) : Fill(child.AddComponent(t)));
            }
            return c;
        }
    }
}
