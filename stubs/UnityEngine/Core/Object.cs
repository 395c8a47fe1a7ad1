// Stand-in for Unity's Object: Unity null rules, names, Instantiate (whole-hierarchy copy with reference remapping), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    /// <summary>
    /// Only None and two combined values are named here. Unity also names the single flags that
    /// DontSave and HideAndDontSave are built from, such as HideInHierarchy and DontSaveInEditor.
    /// </summary>
    [Flags] public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    /// <summary>
    /// Only None is defined here, and FindObjectsByType ignores the mode it is given. Unity also
    /// offers InstanceID, which sorts the results by instance id.
    /// </summary>
    public enum FindObjectsSortMode { None = 0 }

    public class Object
    {
        static int nextId;
        internal readonly int m_Id = ++nextId;
        internal bool m_Destroyed, m_Dying;
        internal string m_Name = "";

        public string name
        {
            get => this is Component { m_GO: not null } c ? c.m_GO.m_Name : m_Name;
            set { if (this is Component { m_GO: not null } c) c.m_GO.m_Name = value ?? ""; else m_Name = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) => o is not null && !o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.m_Destroyed;
            if (b is null) return a.m_Destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override int GetHashCode() => m_Id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal virtual void LoadResource(string filePath) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, true, position, rotation);
        public static void Destroy(Object obj) => Engine.DestroyObject(obj, false);
        public static void DestroyImmediate(Object obj) => Engine.DestroyObject(obj, true);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GO;
            if (go) go.transform.Root.m_GO.m_Ddol = true;
        }
        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { var l = new List<T>(); Engine.Find(l, false); return l.ToArray(); }
        public static T FindAnyObjectByType<T>() where T : Object { var l = new List<T>(1); Engine.Find(l, true); return l.Count > 0 ? l[0] : null; }
    }

    // Unity's serialization rules, shared by Instantiate and JsonUtility.
    internal static class Serial
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new();
        static readonly Dictionary<Type, bool> deep = new();

        static bool Stop(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(ValueType);

        // json: Unity's user rule everywhere; otherwise stand-in (UnityEngine) types copy every field not marked [NonSerialized].
        internal static FieldInfo[] Fields(Type type, bool json)
        {
            if (cache.TryGetValue((type, json), out var r)) return r;
            var chain = new List<Type>();
            for (var t = type; !Stop(t); t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if (!json && t.Assembly == engine) list.Add(f);
                    else if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)) list.Add(f);
                }
            return cache[(type, json)] = list.ToArray();
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        internal static bool Serializable(Type t)
        {
            if (Plain(t) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || IsList(t))
            {
                var e = t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null) : t.GetGenericArguments()[0];
                return e != null && !e.IsArray && !IsList(e) && Serializable(e);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsGenericTypeDefinition) return false;
            if (t.Assembly == engine && t.IsValueType) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.FullName.StartsWith("System.");
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool Deep(Type t)
        {
            if (deep.TryGetValue(t, out var d)) return d;
            d = false;
            foreach (var f in Fields(t, false)) if (!Plain(f.FieldType) && !(f.FieldType.IsValueType && !Deep(f.FieldType))) d = true;
            return deep[t] = d;
        }

        internal static void Copy(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType(), false)) f.SetValue(dst, Value(f.GetValue(src), map, depth));
        }

        static object Value(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (Plain(t) || depth > 10) return v;
            if (v is Array a)
            {
                if (Plain(t.GetElementType())) return a.Clone();
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (IsList(t))
            {
                var l = (IList)v; var n = (IList)Activator.CreateInstance(t, l.Count);
                foreach (var e in l) n.Add(Value(e, map, depth + 1));
                return n;
            }
            if (t.IsValueType) { if (!Deep(t)) return v; var box = RuntimeHelpers.GetUninitializedObject(t); Copy(v, box, map, depth + 1); return box; }
            if ((t.Attributes & TypeAttributes.Serializable) != 0 && Serializable(t)) { var n = New(t); Copy(v, n, map, depth + 1); return n; }
            return v;
        }

        internal static void Clone(Dictionary<object, object> map)
        {
            foreach (var kv in map)
                if (kv.Key is Component c && c is not Transform)
                {
                    Copy(c, kv.Value, map, 0);
                    if (c is Behaviour b) ((Behaviour)kv.Value).m_Enabled = b.m_Enabled;
                }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = original as GameObject ?? (original as Component)?.m_GO;
            if (src is null)
            {
                var copy = (Object)Serial.New(original.GetType());
                Serial.Copy(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) Engine.AwakeAsset(copy);
                return copy;
            }
            GameObject root;
            Engine.suspend++;
            try
            {
                root = Go(src, map);
                Serial.Clone(map);
                root.m_Name = src.m_Name + "(Clone)";
                var t = root.transform; var st = src.transform;
                if (place) { if (parent) t.SetParent(parent, false); t.SetPositionAndRotation(pos, rot); }
                else { t.m_LP = st.position; t.m_LR = st.rotation; }
            }
            finally { Engine.suspend--; }
            Engine.ActivateTree(root);
            return (Object)map[original];
        }

        static GameObject Go(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.m_Name) { m_Self = src.m_Self, tag = src.tag, layer = src.layer };
            g.hideFlags = src.hideFlags;
            map[src] = g; map[src.transform] = g.transform;
            var st = src.transform; var t = g.transform;
            t.m_LP = st.m_LP; t.m_LR = st.m_LR; t.m_LS = st.m_LS;
            foreach (var c in src.m_Comps.ToArray()) if (c is not Transform && !c.m_Destroyed) map[c] = g.AddRaw(c.GetType());
            foreach (var k in st.m_Kids.ToArray()) Go(k.m_GO, map).transform.SetParent(t, false);
            g.transform.UpdateActive();
            return g;
        }
    }
}
